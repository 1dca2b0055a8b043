/*
 * Runs one particle layer per frame, where each live particle also feeds an emitter context in a
 * linked birth layer and each particle that runs out of keyframes opens a new emitter context in a
 * death layer. Update turns the frame time from milliseconds into seconds and pins the raw
 * particle buffer. It then steps, advances or retires every particle, and after that adds new
 * particles from each emitter context: first its pending burst count, then at the emission rate. A
 * new particle is built from the emitter settings, keyframe 0 and the inherited context state.
 * Each keyframe change turns the next keyframe into per-second rates that every step applies,
 * along with physics, blending, a Bezier offset and turbulence read from a map.
 */
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2138293759 : LayerUpdater
    {
        public override unsafe int ParticleSize 
        {
            // Byte size of one particle record; Update reads the layer's byte buffer as an array
            // of records of this size.
            get { return sizeof(Particle7585864); }
        }

        /// <summary>
        /// delta is a fraction of the current frame (0 for burst particles), used to place the emit
        /// point between the context's current and previous positions.
        /// </summary>
        protected unsafe void InitParticle(global::Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864 *particle, float delta)
        {
            // Initialize life
            ref Emitter emitter = ref layer.Emitter;
            // For NextFloat values in 0..1 this gives a symmetric factor in -1..1, so each setting
            // below spreads evenly around its base value by its variance; the same pattern repeats
            // for every randomized field.
            global::System.Single variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * variance);
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            // Set emit position
            Vector2D delta_position;
            // EmitPosition = Position + (PrevPosition - Position) * delta; for example delta 0.25
            // puts the particle a quarter of the way back along the emitter's last move, so
            // particles emitted earlier in the frame start further behind.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta_position);
            Vector2D.Multiply(in delta_position, delta, out delta_position);
            Vector2D.Add(in emitterContext.Position, in delta_position, out (*particle).EmitPosition);

            // Initialize position
            global::Evtero.Vector2D position;
            // The emitter function supplies a shape-dependent local offset; per-axis jitter and
            // the emitter's position relative to origin are then added before the 2x2 transform
            // (A, B, C, D) rotates or scales the result.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            global::System.Single random_range = random.NextFloat();
            variance = 1.0f - (random_range * 2.0f);
            position.X += (variance * emitter.PositionVariance.X);
            position.X += emitter.EmitterPosition.X - origin.X;
            random_range = random.NextFloat();
            variance = 1.0f - (random_range * 2.0f);
            position.Y += (variance * emitter.PositionVariance.Y);
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            (*particle).Position.X = transform.A * position.X + transform.B * position.Y;
            (*particle).Position.Y = transform.C * position.X + transform.D * position.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Initialize direction
            variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).RotationAngle = global::Evtero.Utils.MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * variance));
            // The angle is stored in degrees on the emitter and converted here; the unit direction
            // goes through the same 2x2 transform as the position, so emission direction follows
            // the layer transform.
            global::Evtero.Utils.MathHelper.CosSin((*particle).RotationAngle, out global::System.Single cos, out global::System.Single sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;
            // Direction is scaled by the sampled speed, so from here on it holds a velocity rather
            // than a unit vector; StepParticle integrates it as such.
            variance = 1.0f - (random.NextFloat() * 2.0f);
            global::System.Single magnitude = emitter.Speed + (emitter.SpeedVariance * variance);
            (*particle).Direction.X *= magnitude;
            (*particle).Direction.Y *= magnitude;

            // Initialize acceleration
            variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * variance);
            // SpeedInheritance adds a share of the emitter context's own velocity, so particles
            // emitted by a moving emitter carry part of its motion.
            variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * variance);
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Initialize color
            variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            // Each colour channel blends keyframe 0 with the context colour by ColorInheritance,
            // then adds variance; for example key R 1.0, context R 0.0 and inheritance 0.5 give
            // 0.5 plus or minus ColorVariance.R.
            variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            // A fresh variance is drawn for each channel, so the channels vary independently.
            variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            // Alpha follows the same blend as the other channels and is not clamped here.
            variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            // Initialize size
            variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            (*particle).RenderSizeX = (*particle).SizeX;
            // Size uses the same inherit-then-vary rule per axis; RenderSize starts equal to Size
            // because turbulence offsets only the render copy later.
            variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
            (*particle).RenderSizeY = (*particle).SizeY;

            // Initialize frame
            variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance * variance);
            // This FrameSpeed is the starting value; NextKeyFrame, which every caller runs right
            // after InitParticle, replaces it.
            variance = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * variance);
        }

        /// <summary>
        /// frameTime is in milliseconds; the code below works in seconds throughout.
        /// </summary>
        public override unsafe void Update(Layer layer, global::Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Update elapsed time
            const global::System.Single invThousand = 1.0f / 1000.0f;
            // For example 16 ms gives 0.016 s, and invDelta is then 62.5, which turns a leftover
            // time into a fraction of the frame for InitParticle.
            global::System.Single floatedDelta = frameTime * invThousand;
            global::System.Single invDelta = 1.0f / floatedDelta;
            // The layer's accumulated time drives turbulence evolution through the physics
            // context.
            layer.ElapsedTime += floatedDelta;

            // Pinning keeps the managed byte array from moving while raw pointers into it are in
            // use; every pointer below is valid only inside this block.
            fixed (byte *particles = layer.ParticlesData)
            {
                // Create physics context
                Particle7585864* particlesArray = (Particle7585864*)particles;
                // Birth-layer context n is read and written alongside particle n, so the birth
                // layer's emitter list is kept in the same order as this layer's particles.
                Layer birth_layer = layer.BirthLayer;
                Layer death_layer = layer.DeathLayer;
                // A single context on the stack carries the per-frame, scale-adjusted gravity and
                // wind to every StepParticle call.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext [1];
                (*physicsContext).ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are multiplied by the scale vector once per frame rather than
                // once per particle.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // Step particles
                for (int n = 0; n < layer.ParticlesCount; ++n)
                {
                    // True means the particle is still before the start of the keyframe it is
                    // heading to, so it simply advances; false means that keyframe boundary has
                    // been reached or passed.
                    if (ProcessLifeTime(&particlesArray[n], layer.KeyFrames, floatedDelta))
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particlesArray[n], floatedDelta);
                    else
                    {
                        // A false result means there are no keyframes left and no loopback, so the
                        // particle dies.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesArray[n]))
                        {
                            // Remove emitter from birth layer and add to death layer
                            birth_layer.RemoveEmitter(n);
                            // The dying particle's final render state becomes the starting state
                            // of a new emitter context in the death layer.
                            ref EmitterContext death_emitter_context = ref death_layer.AddEmitter();
                            death_emitter_context.Position = particlesArray[n].RenderPosition;
                            // Setting PrevPosition equal to Position means the first emissions
                            // from this context have no interpolation trail.
                            death_emitter_context.PrevPosition = death_emitter_context.Position;
                            death_emitter_context.Direction = particlesArray[n].Direction;
                            death_emitter_context.Color.R = particlesArray[n].ColorR;
                            death_emitter_context.Color.G = particlesArray[n].ColorG;
                            death_emitter_context.Color.B = particlesArray[n].ColorB;
                            death_emitter_context.Color.A = particlesArray[n].ColorA;
                            death_emitter_context.Size.X = particlesArray[n].RenderSizeX;
                            death_emitter_context.Size.Y = particlesArray[n].RenderSizeY;
                            // The new context gets the death layer's initial burst count, which
                            // that layer's fast-emit loop drains on its own updates.
                            death_emitter_context.EmitParticleCount = death_layer.EmitterEnvironment.InitialParticleCount;
                            death_emitter_context.EmitCount = 0.0f;
                            // The context lifetime is taken from the particle, which is what
                            // StartEmitTimePercent and EndEmitTimePercent scale against.
                            death_emitter_context.LifeTime = particlesArray[n].LifeTime;
                            // Emission probability roll. On failure ElapsedTime starts at
                            // Single.MinValue, below zero, so the rate loop skips it.
                            death_emitter_context.ElapsedTime = (random.NextFloat() <= death_layer.EmitterEnvironment.EmitProbability)
                                ? 0.0f : global::System.Single.MinValue;

                            // Remove particle by moving the last one into its slot
                            layer.ParticlesCount--;
                            // Swap-remove keeps the array packed without shifting; when n is the
                            // last index this copies the slot onto itself, which the count change
                            // makes irrelevant.
                            particlesArray[n] = particlesArray[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime adds floatedDelta again when this slot is
                            // re-examined, so subtracting it here keeps the particle from aging
                            // twice in one frame.
                            particlesArray[n].ElapsedTime -= floatedDelta;
                        }
                        // Both branches re-examine slot n: after a removal it holds the moved
                        // particle, after a keyframe change the same particle is checked against
                        // its new keyframe span, which can skip several short keyframes in one
                        // frame.
                        --n;
                        continue;
                    }

                    // Update
                    ref EmitterContext emitterContext = ref birth_layer.EmitterContexts[n];
                    // Saving the old position first gives the birth-layer emitter the start and
                    // end of its move this frame, which InitParticle interpolates between.
                    emitterContext.PrevPosition = emitterContext.Position;
                    // RenderPosition is used rather than the physics position, so the birth
                    // emitter follows blending, the Bezier offset and turbulence.
                    emitterContext.Position = particlesArray[n].RenderPosition;
                    emitterContext.Direction = particlesArray[n].Direction;
                    emitterContext.Color.R = particlesArray[n].ColorR;
                    emitterContext.Color.G = particlesArray[n].ColorG;
                    emitterContext.Color.B = particlesArray[n].ColorB;
                    emitterContext.Color.A = particlesArray[n].ColorA;
                    emitterContext.Size.X = particlesArray[n].RenderSizeX;
                    // Render sizes are passed on too, so the inherited size includes the
                    // turbulence offset.
                    emitterContext.Size.Y = particlesArray[n].RenderSizeY;
                }

                // Prepare emitter function
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // Add particles
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The particle cap is the smaller of the configured limit and the buffer capacity,
                // so writes at index ParticlesCount stay inside the pinned buffer.
                global::System.UInt32 max_particles = (global::System.UInt32)layer.EmitterEnvironment.ParticleLimit;
                if (max_particles > layer.Capacity)
                    max_particles = layer.Capacity;
                // Both emission passes go over this layer's emitter contexts, which other layers
                // fill as their particles are born or die.
                for (int n = 0; n < layer.EmittersCount; ++n)
                {
                    // Taken by reference so the burst count and accumulator changes persist in the
                    // array.
                    ref EmitterContext emitterContext = ref emitterContexts[n];
                    
                    // Fast emit
                    while ((0 < emitterContext.EmitParticleCount) &&
                        (layer.ParticlesCount < max_particles))
                    {
                        // A delta of 0 puts burst particles at the context's current position.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlesArray[layer.ParticlesCount], 0.0f);
                        // Sets up the rates toward keyframe 1; the result is not checked here,
                        // since particles that have run out of keyframes are handled in the step
                        // loop on later frames.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesArray[layer.ParticlesCount]);
                        
                        // Add emitter to birth layer with the new particle's state
                        ref EmitterContext birth_emitter_context = ref birth_layer.AddEmitter();
                        birth_emitter_context.Position = particlesArray[layer.ParticlesCount].RenderPosition;
                        birth_emitter_context.PrevPosition = birth_emitter_context.Position;
                        birth_emitter_context.Direction = particlesArray[layer.ParticlesCount].Direction;
                        birth_emitter_context.Color.R = particlesArray[layer.ParticlesCount].ColorR;
                        birth_emitter_context.Color.G = particlesArray[layer.ParticlesCount].ColorG;
                        birth_emitter_context.Color.B = particlesArray[layer.ParticlesCount].ColorB;
                        birth_emitter_context.Color.A = particlesArray[layer.ParticlesCount].ColorA;
                        birth_emitter_context.Size.X = particlesArray[layer.ParticlesCount].RenderSizeX;
                        birth_emitter_context.Size.Y = particlesArray[layer.ParticlesCount].RenderSizeY;
                        // The birth context starts with that layer's initial burst count and an
                        // empty rate accumulator.
                        birth_emitter_context.EmitParticleCount = birth_layer.EmitterEnvironment.InitialParticleCount;
                        birth_emitter_context.EmitCount = 0.0f;
                        birth_emitter_context.LifeTime = particlesArray[layer.ParticlesCount].LifeTime;
                        // The probability roll decides once whether this context will ever emit at
                        // the rate; a failed roll leaves ElapsedTime at Single.MinValue, which
                        // stays negative.
                        birth_emitter_context.ElapsedTime = (random.NextFloat() <= birth_layer.EmitterEnvironment.EmitProbability)
                            ? 0.0f : global::System.Single.MinValue;

                        // The count goes up only after the birth context is filled, because every
                        // field above reads the slot at the current count.
                        ++layer.ParticlesCount;
                        // One unit of the pending burst is used per particle created.
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Emit particles at emission rate
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the time in seconds between emissions; zero or less
                // turns off rate emission entirely.
                global::System.Single interval = environment.EmissionRate;
                if (interval > 0.0f)
                {
                    // Rate emission runs after the burst pass, so it shares whatever room is left
                    // under the cap.
                    for (int n = 0; n < layer.EmittersCount; ++n)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[n];
                        // Each context's own age advances here, separately from the layer's
                        // elapsed time.
                        global::System.Single elapsed_time = emitterContext.ElapsedTime += floatedDelta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsed_time < 0) continue;
                        // A Duration of -1 means no time limit; otherwise the context stops
                        // emitting once its age passes Duration.
                        global::System.Boolean start_in_frame = true;
                        if (environment.Duration != -1.0f)
                        {
                            if (elapsed_time > environment.Duration)
                                start_in_frame = false;
                        }
                        if (start_in_frame)
                        {
                            // The window check is skipped for the full 0..1 range; otherwise
                            // emission is limited to a slice of the context's lifetime.
                            if (environment.StartEmitTimePercent != 0.0f ||
                                environment.EndEmitTimePercent != 1.0f)
                            {
                                // For example LifeTime 4 with percents 0.25 and 0.5 allows
                                // emission only while the context's age is between 1 and 2
                                // seconds.
                                global::System.Single start_emit = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                global::System.Single end_emit = environment.EndEmitTimePercent * emitterContext.LifeTime;
                                // Skipping here also skips the EmitCount update below, so time
                                // outside the window does not build up into a backlog.
                                if (emitterContext.ElapsedTime < start_emit ||
                                    emitterContext.ElapsedTime > end_emit)
                                    continue;
                            }

                            // Fast emit
                            global::System.Single time_since_emission = emitterContext.EmitCount + floatedDelta;
                            // Each pass consumes one interval, and the time still left is how long
                            // ago that particle was emitted within this frame.
                            while ((time_since_emission >= interval) &&
                                (layer.ParticlesCount < max_particles))
                            {
                                // Subtracting before creating the particle makes
                                // time_since_emission the age the new particle should already
                                // have.
                                time_since_emission -= interval;

                                // The leftover time as a fraction of the frame moves the emit
                                // point back along the context's path, spreading particles along a
                                // moving emitter.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlesArray[layer.ParticlesCount], time_since_emission * invDelta);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesArray[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time; if that already
                                // reaches its first keyframe boundary, the slot is not counted and
                                // is simply overwritten by the next particle.
                                if (ProcessLifeTime(&particlesArray[layer.ParticlesCount], layer.KeyFrames, time_since_emission))
                                {
                                    // Add emitter to birth layer with the new particle's state
                                    ref EmitterContext birth_emitter_context = ref birth_layer.AddEmitter();
                                    // Position is read before the catch-up step so that the birth
                                    // context's move covers the partial step taken.
                                    birth_emitter_context.PrevPosition = particlesArray[layer.ParticlesCount].RenderPosition; // Add previous position with start particle position
                                    // Catches the particle up by the time that has passed since it
                                    // was emitted within this frame.
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, &particlesArray[layer.ParticlesCount], time_since_emission);
                                    birth_emitter_context.Position = particlesArray[layer.ParticlesCount].RenderPosition;
                                    birth_emitter_context.Direction = particlesArray[layer.ParticlesCount].Direction;
                                    birth_emitter_context.Color.R = particlesArray[layer.ParticlesCount].ColorR;
                                    birth_emitter_context.Color.G = particlesArray[layer.ParticlesCount].ColorG;
                                    birth_emitter_context.Color.B = particlesArray[layer.ParticlesCount].ColorB;
                                    birth_emitter_context.Color.A = particlesArray[layer.ParticlesCount].ColorA;
                                    birth_emitter_context.Size.X = particlesArray[layer.ParticlesCount].RenderSizeX;
                                    birth_emitter_context.Size.Y = particlesArray[layer.ParticlesCount].RenderSizeY;
                                    birth_emitter_context.EmitParticleCount = birth_layer.EmitterEnvironment.InitialParticleCount;
                                    // The leftover time minus the frame length is stored, so
                                    // adding a frame's delta later gives exactly the leftover.
                                    birth_emitter_context.EmitCount = time_since_emission - floatedDelta;
                                    birth_emitter_context.LifeTime = particlesArray[layer.ParticlesCount].LifeTime;
                                    // Same once-per-context emission probability roll as for
                                    // burst-created contexts.
                                    birth_emitter_context.ElapsedTime = (random.NextFloat() <= birth_layer.EmitterEnvironment.EmitProbability)
                                        ? 0.0f : global::System.Single.MinValue;

                                    // Only particles that survive their catch-up step are counted.
                                    ++layer.ParticlesCount;
                                }
                            }

                            // When the cap cut the loop short, the accumulator is reduced to less
                            // than one interval, for example 0.35 with interval 0.1 becomes 0.05,
                            // so a backlog does not flood out once room frees up.
                            if (time_since_emission >= interval)
                                time_since_emission %= interval;

                            // Stores the remainder for the next frame's accumulation.
                            emitterContext.EmitCount = time_since_emission;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe being moved toward, so true means the particle has
        /// not yet reached that keyframe's start time.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            // Keyframe start times are fractions of the particle's own lifetime; for example 0.5
            // with LifeTime 2 marks the boundary at 1 second.
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Per-axis scaling of gravity and wind by the layer scale.
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Applies rates and physics over timeInSeconds, then builds RenderPosition from the
        /// physics position plus offsets that are recomputed every step and are not stored in
        /// Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864 *particle, float timeInSeconds)
        {
            // Color
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            // Size
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            // Frame
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Physics
            global::Evtero.Vector2D acceleration = global::Evtero.Vector2D.Zero;
            // Radial and tangential acceleration need a direction away from the emit point, which
            // is undefined when the particle sits exactly on it, so both are skipped in that case.
            if ((*particle).Position.X != 0.0f ||
                (*particle).Position.Y != 0.0f)
            {
                global::Evtero.Vector2D direction = new Vector2D();
                Vector2D.Normalize(in (*particle).Position, out direction);
                global::Evtero.Vector2D directionRadialAccelleration = direction;
                // (y, -x) is the unit direction rotated by a quarter turn, so tangential
                // acceleration pushes perpendicular to the radius.
                global::Evtero.Vector2D directionTangentialAccelleration = new Vector2D(direction.Y, -direction.X);
                directionRadialAccelleration.X *= (*particle).RadialAccel;
                directionRadialAccelleration.Y *= (*particle).RadialAccel;
                directionTangentialAccelleration.X *= (*particle).TangentialAccel;
                directionTangentialAccelleration.Y *= (*particle).TangentialAccel;
                acceleration.X = directionRadialAccelleration.X + directionTangentialAccelleration.X;
                acceleration.Y = directionRadialAccelleration.Y + directionTangentialAccelleration.Y;
            }
            // Gravity is the scaled copy from the physics context, not the raw environment value.
            acceleration.X += (*context).Gravity.X;
            acceleration.Y += (*context).Gravity.Y;
            global::Evtero.Vector2D emitToParticle;
            // The magnetic pull grows with the particle's distance from MagneticPoint, measured
            // from its absolute position (emit point plus offset).
            emitToParticle.X = physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X;
            emitToParticle.Y = physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y;
            emitToParticle.X *= physicsEnvironment.MagneticForce;
            emitToParticle.Y *= physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in emitToParticle, out acceleration);
            global::Evtero.Vector2D airResistance;
            // Air resistance is proportional to velocity and opposes it.
            airResistance.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            // Velocity is updated first and then used for the position (semi-implicit Euler); wind
            // moves the position directly without changing velocity.
            Vector2D.Add(in acceleration, in airResistance, out acceleration);
            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Blend with blend position and blend alpha multiplier
            global::System.Single blend_alpha = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // blend_alpha grows with the particle's life fraction times the multiplier, pulling
            // the render position toward BlendPosition as the particle ages.
            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, blend_alpha, out (*particle).RenderPosition);

            // Bezier transform
            global::System.Single lifetime = (*particle).ElapsedTime / (*particle).LifeTime;
            // A cubic Bezier offset evaluated at the life fraction is added, so every particle
            // follows the same curve shape on top of its physics path.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, lifetime, out global::Evtero.Vector2D result);
            Vector2D.Add(in (*particle).RenderPosition, in result, out (*particle).RenderPosition);

            // Compute coordinates
            global::System.Int32 ix = (global::System.Int32)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            global::System.Int32 iy = (global::System.Int32)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            // Negative coordinates are mirrored to positive ones before mapping into the map.
            ix = ix < 0 ? -ix : ix;
            iy = iy < 0 ? -iy : iy;
            // xTimes counts how many whole map widths the coordinate spans, and xCoord is the
            // remainder inside the map.
            global::System.Int32 xTimes = ix / physicsEnvironment.TurbulenceMapImageSize.Width;
            global::System.Int32 yTimes = iy / physicsEnvironment.TurbulenceMapImageSize.Height;
            global::System.Int32 xCoord = ix - xTimes * physicsEnvironment.TurbulenceMapImageSize.Width;
            global::System.Int32 yCoord = iy - yTimes * physicsEnvironment.TurbulenceMapImageSize.Height;
            // On odd repeats the coordinate is mirrored so the map tiles without seams; for
            // example width 256 and ix 300 give xTimes 1, xCoord 44, and then 44 + (255 - 88) =
            // 211.
            xCoord += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xCoord << 1)) * (xTimes % 2);
            yCoord += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yCoord << 1)) * (yTimes % 2);

            // Turbulence
            Vector2D path;
            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
            // then stays at full strength.
            global::System.Single alpha = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
                alpha = alpha > 1.0f ? 1.0f : alpha;
            // The map is read as one byte per pixel, row by row, with rows
            // TurbulenceMapImageSize.Width bytes long.
            var pointer = (byte *)physicsEnvironment.TurbulenceMapImage;
            path.X = pointer[yCoord * physicsEnvironment.TurbulenceMapImageSize.Width + xCoord];
            // The Y component is read from the vertically mirrored row, so a single channel
            // supplies two different values.
            path.Y = pointer[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - yCoord) * physicsEnvironment.TurbulenceMapImageSize.Width + xCoord];
            // Together with the next line this maps byte 0..255 to -1..1, for example 0 to -1 and
            // 255 to 1.
            Vector2D.Multiply(in path, 2.0f / 255.0f, out path);
            Vector2D.Subtract(in path, 1.0f, out path);
            // The turbulence offset goes only to RenderPosition, so it does not build up in the
            // physics position from step to step.
            Vector2D.Multiply(in path, physicsEnvironment.TurbulenceAffectPosition * alpha, out global::Evtero.Vector2D affectPosition);
            Vector2D.Add(in (*particle).RenderPosition, in affectPosition, out (*particle).RenderPosition);
            // The same map sample also changes the render sizes, scaled by TurbulenceAffectSize
            // and the fade-in.
            global::System.Single affectSize = physicsEnvironment.TurbulenceAffectSize * alpha;
            (*particle).RenderSizeX += path.X *affectSize;
            // Render sizes are clamped at zero so turbulence never produces a negative size.
            if ((*particle).RenderSizeX < 0.0f)
                (*particle).RenderSizeX = 0.0f;
            (*particle).RenderSizeY += path.Y *affectSize;
            if ((*particle).RenderSizeY < 0.0f)
                (*particle).RenderSizeY = 0.0f;
        }

        /// <summary>
        /// Moves the particle to its next keyframe and computes per-second rates that reach that
        /// keyframe's values by its start time; returns false when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(global::Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864 *particle)
        {
            // Being at the last keyframe means the particle's lifetime is used up.
            if ((*particle).KeyFrameIndex >= (keyframes.Length - 1))
            {
                // Must die
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                    return false;

                // Loopback
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }
            // The flags of the keyframe being left decide which properties change toward the next
            // keyframe.
            ref KeyFrame2 keyframe = ref keyframes[(*particle).KeyFrameIndex];
            global::Evtero.Particles.Emotion.ParticlesFlags flags = keyframe.UpdateFlags;
            (*particle).KeyFrameIndex++;
            ref KeyFrame2 nextKeyframe = ref keyframes[(*particle).KeyFrameIndex];
            // Rates are spread over the time left until the next keyframe's start; for example
            // LifeTime 2, StartTimePercent 0.5 and ElapsedTime 0.25 give 1 / 0.75.
            global::System.Single invTimeInKeyframe = 1.0f / (nextKeyframe.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
            // A target value plus variance minus the current value, times the inverse time, gives
            // a rate that lands on the target when StepParticle applies it for the rest of the
            // span.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                global::System.Single variance = 1.0f - (random.NextFloat() * 2.0f);
                global::System.Single colorR = nextKeyframe.Color.R;
                (*particle).DeltaColorR = (colorR + (nextKeyframe.ColorVariance.R * variance) - (*particle).ColorR) * invTimeInKeyframe;
            }
            else
            {
                (*particle).DeltaColorR = 0.0f;
            }
            // Cleared flags zero the rate, so that channel holds its value for the span.
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                global::System.Single variance = 1.0f - (random.NextFloat() * 2.0f);
                global::System.Single colorG = nextKeyframe.Color.G;
                (*particle).DeltaColorG = (colorG + (nextKeyframe.ColorVariance.G * variance) - (*particle).ColorG) * invTimeInKeyframe;
            }
            else
            {
                (*particle).DeltaColorG = 0;
            }
            // Each enabled channel draws its own variance, so only set flags use up random values.
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                global::System.Single variance = 1.0f - (random.NextFloat() * 2.0f);
                global::System.Single colorB = nextKeyframe.Color.B;
                (*particle).DeltaColorB = (colorB + (nextKeyframe.ColorVariance.B * variance) - (*particle).ColorB) * invTimeInKeyframe;
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }
            // Alpha follows the same rule as the other channels.
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                global::System.Single variance = 1.0f - (random.NextFloat() * 2.0f);
                global::System.Single colorA = nextKeyframe.Color.A;
                (*particle).DeltaColorA = (colorA + (nextKeyframe.ColorVariance.A * variance) - (*particle).ColorA) * invTimeInKeyframe;
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }
            // Size rates use the unrendered SizeX, so turbulence offsets do not feed into the
            // target.
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                global::System.Single variance = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaSizeX = (nextKeyframe.Size.X + (nextKeyframe.SizeVariance.X * variance) - (*particle).SizeX) * invTimeInKeyframe;
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }
            // The Y axis draws its own variance, separate from X.
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                global::System.Single variance = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaSizeY = (nextKeyframe.Size.Y + (nextKeyframe.SizeVariance.Y * variance) - (*particle).SizeY) * invTimeInKeyframe;
            }
            else
            {
                (*particle).DeltaSizeY = 0.0f;
            }
            // The frame variance is drawn whatever the flag says, so the random sequence uses the
            // same number of values here in both branches.
            global::System.Single frameVariance = 1.0f - (random.NextFloat() * 2.0f);
            // With the flag set, FrameSpeed becomes a rate that reaches the keyframe's frame;
            // otherwise it goes back to the emitter's base speed with variance.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (nextKeyframe.Frame + (nextKeyframe.FrameVariance * frameVariance) - (*particle).Frame) * invTimeInKeyframe;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * frameVariance);
            }
            // True means the particle has a new keyframe span to run through.
            return true;
        }
    }
}
