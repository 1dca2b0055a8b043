/*
 * Advances one particle layer by a frame and emits its new particles, over a byte buffer viewed as
 * an array of Particle7585864. Update ages each live particle with ProcessLifeTime and moves it
 * with StepParticle, or, at the end of a keyframe segment, calls NextKeyFrame to set up the next
 * segment or to drop the particle. It then adds burst particles and rate-based particles through
 * InitParticle. Each new particle needs a NextKeyFrame call before it is stepped, because
 * StepParticle only applies the per-second deltas that NextKeyFrame stores. All methods share the
 * layer's ParticlesCount and the fields of each particle record.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
    public class LayerUpdater1064551916 : LayerUpdater {
        /// <summary>
        /// This size lets Update view the ParticlesData byte array as a Particle7585864 array, so
        /// it must match the struct that the pointer casts use.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);
        /// <summary>
        /// Seeds one particle from the emitter's base values, keyframe 0 and the emitter context.
        /// Each randomized value is base plus variance times a factor of 1 - 2r. delta is how far
        /// the spawn point is moved back from the context's current position toward its previous
        /// one, so particles emitted within one frame spread along the emitter's path. The
        /// particle's deltas are left for the NextKeyFrame call that follows.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta) {
            Vector2D temp, value;
            ref Emitter emitter = ref layer.Emitter;
            // A draw r maps to 1 - 2r. For example, r = 0.25 gives 0.5, so LifeTime 2 with
            // variance 0.5 becomes 2.25. Each attribute below takes a fresh draw, so the number
            // and order of draws decide the random sequence.
            float factor = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * factor;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D offset = default;
            // Worked example: Position (10, 0), PrevPosition (0, 0) and delta 0.25 give an offset
            // of (-2.5, 0), so EmitPosition is (7.5, 0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out offset);
            Vector2D.Multiply(in offset, delta, out offset);
            Vector2D.Add(in emitterContext.Position, in offset, out particle->EmitPosition);
            // The emitter function gives a local offset. It is jittered by PositionVariance,
            // shifted by the emitter position relative to origin, and then mapped by the 2x2
            // transform into Position, which is kept relative to EmitPosition.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out value);
            temp.X = random.NextFloat();
            value.X += (temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            value.X += emitter.EmitterPosition.X - origin.X;
            temp.Y = random.NextFloat();
            value.Y += (temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            value.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * value.X + transform.B * value.Y;
            particle->Position.Y = transform.C * value.X + transform.D * value.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // value is reused here as the direction source because the position no longer needs
            // it. Direction is value plus DirectionOrigin, normalized, and then sent through the
            // same transform as the position.
            value.X += emitter.DirectionOrigin.X;
            value.Y += emitter.DirectionOrigin.Y;
            // A zero vector is left unnormalized, so such a particle starts with no
            // direction-based velocity and keeps only what it inherits from the emitter.
            if (value.X != 0.0f || value.Y != 0.0f) {
                Vector2D.Normalize(in value, out value);
            }
            particle->Direction.X = transform.A * value.X + transform.B * value.Y;
            particle->Direction.Y = transform.C * value.X + transform.D * value.Y;
            factor = 1.0f - random.NextFloat() * 2.0f;
            // From here on, Direction holds a velocity: the unit direction times a randomized
            // speed.
            float velocity = emitter.Speed + emitter.SpeedVariance * factor;
            particle->Direction.X *= velocity;
            particle->Direction.Y *= velocity;
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * factor;
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * factor;
            // SpeedInheritance adds a share of the context's own direction to the particle's
            // velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Each channel blends the keyframe 0 value toward the context value by the inheritance
            // share, and then adds variance. Example: key R 1, context R 0 and inheritance 0.25
            // give 0.75 before variance.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * factor;
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * factor;
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * factor;
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * factor;
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * factor;
            // RenderSize starts equal to Size. StepParticle recomputes it from Size each step, so
            // turbulence never builds up in Size.
            particle->RenderSizeX = particle->SizeX;
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * factor;
            particle->RenderSizeY = particle->SizeY;
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * factor;
            factor = 1.0f - random.NextFloat() * 2.0f;
            // This FrameSpeed stands only until the NextKeyFrame call that follows, which replaces
            // it.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * factor;
        }
        /// <summary>
        /// Runs in a fixed order: age and step existing particles, call Prepare, emit bursts, then
        /// emit by rate. New particles are added after the loop over existing ones, so burst
        /// particles are not stepped in the frame they appear.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
            // frameTime is scaled by 0.001 into seconds. The inverse turns leftover emission time
            // into the delta fraction that InitParticle takes.
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            // Pinning keeps the particle pointer valid for all reads and writes in this block.
            fixed (byte* _particles = layer.ParticlesData) {
                Particle7585864* particles = (Particle7585864*)_particles;
                // One context holds gravity and wind after scaling, plus the layer's elapsed time.
                // Every StepParticle call in this frame shares it.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);
                // Each particle's elapsed time is advanced, and on a keyframe boundary the same
                // slot is retried via i-- so the frame time, taken back and re-added, is spent on
                // the next keyframe's deltas in this same frame; when none follows, the last
                // particle is swapped into slot i, so order is not kept and the moved particle is
                // also processed.
                for (int i = 0; i < layer.ParticlesCount; i++) {
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds)) {
                        StepParticle(layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
                    } else {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i)) {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This undoes the age added by ProcessLifeTime. The retry through i--
                            // adds it again, checked against the new segment.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Paired with the swap-remove above: it re-examines slot i, either the
                        // same particle on its new keyframe or the particle moved in from the end.
                        // A zero-length segment fails the check again, so NextKeyFrame advances the
                        // keyframe index and the repeats end.
                        i--;
                    }
                }
                // Prepare runs once, before any Emit call made by InitParticle in this frame.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitters = layer.EmitterContexts;
                // The cap is the smaller of the environment limit and Capacity, so writes at
                // particles + ParticlesCount stay within it. A negative ParticleLimit becomes a
                // large uint and so falls back to Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) {
                    particleLimit = layer.Capacity;
                }
                // Pending burst requests are spawned at the context's current position (delta 0).
                // If the cap stops a loop, the rest of EmitParticleCount stays for later frames.
                for (int i = 0; i < layer.EmittersCount; i++) {
                    ref EmitterContext emitter = ref emitters[i];
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit) {
                        InitParticle(random, layer, ref emitter, origin, transform, particles + layer.ParticlesCount, 0.0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds per particle: accumulated time pays out one
                // particle for each EmissionRate spent.
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0.0f) {
                    for (int i = 0; i < layer.EmittersCount; i++) {
                        ref EmitterContext emitter = ref emitters[i];
                        float elapsedTime = emitter.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means the context keeps emitting for as long as it
                        // lives.
                        if (environment.Duration == -1.0f || elapsedTime <= environment.Duration) {
                            // The window is a share of the context's LifeTime. For example,
                            // LifeTime 4 with percents 0.25 and 0.5 emits only between ages 1 and
                            // 2.
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f) {
                                float startEmitTime = environment.StartEmitTimePercent * emitter.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitter.LifeTime;
                                if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime) {
                                    continue;
                                }
                            }
                            // EmitCount carries unspent time across frames. Example: a carry of
                            // 0.03, a frame of 0.25 and a rate of 0.1 give 0.28. That yields
                            // particles with leftovers of 0.18 and 0.08, and 0.08 is carried to
                            // the next frame.
                            var deltaTime = emitter.EmitCount + timeInSeconds;
                            while (deltaTime >= emissionRate && layer.ParticlesCount < particleLimit) {
                                deltaTime -= emissionRate;
                                // The leftover over the frame time places each particle back along
                                // the path. For example, 0.18 / 0.25 = 0.72 puts it 72 percent of
                                // the way toward PrevPosition, matching how early in the frame it
                                // was due.
                                InitParticle(random, layer, ref emitter, origin, transform, particles + layer.ParticlesCount, deltaTime * invTimeInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, deltaTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept) {
                                    StepParticle(layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, deltaTime);
                                    layer.ParticlesCount++;
                                }
                            }
                            // When the cap cut the loop short, the modulo keeps the carry below
                            // one interval, so the blocked time does not turn into a burst later.
                            if (deltaTime >= emissionRate) {
                                deltaTime %= emissionRate;
                            }
                            emitter.EmitCount = deltaTime;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds age and reports whether the particle is still inside its segment. KeyFrameIndex
        /// points at the segment's end keyframe, so the segment ends at that keyframe's
        /// StartTimePercent times LifeTime. Example: LifeTime 2 and a start of 0.5 give false once
        /// the age reaches 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
            // Gravity and wind are scaled once per frame here, not once per particle.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Applies the linear keyframe deltas, then physics. The velocity is updated before the
        /// position, so the position uses this step's new velocity. Wind moves the position
        /// directly without touching the velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds) {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D acceleration = Vector2D.Zero;
            // Radial and tangential acceleration act relative to Position, the offset from
            // EmitPosition. pb is the unit offset turned by -90 degrees, so (1, 0) gives (0, -1).
            // A particle exactly at its emit point gets neither.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f) {
                var pm = new Vector2D();
                Vector2D.Normalize(in particle->Position, out pm);
                var pb = new Vector2D(pm.Y, -pm.X);
                pm.X *= particle->RadialAccel;
                pm.Y *= particle->RadialAccel;
                pb.X *= particle->TangentialAccel;
                pb.Y *= particle->TangentialAccel;
                acceleration.X = pm.X + pb.X;
                acceleration.Y = pm.Y + pb.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            // The magnetic pull grows with the distance from the particle's world position,
            // EmitPosition plus Position, to MagneticPoint.
            Vector2D vector = new Vector2D
            {
                X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce,
                Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce
            };
            Vector2D.Add(in acceleration, in vector, out acceleration);
            // Air resistance is opposite the velocity and proportional to it.
            Vector2D vector2 = new Vector2D
            {
                X = -particle->Direction.X * physicsEnvironment.AirResistance,
                Y = -particle->Direction.Y * physicsEnvironment.AirResistance
            };
            Vector2D.Add(in acceleration, in vector2, out acceleration);
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // alpha grows with the share of life used. For example, age 1 of LifeTime 2 with a
            // multiplier of 0.5 gives 0.25. The render position is mixed toward BlendPosition by
            // that amount.
            float alpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, alpha, out particle->RenderPosition);
            // Turbulence is sampled at the render position, shifted over time by
            // TurbulenceEvolution and the layer's elapsed time. Negative coordinates are mirrored
            // to positive ones.
            int num = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int num2 = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            num = (num < 0) ? (-num) : num;
            num2 = (num2 < 0) ? (-num2) : num2;
            // The map is tiled with every odd tile mirrored. Example with width 64: 70 falls in
            // tile 1 at offset 6, and the odd tile mirrors it to 6 + (63 - 12) = 57.
            int num3 = num / physicsEnvironment.TurbulenceMapImageSize.Width;
            int num4 = num2 / physicsEnvironment.TurbulenceMapImageSize.Height;
            int num5 = num - num3 * physicsEnvironment.TurbulenceMapImageSize.Width;
            int num6 = num2 - num4 * physicsEnvironment.TurbulenceMapImageSize.Height;
            num5 = num5 + (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (num5 << 1)) * (num3 & 1);
            num6 = num6 + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (num6 << 1)) * (num4 & 1);
            // The turbulence strength ramps linearly from 0 to 1 over TurbulenceFadeInTime seconds
            // of particle age.
            float amount = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (amount > 1.0f) {
                amount = 1.0f;
            }
            // The map is read as bytes in rows of Width. X comes from row num6 and Y from the
            // vertically flipped row, so the two axes sample different texels.
            byte* ptr = (byte*)(void*)(System.IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D vector3 = new Vector2D
            {
                X = ptr[num6 * physicsEnvironment.TurbulenceMapImageSize.Width + num5],
                Y = ptr[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - num6) * physicsEnvironment.TurbulenceMapImageSize.Width + num5]
            };
            // Maps a byte from 0..255 to -1..1. For example, 0 gives -1, 255 gives 1 and 128 gives
            // about 0.004.
            Vector2D.Multiply(in vector3, 2.0f / 255.0f, out vector3);
            Vector2D.Subtract(in vector3, 1.0f, out vector3);
            Vector2D vector4 = default;
            Vector2D.Multiply(in vector3, physicsEnvironment.TurbulenceAffectPosition * amount, out vector4);
            Vector2D.Add(in particle->RenderPosition, in vector4, out particle->RenderPosition);
            // Turbulence changes only the render sizes, and they are clamped so they never go
            // below zero.
            float value = physicsEnvironment.TurbulenceAffectSize * amount;
            particle->RenderSizeX += vector3.X * value;
            if (particle->RenderSizeX < 0.0f) {
                particle->RenderSizeX = 0.0f;
            }
            particle->RenderSizeY += vector3.Y * value;
            if (particle->RenderSizeY < 0.0f) {
                particle->RenderSizeY = 0.0f;
            }
        }
        /// <summary>
        /// Sets per-second rates so each flagged value goes from its current amount to the end
        /// keyframe's target, with variance, by the time that keyframe starts. Returns false only
        /// when the particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle) {
            // On the last keyframe a non-looping particle, or one with no lifetime, expires; a
            // looping one restarts from keyframe 0 with its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1) {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref KeyFrame2 startFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the segment's start keyframe decide which values change. A cleared flag
            // gives a zero delta, so that value is held for the whole segment.
            ParticlesFlags flags = startFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 endFrame = ref keyframes[particle->KeyFrameIndex];
            // This is the inverse of the time left until the end keyframe. Example: LifeTime 2, an
            // end start of 0.5 and age 0.25 give 1 / 0.75, about 1.333, so R moving from 0 to 1
            // changes by about 1.333 per second.
            float newTime = 1.0f / (endFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float factor;
            if ((flags & ParticlesFlags.ColorR) != 0) {
                factor = 1.0f - random.NextFloat() * 2.0f;
                float value = endFrame.Color.R;
                particle->DeltaColorR = (value + endFrame.ColorVariance.R * factor - particle->ColorR) * newTime;
            } else {
                particle->DeltaColorR = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorG) != 0) {
                factor = 1.0f - random.NextFloat() * 2.0f;
                float value = endFrame.Color.G;
                particle->DeltaColorG = (value + endFrame.ColorVariance.G * factor - particle->ColorG) * newTime;
            } else {
                particle->DeltaColorG = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorB) != 0) {
                factor = 1.0f - random.NextFloat() * 2.0f;
                float value = endFrame.Color.B;
                particle->DeltaColorB = (value + endFrame.ColorVariance.B * factor - particle->ColorB) * newTime;
            } else {
                particle->DeltaColorB = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorA) != 0) {
                factor = 1.0f - random.NextFloat() * 2.0f;
                float value = endFrame.Color.A;
                particle->DeltaColorA = (value + endFrame.ColorVariance.A * factor - particle->ColorA) * newTime;
            } else {
                particle->DeltaColorA = 0.0f;
            }
            if ((flags & ParticlesFlags.SizeX) != 0) {
                factor = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (endFrame.Size.X + endFrame.SizeVariance.X * factor - particle->SizeX) * newTime;
            } else {
                particle->DeltaSizeX = 0.0f;
            }
            if ((flags & ParticlesFlags.SizeY) != 0) {
                factor = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (endFrame.Size.Y + endFrame.SizeVariance.Y * factor - particle->SizeY) * newTime;
            } else {
                particle->DeltaSizeY = 0.0f;
            }
            // This draw happens whether or not the Frame flag is set. Without the flag, FrameSpeed
            // is randomized again from the emitter for this segment.
            factor = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0) {
                particle->FrameSpeed = (endFrame.Frame + endFrame.FrameVariance * factor - particle->Frame) * newTime;
            } else {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * factor;
            }
            return true;
        }
    }
}
