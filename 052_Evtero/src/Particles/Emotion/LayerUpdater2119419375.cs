/*
 * Runs one particle layer through a frame: it ages, moves and recolours every live particle,
 * retires finished ones, and then spawns new ones from each emitter context. Particles sit as raw
 * structs in the layer's byte buffer, so the particle array can only change inside the pinned
 * block in Update. Each particle has a matching context in the birth layer at the same index, and
 * that context follows the particle so the birth layer can emit from it. A particle that ends
 * hands its final state to a new death-layer context. NextKeyFrame sets per-second rates toward
 * the next keyframe, ProcessLifeTime decides when that keyframe is reached, and StepParticle
 * applies the rates and the physics.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater2119419375 : LayerUpdater
    {
        /// <summary>
        /// The byte buffer in ParticlesData is read as an array of this struct, so the stride must
        /// match the struct used in Update.
        /// </summary>
        public override int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Sets up a new particle from the layer's emitter settings and the first keyframe. Delta
        /// is the fraction of the frame that is left over, which places the particle back along the
        /// context's motion for this frame. The order of the random draws sets which random value
        /// goes to which attribute.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;
            // Maps NextFloat's value v to 1 - 2v, so v = 0.25 gives 0.5 and v = 0.75 gives -0.5.
            // The same mapping spreads each base value by up to its variance in either direction.
            var variance = 1f - random.NextFloat() * 2;

            // Life
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;

            // Update 
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            // Position
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var offset);
            Vector2D.Multiply(in offset, delta, out offset);
            Vector2D.Add(in emitterContext.Position, in offset, out particle->EmitPosition);
            // Emit gives a point in the emitter shape's local space. Positional jitter and the
            // emitter's offset from origin are added to it next.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D localPosition);
            variance = random.NextFloat();
            localPosition.X += (variance * 2f - 1f) * emitter.PositionVariance.X;
            localPosition.X += emitter.EmitterPosition.X - origin.X;
            variance = random.NextFloat();
            localPosition.Y += (variance * 2f - 1f) * emitter.PositionVariance.Y;
            localPosition.Y += emitter.EmitterPosition.Y - origin.Y;
            {
                var dist = localPosition;
                // Transforming to particle's space
                particle->Position.X = transform.A * dist.X + transform.B * dist.Y;
                particle->Position.Y = transform.C * dist.X + transform.D * dist.Y;
                // Transforming to world space
                particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            }

            // Direction
            localPosition.X += emitter.DirectionOrigin.X;
            localPosition.Y += emitter.DirectionOrigin.Y;
            // A zero vector is not normalized, because its length is zero. The particle then gets
            // no speed from Speed and moves only by inheritance and acceleration.
            if ((localPosition.X != 0 || localPosition.Y != 0))
            {
                Vector2D.Normalize(in localPosition, out localPosition);
            }
            {
                var dist = localPosition;
                // Transforming to particle's space
                particle->Direction.X = transform.A * dist.X + transform.B * dist.Y;
                particle->Direction.Y = transform.C * dist.X + transform.D * dist.Y;
            }
            variance = 1f - random.NextFloat() * 2;
            // Direction holds velocity, not a unit vector. After this scaling its length is the
            // randomized speed.
            var speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            variance = 1f - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
            // SpeedInheritance adds part of the parent context's velocity. A value of 1 carries
            // the parent's full motion over to the particle.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Attributes
            variance = 1f - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // This is a linear blend between keyframe 0's colour and the parent's colour. With
            // inheritance 0.25, keyframe R 1 and parent R 0, the result is 0.75, and the variance
            // is added after that.
            particle->ColorR = (particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance);
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            variance = 1f - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = (particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance);
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            variance = 1f - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = (particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance);
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            variance = 1f - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = (particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance);
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = (particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance);
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            // RenderSizeX is what gets copied into child and death contexts, so it is kept equal
            // to SizeX.
            particle->RenderSizeX = particle->SizeX;
            variance = 1f - random.NextFloat() * 2f;
            // Frame gets its own variance draw. FrameSpeed gets a separate one from the emitter.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }
        /// <summary>
        /// Advances every live particle, retires those past their last keyframe, and then emits
        /// from each of this layer's contexts. Initial bursts are emitted first and rate-based
        /// emission second, and neither goes past the particle limit.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // FrameTime is in milliseconds, so 16 gives a step of 0.016 s. invElapsedTime turns
            // leftover time into the delta fraction that InitParticle uses.
            var elapsedTime = frameTime * 0.001f;
            var invElapsedTime = 1f / elapsedTime;
            layer.ElapsedTime += elapsedTime;

            // The buffer is pinned so raw pointers into it stay valid for the whole update.
            fixed (byte* particlesBuffer = layer.ParticlesData)
            {
                var particles = (Particle5488712*)particlesBuffer;

                // Event layers
                var birthLayer = layer.BirthLayer;
                var deathLayer = layer.DeathLayer;

                // Transform
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // Update
                for (int p = 0; p < layer.ParticlesCount; p++)
                {
                    // True means the particle has not yet reached its current target keyframe, so
                    // it only moves by one step.
                    if (ProcessLifeTime(particles + p, layer.KeyFrames, elapsedTime))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + p, elapsedTime);
                    }
                    else
                    {
                        // When NextKeyFrame returns false, the particle has no keyframe left and
                        // is retired. Otherwise it goes on toward the new keyframe.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + p))
                        {
                            // The birth-layer contexts are read by particle index at the end of
                            // this loop, so the removal uses the same index p.
                            birthLayer.RemoveEmitter(p);
                            ref var deathEmitterContext = ref deathLayer.AddEmitter();
                            deathEmitterContext.Position = particles[p].RenderPosition;
                            // PrevPosition is set equal to Position, so interpolation in
                            // InitParticle has zero offset and death particles start at the exact
                            // point where the particle died.
                            deathEmitterContext.PrevPosition = deathEmitterContext.Position;
                            deathEmitterContext.Direction = particles[p].Direction;
                            deathEmitterContext.Color.R = particles[p].ColorR;
                            deathEmitterContext.Color.G = particles[p].ColorG;
                            deathEmitterContext.Color.B = particles[p].ColorB;
                            deathEmitterContext.Color.A = particles[p].ColorA;
                            deathEmitterContext.Size.X = particles[p].RenderSizeX;
                            deathEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            deathEmitterContext.EmitCount = 0f;
                            deathEmitterContext.LifeTime = particles[p].LifeTime;
                            // If the probability roll fails, ElapsedTime becomes float.MinValue.
                            // Adding frame steps never makes it non-negative, so the rate loop
                            // below always skips this context. An initial burst can still fire.
                            deathEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            // Swap-remove: the last particle is moved into slot p. With 5
                            // particles and p = 2, particle 4 moves to slot 2 and the count drops
                            // to 4. Order is not kept.
                            layer.ParticlesCount--;
                            particles[p] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The revisit below adds elapsedTime again in ProcessLifeTime, so it
                            // is taken off here. That way the particle is not aged twice in one
                            // frame.
                            particles[p].ElapsedTime -= elapsedTime;
                        }
                        // Slot p is processed again. It now holds either the swapped-in particle
                        // or the same particle aiming at its next keyframe.
                        p--;
                        continue;
                    }
                    ref var emitterContext = ref birthLayer.EmitterContexts[p];
                    // The old position is kept as PrevPosition, so the birth layer can spread its
                    // emissions along this frame's motion.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[p].RenderPosition;
                    emitterContext.Direction = particles[p].Direction;
                    emitterContext.Color.R = particles[p].ColorR;
                    emitterContext.Color.G = particles[p].ColorG;
                    emitterContext.Color.B = particles[p].ColorB;
                    emitterContext.Color.A = particles[p].ColorA;
                    emitterContext.Size.X = particles[p].RenderSizeX;
                }

                // Emit
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // The spawn cap is the smaller of the configured limit and the buffer capacity.
                // This keeps writes at particles + ParticlesCount inside the buffer.
                var minLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (minLimit > layer.Capacity)
                {
                    minLimit = layer.Capacity;
                }
                for (int e = 0; e < layer.EmittersCount; e++)
                {
                    ref var emitterContext = ref emitterContexts[e];

                    // Add new particles based on emitter's InitialParticleCount
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < minLimit)
                    {
                        // Delta 0 places burst particles at the context's current position.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0.0f);
                        // This moves the new particle to target keyframe 1 and sets its change
                        // rates from keyframe 0's flags.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        ref var emitterContext2 = ref birthLayer.AddEmitter();
                        emitterContext2.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitterContext2.PrevPosition = emitterContext2.Position;
                        emitterContext2.Direction = particles[layer.ParticlesCount].Direction;
                        emitterContext2.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterContext2.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterContext2.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterContext2.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterContext2.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        emitterContext2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext2.EmitCount = 0f;
                        emitterContext2.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // Every new particle gets a birth context with its own probability roll,
                        // sharing the rule used for death contexts.
                        emitterContext2.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Emit new particles based on emitter's EmissionRate
                ref var environment = ref layer.EmitterEnvironment;
                var emissionRate = environment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref var emitterContext = ref emitterContexts[e];
                        // The context's clock advances even for contexts that then skip emission,
                        // so Duration and the emit window are measured from the context's
                        // creation.
                        var emitterElapsedTime = (emitterContext.ElapsedTime += elapsedTime);
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means the context never stops emitting because of age.
                        if (environment.Duration != -1 && emitterElapsedTime > environment.Duration)
                        {
                            continue;
                        }
                        // Check emit range
                        if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                        {
                            var emitStartTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            var emitEndTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < emitStartTime || emitterContext.ElapsedTime > emitEndTime)
                            {
                                continue;
                            }
                        }
                        // How much time has passed since last emitted particle
                        var emitCount = emitterContext.EmitCount + elapsedTime;
                        // Example: EmissionRate 0.01, stored EmitCount 0.004 and a 0.016 s frame
                        // give emitCount 0.020. Two particles are spawned, with leftover times
                        // 0.01 and 0.0.
                        while (emitCount >= emissionRate && layer.ParticlesCount < minLimit)
                        {
                            emitCount -= emissionRate;

                            // After the subtraction, emitCount is how long ago within this frame
                            // the particle was born. Leftover 0.01 in a 0.016 s frame gives delta
                            // 0.625, which places it 62.5% of the way back toward PrevPosition.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitCount * invElapsedTime);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            // Zero-time checks follow each keyframe step, so keyframes that start
                            // at the same time are passed in one go. The loop ends once the
                            // particle is before its target keyframe, or when NextKeyFrame finds
                            // none left.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref var emitterContext2 = ref birthLayer.AddEmitter();
                                // PrevPosition is taken before the catch-up step and Position
                                // after it, so the child context gets the segment the particle
                                // covered in its leftover time.
                                emitterContext2.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                // The particle is moved by its leftover time, so it lines up with
                                // particles that were born earlier.
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emitCount);
                                emitterContext2.Position = particles[layer.ParticlesCount].RenderPosition;
                                emitterContext2.Direction = particles[layer.ParticlesCount].Direction;
                                emitterContext2.Color.R = particles[layer.ParticlesCount].ColorR;
                                emitterContext2.Color.G = particles[layer.ParticlesCount].ColorG;
                                emitterContext2.Color.B = particles[layer.ParticlesCount].ColorB;
                                emitterContext2.Color.A = particles[layer.ParticlesCount].ColorA;
                                emitterContext2.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                emitterContext2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // The child context's accumulator starts at the leftover time
                                // minus this frame's step. Leftover 0.01 with a 0.016 s frame
                                // gives -0.006.
                                emitterContext2.EmitCount = emitCount - elapsedTime;
                                emitterContext2.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                emitterContext2.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }
                        // This runs only when the cap stopped the loop. Without it a backlog would
                        // build up and flush at once when room frees. Here 0.035 with rate 0.01
                        // keeps 0.005.
                        if (emitCount >= emissionRate)
                        {
                            emitCount = emitCount % emissionRate;
                        }
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }
        /// <summary>
        /// Adds the time to the particle's age. It returns true while the age is still before the
        /// start of the keyframe the particle is heading to. With LifeTime 2 and a target
        /// StartTimePercent of 0.5, it returns true until 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Processing lifeTime
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Gravity and wind are scaled by the layer's scale so the same settings work at any draw
        /// scale.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Moves one particle forward by timeInSeconds. Colour, size and frame change at the
        /// constant rates NextKeyFrame set, and velocity and position follow the summed
        /// accelerations.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D accel = Vector2D.Zero;
            // Radial acceleration points away from the emit point, and a negative RadialAccel
            // pulls back toward it. The tangential vector (y, -x) is perpendicular to it. A
            // particle sitting exactly on the emit point gets neither, because its direction is
            // undefined.
            if ((particle->Position.X != 0 || particle->Position.Y != 0))
            {
                Vector2D.Normalize(in particle->Position, out var radial);
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                accel = radial + tangential;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            // Attraction to the magnetic point
            Vector2D e;
            // The pull grows linearly with the distance from the particle's unblended position to
            // MagneticPoint. Blend and curve offsets do not count toward it.
            e.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            e.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in e, out accel);

            // Compensating for air resistance
            Vector2D airResistance;
            // Drag is proportional to velocity and opposes it, so a higher AirResistance slows
            // fast particles more.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in airResistance, out accel);

            // Velocity is updated before position, so the position step below uses the new
            // velocity.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves position directly and does not build up in velocity. Air resistance
            // therefore never cancels it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt here on every step. Blend and Bézier offsets therefore
            // never build up and never feed back into the physics.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blend
            var mix = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, mix, out particle->RenderPosition);

            // Bezier curve
            {
                // The curve is sampled at the fraction of life that has passed, and the result is
                // added as an offset, not a final position.
                var t = particle->ElapsedTime / particle->LifeTime;
                Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out var position);
                Vector2D.Add(in particle->RenderPosition, in position, out particle->RenderPosition);
            }
        }
        /// <summary>
        /// Moves the particle's target to the next keyframe and sets per-second rates so each
        /// flagged attribute reaches that keyframe's randomized value just as it starts. It returns
        /// false when the particle has no keyframe left, and leaves it unchanged.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // Past the last keyframe a looping particle restarts at keyframe 0 with its elapsed
            // time reset; the caller then revisits it. A particle with no lifetime ends even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Loopback needs at least two keyframes, so that index 1 exists, and a positive
                // LifeTime.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            {
                ref var keyframe = ref keyframes[particle->KeyFrameIndex];
                // The flags come from the keyframe being left, so each keyframe decides which
                // attributes change on the way to the next one.
                var flags = keyframe.UpdateFlags;
                particle->KeyFrameIndex++;
                ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
                // This is the time left until the new target keyframe starts, measured from the
                // particle's current age.
                var elapsedTime = nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime;
                var invTime = 1f / elapsedTime;

                float variance, target;
                if ((flags & ParticlesFlags.ColorR) != 0)
                {
                    variance = 1f - random.NextFloat() * 2;
                    target = nextKeyFrame.Color.R;
                    // Example: ColorR 0.2, target 1 with no variance, and 0.5 s left give a rate
                    // of 1.6 per second.
                    particle->DeltaColorR = (target + nextKeyFrame.ColorVariance.R * variance - particle->ColorR) * invTime;
                }
                else
                {
                    // A rate of zero keeps the attribute at its current value until the next
                    // keyframe.
                    particle->DeltaColorR = 0f;
                }

                if ((flags & ParticlesFlags.ColorG) != 0)
                {
                    variance = 1f - random.NextFloat() * 2;
                    target = nextKeyFrame.Color.G;
                    particle->DeltaColorG = (target + nextKeyFrame.ColorVariance.G * variance - particle->ColorG) * invTime;
                }
                else
                {
                    particle->DeltaColorG = 0f;
                }

                if ((flags & ParticlesFlags.ColorB) != 0)
                {
                    variance = 1f - random.NextFloat() * 2;
                    target = nextKeyFrame.Color.B;
                    particle->DeltaColorB = (target + nextKeyFrame.ColorVariance.B * variance - particle->ColorB) * invTime;
                }
                else
                {
                    particle->DeltaColorB = 0f;
                }

                if ((flags & ParticlesFlags.ColorA) != 0)
                {
                    variance = 1f - random.NextFloat() * 2;
                    target = nextKeyFrame.Color.A;
                    particle->DeltaColorA = (target + nextKeyFrame.ColorVariance.A * variance - particle->ColorA) * invTime;
                }
                else
                {
                    particle->DeltaColorA = 0f;
                }

                if ((flags & ParticlesFlags.SizeX) != 0)
                {
                    variance = 1f - random.NextFloat() * 2;
                    particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - particle->SizeX) * invTime;
                }
                else
                {
                    particle->DeltaSizeX = 0f;
                }

                // The variance is drawn whether or not the Frame flag is set, so the flag does not
                // change how many random values this method uses.
                variance = 1f - random.NextFloat() * 2;
                if ((flags & ParticlesFlags.Frame) != 0)
                {
                    // With the flag set, FrameSpeed is chosen so Frame reaches the target frame on
                    // time. Without it, the emitter's randomized speed is used.
                    particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance - particle->Frame) * invTime;
                }
                else
                {
                    particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
                }
            }
            return true;
        }
    }
}
