/*
 * Advances one particle layer by one frame and spawns new particles into it. Update first ages
 * each live particle. ProcessLifeTime reports whether the particle is still before its target
 * keyframe, and if so StepParticle integrates its color, size, frame, physics and turbulence.
 * Otherwise NextKeyFrame sets new per-second deltas toward the following keyframe, or ends the
 * particle, which then becomes an emitter context on the death layer. After that, pending burst
 * counts and the timed emission of each emitter context create particles through InitParticle. All
 * particles live in the pinned ParticlesData buffer, whose live part is its first ParticlesCount
 * entries.
 */
using System;
using Evtero.Utils;
using Evtero;

//
// LayerUpdater1064551918
// 
namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// LayerUpdater
    /// </summary>
    public class LayerUpdater1064551918 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the stride at which Update reads ParticlesData as an
        /// array of Particle7585864.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, keyframe 0 and the spawning context;
        /// delta places it between the context's current and previous position, and it does not set
        /// the per-second deltas, which NextKeyFrame must set afterwards.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D temp, local_position;

            ref Emitter emitter = ref layer.Emitter;
            // Maps NextFloat from 0..1 to 1..-1 (0.25 gives 0.5), so each variance is applied
            // symmetrically around its base value; a fresh multiplier is drawn for every
            // randomized property.
            float random_multiplier = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random_multiplier;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            /// Emitter position
            Vector2D position_delta = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta: delta 0 spawns at the
            // current position, and 0.35 spawns 35% of the way back toward where the context was
            // last frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out position_delta);
            Vector2D.Multiply(in position_delta, delta, out position_delta);
            Vector2D.Add(in emitterContext.Position, in position_delta, out particle->EmitPosition);

            // The emitter function gives an offset that is local to the emitter; jitter by
            // PositionVariance and the emitter's position relative to origin are added before the
            // transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out local_position);

            temp.X = random.NextFloat();
            local_position.X += (temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            local_position.X += emitter.EmitterPosition.X - origin.X;

            temp.Y = random.NextFloat();
            local_position.Y += (temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            local_position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the local offset goes through the 2x2 matrix; EmitPosition stays untransformed,
            // and the two are summed only for RenderPosition.
            particle->Position.X = transform.A * local_position.X + transform.B * local_position.Y;
            particle->Position.Y = transform.C * local_position.X + transform.D * local_position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The initial direction points from DirectionOrigin's negated offset through the spawn
            // offset, so particles fly outward from that point.
            local_position.X += emitter.DirectionOrigin.X;
            local_position.Y += emitter.DirectionOrigin.Y;
            // A zero vector is kept as is, which leaves the particle with no initial velocity
            // whatever its speed.
            if (local_position.X != 0.0f || local_position.Y != 0.0f)
            {
                Vector2D.Normalize(in local_position, out local_position);
            }
            particle->Direction.X = transform.A * local_position.X + transform.B * local_position.Y;
            particle->Direction.Y = transform.C * local_position.X + transform.D * local_position.Y;

            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            float vmul = emitter.Speed + emitter.SpeedVariance * random_multiplier;
            // Direction becomes a velocity: a unit vector scaled by Speed plus or minus
            // SpeedVariance.
            particle->Direction.X *= vmul;
            particle->Direction.Y *= vmul;

            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random_multiplier;

            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random_multiplier;

            // Inherited context velocity is added after the speed scaling, so SpeedInheritance
            // scales the context's raw Direction.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends keyframe 0 with the context color by ColorInheritance before variance; color
            // 1.0, context 0.5 and inheritance 0.5 give 0.75.
            particle->ColorR = (particle->ColorR) * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random_multiplier;

            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = (particle->ColorG) * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random_multiplier;

            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = (particle->ColorB) * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random_multiplier;

            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = (particle->ColorA) * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random_multiplier;

            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = (particle->SizeX) * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random_multiplier;
            // Render size starts equal to the logical size; StepParticle later resets it each step
            // and adds turbulence on top.
            particle->RenderSizeX = particle->SizeX;

            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = (particle->SizeY) * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * random_multiplier;
            particle->RenderSizeY = particle->SizeY;

            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            // Frame and FrameSpeed come from keyframe 0 and the emitter, and NextKeyFrame may
            // overwrite FrameSpeed to reach the next keyframe's frame.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random_multiplier;

            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_multiplier;
        }

        /// <inheritdoc/>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 16 ms becomes 0.016 s; all particle times below are
            // in seconds.
            float frame_time_in_seconds = frameTime * 0.001f;
            // 1f / `frame_time_in_seconds`
            float frame_time_in_seconds_reverse = 1.0f / frame_time_in_seconds;

            layer.ElapsedTime += frame_time_in_seconds;

            // Pinning keeps the byte buffer from moving while raw particle pointers into it are
            // used for the whole frame.
            fixed (byte* particles_ptr = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)particles_ptr;
                Layer death_layer = layer.DeathLayer;

                // Apply environment
                PhysicsEnvironmentContext* environment = stackalloc PhysicsEnvironmentContext[1];
                // The per-frame context carries the layer's total elapsed time, which drives the
                // turbulence map drift, plus gravity and wind scaled for this frame.
                environment->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environment);

                // Update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // While the particle is before its target keyframe's start it is simply
                    // stepped; ProcessLifeTime has already added this frame's time.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, frame_time_in_seconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, environment, particles + i, frame_time_in_seconds);
                        continue;
                    }

                    // A false result means the last keyframe was passed without looping, so the
                    // particle ends and seeds a new context on the death layer.
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                    {
                        ref EmitterContext emitter_context = ref death_layer.AddEmitter();
                        emitter_context.Position = particles[i].RenderPosition;
                        // PrevPosition equals Position, so particles the death layer interpolates
                        // from this context all start at the dead particle's spot.
                        emitter_context.PrevPosition = emitter_context.Position;
                        emitter_context.Direction = particles[i].Direction;
                        emitter_context.Color.R = particles[i].ColorR;
                        emitter_context.Color.G = particles[i].ColorG;
                        emitter_context.Color.B = particles[i].ColorB;
                        emitter_context.Color.A = particles[i].ColorA;
                        emitter_context.Size.X = particles[i].RenderSizeX;
                        emitter_context.Size.Y = particles[i].RenderSizeY;
                        // The death context starts with the death layer's initial burst count and
                        // its own lifetime copied from the dead particle, which bounds its timed
                        // emission window.
                        emitter_context.EmitParticleCount = death_layer.EmitterEnvironment.InitialParticleCount;
                        emitter_context.EmitCount = 0.0f;
                        emitter_context.LifeTime = particles[i].LifeTime;
                        emitter_context.ElapsedTime = (random.NextFloat() <= death_layer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;
                        // Swap-remove: the last live particle fills slot i, so order is not kept,
                        // and the i-- below makes the loop process the moved particle.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Subtracting the frame time here cancels the addition that
                        // ProcessLifeTime makes again when i-- repeats this index, so the particle
                        // is retested against its new keyframe without aging twice.
                        particles[i].ElapsedTime -= frame_time_in_seconds;
                    }
                    // Reprocesses the same slot, either for the swapped-in particle or for the
                    // particle with its new keyframe; a particle can advance several keyframes in
                    // one frame.
                    i--;
                }

                // Emit particles from emitter contexts
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitter_contexts = layer.EmitterContexts;
                // The effective limit is the smaller of the configured ParticleLimit and the
                // buffer capacity.
                uint particle_limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particle_limit > layer.Capacity)
                {
                    particle_limit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter_context = ref emitter_contexts[i];

                    // Burst emission uses delta 0 and no stepping; if the limit is reached, the
                    // remaining EmitParticleCount stays on the context for later frames.
                    while (emitter_context.EmitParticleCount > 0 && layer.ParticlesCount < particle_limit)
                    {
                        InitParticle(random, layer, ref emitter_context, origin, transform, particles + layer.ParticlesCount, 0.0f);
                        // The return value is ignored here, so a burst particle is counted even
                        // when there is no next keyframe to head for.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitter_context.EmitParticleCount--;
                    }
                }

                // Emitter environment
                ref EmitterEnvironment environment_emitter = ref layer.EmitterEnvironment;
                // EmissionRate is used as seconds between particles: accumulated time is compared
                // with it and one interval is spent per spawned particle. Zero or below disables
                // timed emission.
                float emission_rate = environment_emitter.EmissionRate;
                if (emission_rate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter_context = ref emitter_contexts[i];
                        float emitter_elapsed = (emitter_context.ElapsedTime += frame_time_in_seconds);
                        // A context that failed its probability roll never emits over time.
                        if (emitter_elapsed < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means the context emits without a time limit.
                        if (environment_emitter.Duration != -1.0f && emitter_elapsed > environment_emitter.Duration)
                        {
                            continue;
                        }

                        // The window is a fraction of the context's lifetime; start 0.2 and end
                        // 0.8 with a lifetime of 2 s emit only between 0.4 s and 1.6 s. The
                        // default 0..1 skips the check.
                        if (environment_emitter.StartEmitTimePercent != 0.0f || environment_emitter.EndEmitTimePercent != 1.0f)
                        {
                            float start = environment_emitter.StartEmitTimePercent * emitter_context.LifeTime;
                            float end = environment_emitter.EndEmitTimePercent * emitter_context.LifeTime;
                            if (emitter_context.ElapsedTime < start || emitter_context.ElapsedTime > end)
                            {
                                continue;
                            }
                        }

                        // EmitCount holds time owed to emission since the last spawn, carried
                        // between frames.
                        float rateDT = (emitter_context.EmitCount += frame_time_in_seconds);
                        while (rateDT >= emission_rate && layer.ParticlesCount < particle_limit)
                        {
                            rateDT -= emission_rate;
                            // rateDT is the time left after this spawn point; with 0.02 s frames,
                            // interval 0.005 and 0.012 s owed, the first particle gets rateDT
                            // 0.007 and delta 0.35, so earlier spawns sit nearer the previous
                            // position.
                            InitParticle(random, layer, ref emitter_context, origin, transform, particles + layer.ParticlesCount, rateDT * frame_time_in_seconds_reverse);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            // The new particle is aged by rateDT. If that time passes a keyframe,
                            // the particle moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, rateDT);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            // A particle that was not kept is not counted, and its slot is
                            // overwritten by the next InitParticle.
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, environment, particles + layer.ParticlesCount, rateDT);
                                layer.ParticlesCount++;
                            }
                        }
                        // When the limit stops spawning, whole owed intervals are dropped and only
                        // the fraction is kept; 0.017 with interval 0.005 becomes 0.002.
                        if (rateDT >= emission_rate)
                        {
                            rateDT %= emission_rate;
                        }
                        emitter_context.EmitCount = rateDT;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle, then returns true while its elapsed time is before the target
        /// keyframe's start; with LifeTime 2 and StartTimePercent 0.5 it is true until 1.0 s.
        /// KeyFrameIndex points at the keyframe being approached, not the one just left.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Writes the scaled gravity and wind into the per-frame context; the other physics values
        /// are read unscaled from the environment.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds: linear keyframe deltas, then acceleration,
        /// velocity and position, then the render position with blending and turbulence.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            // The deltas are per second and were set by NextKeyFrame, so stepping to the
            // keyframe's start lands on its target value.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D newAcc = Vector2D.Zero;
            // Position is the offset from EmitPosition, so radial and tangential accelerations act
            // around the spawn point and are skipped at a zero offset.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radial, tangent;

                Vector2D.Normalize(in particle->Position, out radial);
                // (y, -x) is the radial direction rotated a quarter turn, so TangentialAccel
                // swirls the particle around its spawn point.
                tangent = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;

                newAcc.X = radial.X + tangent.X;
                newAcc.Y = radial.Y + tangent.Y;
            }

            newAcc.X += context->Gravity.X;
            newAcc.Y += context->Gravity.Y;

            Vector2D magneticAcc;
            // The magnetic pull grows linearly with the distance from the particle's world
            // position to MagneticPoint.
            magneticAcc.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAcc.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(newAcc, in magneticAcc, out newAcc);

            Vector2D airResistanceAcc;
            // Air resistance opposes the current velocity in proportion to it.
            airResistanceAcc.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistanceAcc.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(newAcc, in airResistanceAcc, out newAcc);

            // Velocity is updated first, and the position then moves with the new velocity.
            particle->Direction.X += newAcc.X * timeInSeconds;
            particle->Direction.Y += newAcc.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts position directly and never enters the velocity, so air resistance does
            // not damp it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The factor grows with age; at half the lifetime and a multiplier of 1 the render
            // position is mixed halfway toward BlendPosition.
            float blendPosition = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendPosition, out particle->RenderPosition);

            // Turbulence samples are taken at the render position drifted by TurbulenceEvolution
            // times the layer's elapsed time, truncated to whole pixels and made non-negative.
            int position_x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int position_y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            position_x = (position_x < 0) ? -position_x : position_x;
            position_y = (position_y < 0) ? -position_y : position_y;

            // xIn and yIn count whole map tiles, and the residue is the pixel within the tile.
            int xIn = position_x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yIn = position_y / physicsEnvironment.TurbulenceMapImageSize.Height;

            int xResidue = position_x - xIn * physicsEnvironment.TurbulenceMapImageSize.Width;
            int yResidue = position_y - yIn * physicsEnvironment.TurbulenceMapImageSize.Height;
            // Odd tiles are mirrored so the map tiles without seams; with width 64, x 70 gives
            // tile 1 and residue 6, mirrored to 57.
            xResidue += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xResidue << 1)) * (xIn & 1);
            yResidue += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yResidue << 1)) * (yIn & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
            // is capped at full strength.
            float blendFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (blendFactor > 1.0f)
            {
                blendFactor = 1.0f;
            }

            byte* turbulenceMap = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D influence;
            // X influence reads row yResidue and Y influence reads the vertically flipped row of
            // the same column of the byte map.
            influence.X = (turbulenceMap + xResidue)[yResidue * physicsEnvironment.TurbulenceMapImageSize.Width];
            influence.Y = (turbulenceMap + xResidue)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - yResidue) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Maps each byte from 0..255 to -1..1: 0 gives -1, and 255 gives 1.
            Vector2D.Multiply(in influence, 2.0f / 255.0f, out influence);
            Vector2D.Subtract(in influence, 1.0f, out influence);
            Vector2D.Multiply(in influence, physicsEnvironment.TurbulenceAffectPosition * blendFactor, out Vector2D deltaPos);
            Vector2D.Add(in particle->RenderPosition, in deltaPos, out particle->RenderPosition);

            float deltaSize = physicsEnvironment.TurbulenceAffectSize * blendFactor;
            // Turbulence can shrink the rendered size but never below zero; the logical size is
            // left untouched.
            particle->RenderSizeX += influence.X * deltaSize;
            if (particle->RenderSizeX < 0.0f)
            {
                particle->RenderSizeX = 0.0f;
            }
            particle->RenderSizeY += influence.Y * deltaSize;
            if (particle->RenderSizeY < 0.0f)
            {
                particle->RenderSizeY = 0.0f;
            }
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas that reach that
        /// keyframe's randomized values exactly at its start time; it returns false only when the
        /// particle must end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // The particle is at the last keyframe. With Loopback it restarts at keyframe 0 with
            // its elapsed time reset, so it lives another full lifetime. A particle with no
            // lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= (keyframes.Length - 1))
            {
                // With fewer than two keyframes there is nothing to loop toward, so the particle
                // ends.
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // 
            // This method should called between [ ProcessLifeTime() ]
            // and [ StepParticle() ].
            // 
            ref KeyFrame2 current_frame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties change on the way to
            // the next one.
            ParticlesFlags update_flags = current_frame.UpdateFlags;
            particle->KeyFrameIndex++;

            // prepare for prev frame's changes calculation.
            float random_multiplier, timeFactor;
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // 1 / next keyframe needs time
            timeFactor = 1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((update_flags & ParticlesFlags.ColorR) != 0)
            {
                random_multiplier = 1.0f - random.NextFloat() * 2.0f;
                float next_need;

                next_need = keyframe.Color.R;
                // Target minus current times timeFactor: going from 0.2 to 1.0 with timeFactor
                // 1.25 gives 1.0 per second, which reaches 1.0 after the remaining 0.8 s.
                particle->DeltaColorR = (next_need + keyframe.ColorVariance.R * random_multiplier - particle->ColorR) * timeFactor;
            }
            else
            {
                // A cleared flag holds the property at its current value until the next keyframe.
                particle->DeltaColorR = 0.0f;
            }

            if ((update_flags & ParticlesFlags.ColorG) != 0)
            {
                random_multiplier = 1.0f - random.NextFloat() * 2.0f;
                float next_need;

                next_need = keyframe.Color.G;
                particle->DeltaColorG = (next_need + keyframe.ColorVariance.G * random_multiplier - particle->ColorG) * timeFactor;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((update_flags & ParticlesFlags.ColorB) != 0)
            {
                random_multiplier = 1.0f - random.NextFloat() * 2.0f;
                float next_need;

                next_need = keyframe.Color.B;
                particle->DeltaColorB = (next_need + keyframe.ColorVariance.B * random_multiplier - particle->ColorB) * timeFactor;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((update_flags & ParticlesFlags.ColorA) != 0)
            {
                random_multiplier = 1.0f - random.NextFloat() * 2.0f;
                float next_need;

                next_need = keyframe.Color.A;
                particle->DeltaColorA = (next_need + keyframe.ColorVariance.A * random_multiplier - particle->ColorA) * timeFactor;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((update_flags & ParticlesFlags.SizeX) != 0)
            {
                random_multiplier = 1.0f - random.NextFloat() * 2.0f;

                float next_need = keyframe.Size.X;
                particle->DeltaSizeX = (next_need + keyframe.SizeVariance.X * random_multiplier - particle->SizeX) * timeFactor;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((update_flags & ParticlesFlags.SizeY) != 0)
            {
                random_multiplier = 1.0f - random.NextFloat() * 2.0f;

                float next_need = keyframe.Size.Y;
                particle->DeltaSizeY = (next_need + keyframe.SizeVariance.Y * random_multiplier - particle->SizeY) * timeFactor;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }

            // This multiplier is drawn before the flag test, so both branches use it.
            random_multiplier = 1.0f - random.NextFloat() * 2.0f;
            if ((update_flags & ParticlesFlags.Frame) != 0)
            {
                float next_need = keyframe.Frame;
                particle->FrameSpeed = (next_need + keyframe.FrameVariance * random_multiplier - particle->Frame) * timeFactor;
            }
            else
            {
                // Without the Frame flag, FrameSpeed returns to the emitter's speed with a fresh
                // variance instead of aiming at a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_multiplier;
            }

            return true;
        }
    }
}
