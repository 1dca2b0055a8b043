/*
 * Advances one particle layer per frame and spawns new particles from the emitter contexts the
 * layer owns. Update first ages every live particle and steps its physics, moving it to its next
 * keyframe or removing it when a keyframe time is reached. It then copies each survivor's
 * position, velocity, color and size into the birth layer's emitter context at the same index, so
 * that layer can emit from the particle. Next it emits initial bursts and rate-based particles
 * from this layer's own contexts. For each new particle, InitParticle seeds its state,
 * NextKeyFrame sets its per-second deltas, and a matching birth context is added.
 */
using Evtero.Utils;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Particle records of type Particle7848008 are stored as raw bytes in Layer.ParticlesData and
	/// reached through pointers; the methods here read and write them in place.
	/// </summary>
	public class LayerUpdater1064814061 : LayerUpdater
	{
		/// <summary>
		/// Byte stride of one record; Update casts ParticlesData to Particle7848008* and indexes it
		/// with this layout.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Seeds one particle from the layer's emitter and the spawning context. delta is the
        /// fraction of the frame to step back from Position toward PrevPosition, so particles
        /// spawned earlier in a frame start nearer the previous position. It is 0 for bursts and
        /// the leftover accumulator time divided by frame time for timed emission. The sequence of
        /// random draws is fixed, so the same seed replays the same particle.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Matrix2D invTransform;
            Vector2D localPosition, renderPosition;

            Emitter emitter = layer.Emitter;

            // Turns NextFloat's value r into 1 - 2r, a signed factor for variances: r = 0 gives
            // +1, r = 0.5 gives 0 and r = 1 gives -1.
            float randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
            // Keyframe 0 is the starting state; the caller runs NextKeyFrame right after this to
            // aim the particle at keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // Example with delta 0.25, PrevPosition (10,0) and Position (18,0): distance (-8,0)
            // scaled to (-2,0) gives EmitPosition (16,0).
            Vector2D distance = emitterContext.PrevPosition - emitterContext.Position;
            distance *= delta;
            particle->EmitPosition = emitterContext.Position + distance;

            // The layer's emitter shape function supplies a local offset around the emitter;
            // position variance and the emitter position relative to origin are added to it below.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out localPosition);

            // renderPosition is only scratch space for the random draw here; RenderPosition on the
            // particle is set properly below.
            renderPosition.X = random.NextFloat();
            localPosition.X += (renderPosition.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            localPosition.X += emitter.EmitterPosition.X - origin.X;

            renderPosition.Y = random.NextFloat();
            localPosition.Y += (renderPosition.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            localPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the linear part A, B, C, D of the transform is applied, so Position is an
            // offset from EmitPosition that rotates and scales but carries no translation.
            particle->Position.X = transform.A * localPosition.X + transform.B * localPosition.Y;
            particle->Position.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction points from DirectionOrigin's negation through the spawn offset, so
            // shifting DirectionOrigin bends the spray away from straight outward.
            localPosition.X += emitter.DirectionOrigin.X;
            localPosition.Y += emitter.DirectionOrigin.Y;

            // A zero offset is left unnormalized, which gives the particle no direction; only
            // SpeedInheritance can then move it.
            if (localPosition.X != 0.0f || localPosition.Y != 0.0f)
                Vector2D.Normalize(in localPosition, out localPosition);

            // Normalizing before the transform means a scaling transform also scales the launch
            // speed.
            particle->Direction.X = transform.A * localPosition.X + transform.B * localPosition.Y;
            particle->Direction.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * randomValue;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomValue;

            // SpeedInheritance adds a share of the parent context's velocity, so particles from a
            // moving emitter keep some of its motion.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends keyframe color with the parent color by ColorInheritance, then adds variance.
            // Example with inheritance 0.25, key R 1.0 and parent R 0.2: 0.75 + 0.05 = 0.8 before
            // variance.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;
            
            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;
            // RenderSize starts equal to Size; StepParticle recomputes it from Size each step and
            // then adds turbulence.
            particle->RenderSizeX = particle->SizeX;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomValue;
            particle->RenderSizeY = particle->SizeY;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Frame and FrameSpeed are set here, but NextKeyFrame sets FrameSpeed again right
            // after this.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
        }

        /// <summary>
        /// Runs once per frame with frameTime in milliseconds. The order of steps matters: live
        /// particles are advanced and their birth contexts refreshed before any new particles are
        /// written, and new particles are appended at ParticlesCount. The whole pass happens inside
        /// a single fixed block, so the particle pointer stays valid throughout.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds to seconds: 16 ms gives 0.016 s and an inverse of 62.5, which
            // InitParticle uses to turn leftover seconds into a fraction of the frame.
            float frameTimeInSeconds = frameTime * 0.001f;
            float frameTimeInverseInSeconds = 1.0f / frameTimeInSeconds;

            layer.ElapsedTime += frameTimeInSeconds;

            // Pins the managed byte array so the raw pointer cast below cannot be moved by the
            // garbage collector during the update.
            fixed(byte* pParticlesPtr = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)pParticlesPtr;

                Layer birth = layer.BirthLayer;

                // One physics context per call holds gravity and wind already multiplied by scale,
                // plus the layer's elapsed time for turbulence.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // Particle i is paired with birth.EmitterContexts[i], so every add or remove of a
                // particle is mirrored on the birth layer at the same index.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // While the particle's time is still before its current target keyframe, it is
                    // just stepped; otherwise the keyframe branch below runs and the same index is
                    // processed again.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], frameTimeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Swap-remove: the last particle moves into slot i, and the decrement
                            // of i after this block makes the loop process that moved particle
                            // next.
                            birth.RemoveEmitter(i);

                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels the time ProcessLifeTime is about to add again when i is
                            // revisited, so the particle's elapsed time is counted once and is
                            // checked against its new target keyframe.
                            particles[i].ElapsedTime -= frameTimeInSeconds;
                        }

                        i--;
                        continue;
                    }

                    ref EmitterContext particleEmitterContext = ref birth.EmitterContexts[i];

                    // PrevPosition keeps last frame's position so particles emitted from this
                    // context can be placed in between by InitParticle's delta.
                    particleEmitterContext.PrevPosition = particleEmitterContext.Position;
                    particleEmitterContext.Position = particles[i].RenderPosition;

                    particleEmitterContext.Direction = particles[i].Direction;

                    particleEmitterContext.Color.R = particles[i].ColorR;
                    particleEmitterContext.Color.G = particles[i].ColorG;
                    particleEmitterContext.Color.B = particles[i].ColorB;
                    particleEmitterContext.Color.A = particles[i].ColorA;

                    particleEmitterContext.Size.X = particles[i].RenderSizeX;
                    particleEmitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // Lets the emitter shape function prepare from its parameters before any Emit
                // calls in this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // Emission stops at the smaller of the configured limit and the buffer capacity,
                // so particles[layer.ParticlesCount] is written only within Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // Burst phase: each context emits its pending EmitParticleCount at once with delta
                // 0, so they all start at the context's current position. A full layer leaves the
                // rest pending for a later frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // A new birth context is added for each new particle, keeping the index
                        // pairing used by the first loop.
                        ref EmitterContext particleEmitterContext = ref birth.AddEmitter();

                        particleEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so particles the birth layer emits from
                        // this context on its first frame are not offset toward a previous
                        // position.
                        particleEmitterContext.PrevPosition = particleEmitterContext.Position;

                        particleEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                        particleEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        particleEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        particleEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        particleEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                        particleEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        particleEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                        particleEmitterContext.EmitParticleCount = birth.EmitterEnvironment.InitialParticleCount;
                        particleEmitterContext.EmitCount = 0.0f;
                        particleEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // The probability roll is made once per context: a miss sets ElapsedTime
                        // to float.MinValue, which stays negative and makes the timed loop skip
                        // that context.
                        particleEmitterContext.ElapsedTime = random.NextFloat() <= birth.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is used as seconds per particle: the accumulator emits one particle
                // each time it reaches this interval, and 0 or less turns timed emission off.
                float emissionTime = emitterEnvironment.EmissionRate;
                if (emissionTime > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // The context's ElapsedTime is advanced and the new value is used for the
                        // duration and window checks.
                        float time = emitterContext.ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (time < 0) continue;

                        // A Duration of -1 means the context emits for as long as it exists.
                        if (emitterEnvironment.Duration == -1.0f || time <= emitterEnvironment.Duration)
                        {
                            // The emission window is a fraction of the context's LifeTime, copied
                            // from its parent particle. The default 0 to 1 window skips the check.
                            // Example with LifeTime 2 and percents 0.25 to 0.5: particles are only
                            // emitted between 0.5 s and 1.0 s.
                            if(emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // Example with interval 0.005, carry 0.002 and frame 0.016: emitCount
                            // 0.018 emits three particles, leaving 0.013, 0.008 and 0.003. The
                            // first one is oldest, placed at fraction 0.8125 toward PrevPosition
                            // and aged by 0.013 s. The final 0.003 is carried over.
                            float emitCount = emitterContext.EmitCount + frameTimeInSeconds;

                            while (emitCount >= emissionTime && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionTime;

                                // The leftover emitCount is the particle's age at the end of this
                                // frame, and scaling it by the inverse frame time gives
                                // InitParticle's step-back fraction.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * frameTimeInverseInSeconds);

                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by the leftover time. If that time
                                // passes a keyframe, the particle moves on to its next keyframe as
                                // a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that ends while being aged is not counted, and its
                                // slot is overwritten by the next emission.
                                if (kept)
                                {
                                    ref EmitterContext particleEmitterContext = ref birth.AddEmitter();

                                    // PrevPosition is taken before the aging step and Position
                                    // after it, so the birth context has moved over the particle's
                                    // catch-up time.
                                    particleEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                                    particleEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;

                                    particleEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                                    particleEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    particleEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    particleEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    particleEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                                    particleEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    particleEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                                    particleEmitterContext.EmitParticleCount = birth.EmitterEnvironment.InitialParticleCount;
                                    particleEmitterContext.EmitCount = emitCount - frameTimeInSeconds;
                                    particleEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    particleEmitterContext.ElapsedTime = random.NextFloat() <= birth.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // Only true when the particle limit stopped the loop; dropping whole
                            // intervals keeps a backlog from bursting out once space frees up.
                            // Example: 0.018 % 0.005 = 0.003.
                            if (emitCount >= emissionTime)
                                emitCount %= emissionTime;

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still before the start time of
        /// its current target keyframe, which is StartTimePercent times LifeTime. Passing 0 only
        /// repeats the check after NextKeyFrame changes the target.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied component by component by scale once per Update, so the
        /// values in the context are used directly in every step.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds. Color, size, rotation and frame change by
        /// their per-second rates from NextKeyFrame. The accelerations are summed into velocity
        /// before velocity moves the position. RenderPosition and RenderSize are rebuilt from the
        /// base values on every call, so blend and turbulence offsets do not build up across
        /// frames.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D localAccel = Vector2D.Zero;

            // Radial and tangential acceleration need a direction from the emit point, so a
            // particle exactly at its emit point gets neither.
            if ((particle->Position.X != 0.0f || particle->Position.Y != 0.0f) && (particle->RadialAccel != 0.0f || particle->TangentialAccel != 0.0f))
            {
                Vector2D.Normalize(in particle->Position, out Vector2D radialAccel);

                // Perpendicular of the radial unit vector, (y, -x): radial (1,0) gives tangential
                // (0,-1).
                Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;

                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;

                localAccel.X = radialAccel.X + tangentialAccel.X;
                localAccel.Y = radialAccel.Y + tangentialAccel.Y;
            }

            if (context->Gravity.X != 0.0f || context->Gravity.Y != 0.0f)
            {
                localAccel.X += context->Gravity.X;
                localAccel.Y += context->Gravity.Y;
            }

            if (physicsEnvironment.MagneticForce != 0.0f)
            {
                Vector2D magneticAccel;
                // The pull toward MagneticPoint grows with the distance from the particle's
                // unblended position, and MagneticForce is the factor per unit of distance.
                magneticAccel.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
                magneticAccel.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

                localAccel.X += magneticAccel.X;
                localAccel.Y += magneticAccel.Y;
            }

            if (physicsEnvironment.AirResistance != 0.0f)
            {
                Vector2D airResistance;
                // Drag is proportional to the current velocity and opposes it.
                airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
                airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

                localAccel.X += airResistance.X;
                localAccel.Y += airResistance.Y;
            }

            // Velocity is updated before position, so this step's acceleration already affects
            // this step's movement.
            particle->Direction.X += localAccel.X * timeInSeconds;
            particle->Direction.Y += localAccel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and is not added to velocity, so drag has no effect
            // on it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The mix ratio grows with the particle's age relative to LifeTime, scaled by
            // BlendAlphaMultiplier, and is passed to Vector2D.Mix along with BlendPosition.
            float blendMixRatio = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendMixRatio, out particle->RenderPosition);

            // The turbulence map is sampled at the render position shifted by TurbulenceEvolution
            // times the layer's elapsed time, so the field drifts over time. The coordinates are
            // truncated to int, and the signs are dropped below.
            int samplePositionX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int samplePositionY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            samplePositionX = samplePositionX < 0 ? -samplePositionX : samplePositionX;
            samplePositionY = samplePositionY < 0 ? -samplePositionY : samplePositionY;

            // Tiles the map with mirroring: directionX counts whole tiles and sampleX is the
            // offset inside one. On odd tiles the offset becomes Width - 1 - sampleX, so the edges
            // of neighboring tiles meet. Example with Width 64: 70 gives tile 1 and offset 6,
            // mirrored to 57; 130 gives tile 2 and offset 2, kept as 2.
            int directionX = samplePositionX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int directionY = samplePositionY / physicsEnvironment.TurbulenceMapImageSize.Height;

            int sampleX = samplePositionX - directionX * physicsEnvironment.TurbulenceMapImageSize.Width;
            int sampleY = samplePositionY - directionY * physicsEnvironment.TurbulenceMapImageSize.Height;

            sampleX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (sampleX << 1)) * (directionX & 1);
            sampleY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (sampleY << 1)) * (directionY & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime of the particle's age and
            // stays at full strength after that.
            float affecRatio = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (affecRatio > 1.0f)
                affecRatio = 1.0f;

            byte* pTurbulenceData = (byte*)physicsEnvironment.TurbulenceMapImage;

            Vector2D turbulenceNormal;
            // The same byte map is read twice: X at the sampled row, and Y at the row mirrored
            // vertically.
            turbulenceNormal.X = *(pTurbulenceData + sampleX + sampleY * physicsEnvironment.TurbulenceMapImageSize.Width);
            turbulenceNormal.Y = *(pTurbulenceData + sampleX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - sampleY) * physicsEnvironment.TurbulenceMapImageSize.Width);

            // Maps a byte from 0 to 255 onto -1 to 1: 0 gives -1 and 255 gives +1.
            Vector2D.Multiply(in turbulenceNormal, 1.0f / 127.5f, out turbulenceNormal);
            Vector2D.Subtract(in turbulenceNormal, 1.0f, out turbulenceNormal);
            Vector2D.Multiply(in turbulenceNormal, physicsEnvironment.TurbulenceAffectPosition * affecRatio, out Vector2D turbulenceOffset);
            Vector2D.Add(in particle->RenderPosition, in turbulenceOffset, out particle->RenderPosition);

            float sizeAffec = physicsEnvironment.TurbulenceAffectSize * affecRatio;
            particle->RenderSizeX += turbulenceNormal.X * sizeAffec;
            // Turbulence can shrink the rendered size but never below zero; the base Size is
            // unchanged.
            if (particle->RenderSizeX < 0.0f)
                particle->RenderSizeX = 0.0f;

            particle->RenderSizeY += turbulenceNormal.Y * sizeAffec;
            if (particle->RenderSizeY < 0.0f)
                particle->RenderSizeY = 0.0f;
        }

        /// <summary>
        /// Makes the next keyframe the target and sets per-second rates so that each value reaches
        /// the target's value plus variance when the target's time comes. Returns false only when
        /// the particle is at its last keyframe and cannot loop back, and Update then removes it.
        /// The number of random draws depends on UpdateFlags, plus one fixed draw for the frame.
        /// </summary>
        protected unsafe bool NextKeyFrame(
            XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // At the last keyframe the particle either ends (returns false) or, with Loopback,
            // restarts at keyframe 0 with zero elapsed time. A particle with no lifetime ends even
            // with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // With fewer than two keyframes there is no next keyframe to loop to.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so each keyframe decides which values
            // change on the way to the next one.
            ParticlesFlags flags = prevKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            // t is one over the time left until the target keyframe. Example with LifeTime 2,
            // target percent 0.5 and ElapsedTime 0.2: t = 1 / 0.8 = 1.25, so a color going from 0
            // to 1 changes by 1.25 per second and arrives after 0.8 s.
            float t = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float random_;
            float nextValue;
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                random_ = 1.0f - random.NextFloat() * 2.0f;
                nextValue = keyframes[particle->KeyFrameIndex].Color.R;
                particle->DeltaColorR = (nextValue + keyframes[particle->KeyFrameIndex].ColorVariance.R * random_ - particle->ColorR) * t;
            }
            else
                particle->DeltaColorR = 0.0f;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                random_ = 1.0f - random.NextFloat() * 2.0f;
                nextValue = keyframes[particle->KeyFrameIndex].Color.G;
                particle->DeltaColorG = (nextValue + keyframes[particle->KeyFrameIndex].ColorVariance.G * random_ - particle->ColorG) * t;
            }
            else
                particle->DeltaColorG = 0.0f;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                random_ = 1.0f - random.NextFloat() * 2.0f;
                nextValue = keyframes[particle->KeyFrameIndex].Color.B;
                particle->DeltaColorB = (nextValue + keyframes[particle->KeyFrameIndex].ColorVariance.B * random_ - particle->ColorB) * t;
            }
            else
                particle->DeltaColorB = 0.0f;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                random_ = 1.0f - random.NextFloat() * 2.0f;
                nextValue = keyframes[particle->KeyFrameIndex].Color.A;
                particle->DeltaColorA = (nextValue + keyframes[particle->KeyFrameIndex].ColorVariance.A * random_ - particle->ColorA) * t;
            }
            else
                particle->DeltaColorA = 0.0f;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                random_ = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyframes[particle->KeyFrameIndex].Size.X + keyframes[particle->KeyFrameIndex].SizeVariance.X * random_ - particle->SizeX) * t;
            }
            else
                particle->DeltaSizeX = 0.0f;

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                random_ = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (keyframes[particle->KeyFrameIndex].Size.Y + keyframes[particle->KeyFrameIndex].SizeVariance.Y * random_ - particle->SizeY) * t;
            }
            else
                particle->DeltaSizeY = 0.0f;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                random_ = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (keyframes[particle->KeyFrameIndex].Rotate + keyframes[particle->KeyFrameIndex].RotateVariance * random_ - particle->Rotate) * t;
            }
            else
                particle->DeltaRotate = 0.0f;

            // This draw is always made, whether or not Frame is flagged, and it serves either
            // branch below.
            random_ = 1.0f - random.NextFloat() * 2.0f;

            // With Frame flagged, FrameSpeed is set so the frame reaches the target keyframe's
            // value on time; otherwise it returns to the emitter's own speed with variance.
            if ((flags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (keyframes[particle->KeyFrameIndex].Frame + keyframes[particle->KeyFrameIndex].FrameVariance * random_ - particle->Frame) * t;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_;

            return true;
        }
    }
}
