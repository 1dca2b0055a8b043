/*
 * Advances one particle layer by one frame. Existing particles are aged, stepped and moved through
 * their emitter's keyframes. Those past their last keyframe are removed, and each leaves a
 * death-layer emitter context at its final state. Each emitter context of the layer then emits
 * particles, first a forced count and then at a timed rate; InitParticle seeds each one and
 * NextKeyFrame aims it at its next keyframe. Each live particle is shadowed by a birth-layer
 * emitter context at the same index, refreshed every frame so another layer can emit from it.
 * ProcessLifeTime advances a particle's age and tells whether its keyframe segment is still
 * running, and StepParticle integrates color, size, frame and motion over the step.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
    public class LayerUpdater1056163839 : LayerUpdater {
        /// <summary>
        /// Byte size of one particle record, which is the stride Update uses when it reads the
        /// layer's raw ParticlesData as an array of these.
        /// </summary>
        public override unsafe int ParticleSize {
            get { return sizeof(Particle15974472); }
        }
        
        /// <summary>
        /// Seeds a particle's starting state from the emitter's base values plus symmetric random
        /// variance, and from the emitter context that emits it. delta places the emit point along
        /// the context's last movement: 0 gives the current position and 1 the previous one, so
        /// particles emitted partway through a frame spread along the path. Color and size start
        /// from keyframe 0, and NextKeyFrame sets the rates toward keyframe 1 afterwards.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Emitter emitter,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle15974472* particle,
            float delta) {
            Vector2D randomX, position;
            // For NextFloat values between 0 and 1 this maps to 1 down to -1, so 0.25 gives 0.5.
            // The same pattern scales every variance below, so LifeTime 2 with variance 0.5 lands
            // between 1.5 and 2.5.
            float randomZ = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomZ;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D lineDirection;
            // Interpolates between this frame's and the previous frame's context position:
            // Position (10,0), PrevPosition (0,0) and delta 0.25 give an emit point of (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out lineDirection);
            Vector2D.Multiply(in lineDirection, delta, out lineDirection);
            Vector2D.Add(in emitterContext.Position, in lineDirection, out particle->EmitPosition);
            // The emitter's shape function supplies a local offset. Uniform jitter within
            // ±PositionVariance and the emitter's offset from origin are then added on each axis.
            emitter.Function.Function(random, emitter, out position);
            // randomX keeps the two raw draws so they can be reused below to pick the color-mask
            // pixel, which ties the sampled mask color to the particle's place in the variance
            // box.
            randomX.X = random.NextFloat();
            position.X += (randomX.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            randomX.Y = random.NextFloat();
            position.Y += (randomX.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform is applied, so the offset is rotated and scaled
            // but not translated. Position stays relative to EmitPosition, and RenderPosition is
            // the sum of the two.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            float xAngle, yAngle;
            // Angle is in degrees. CosSin gives a unit direction that is rotated by the same
            // transform and then scaled by speed, so Direction holds a velocity rather than a unit
            // vector.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomZ), out xAngle, out yAngle);
            particle->Direction.X = transform.A * xAngle + transform.B * yAngle;
            particle->Direction.Y = transform.C * xAngle + transform.D * yAngle;
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * randomZ;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomZ;
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomZ;
            // Part of the emitting context's own velocity is added after the transform;
            // SpeedInheritance 0.5 passes on half of it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Maps the 0..1 draws onto pixel indices, so a mask 64 wide and a draw of 0.5 give
            // column (int)(0.5*63) = 31. The image is read as row-major 32-bit pixels.
            int colorX = (int)(randomX.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorY = (int)(randomX.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* colorMaskColor = (uint*)(IntPtr)emitter.ColorMaskImage;
            colorMaskColor += colorX + colorY * emitter.ColorMaskImageSize.Width;
            Color colorMask;
            colorMask.Argb = *colorMaskColor;
            ColorF colorMaskColorF;
            // Channels are scaled from bytes to 0..1, so 255 becomes 1.0 and the mask pixel
            // multiplies the keyframe color channel by channel.
            colorMaskColorF.R = colorMask.R * (1.0f / 255.0f);
            colorMaskColorF.G = colorMask.G * (1.0f / 255.0f);
            colorMaskColorF.B = colorMask.B * (1.0f / 255.0f);
            colorMaskColorF.A = colorMask.A * (1.0f / 255.0f);
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // The mask is stored in the particle because NextKeyFrame multiplies every later
            // target color by it, which keeps the tint for the particle's whole life.
            particle->ColorMaskR = colorMaskColorF.R;
            particle->ColorR *= colorMaskColorF.R;
            // Blends the masked color with the context's inherited color: inheritance 0.25, an own
            // value of 0.8 and a context value of 0.4 give 0.8*0.75 + 0.4*0.25 = 0.7. Variance is
            // added after the blend, so it still applies at full inheritance.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * randomZ;
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskColorF.G;
            particle->ColorG *= colorMaskColorF.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * randomZ;
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskColorF.B;
            particle->ColorB *= colorMaskColorF.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * randomZ;
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskColorF.A;
            particle->ColorA *= colorMaskColorF.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * randomZ;
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            // Size is blended with the context's size in the same way as color, but no mask is
            // applied.
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * randomZ;
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * randomZ;
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            // NextKeyFrame may later replace this FrameSpeed with a rate that reaches the next
            // keyframe's frame value.
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * randomZ;
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomZ;
        }

        /// <summary>
        /// frameTime is in milliseconds. Existing particles are handled before emission, so a
        /// particle emitted this frame is not stepped by the full frame. It is stepped only by the
        /// part of the frame left after its emission moment.
        /// </summary>
        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            float frameTime) {
            // 16 ms becomes 0.016 s and invFrameTime 62.5, which turns leftover emission time into
            // the 0..1 delta that InitParticle expects.
            float frameTimeInSeconds = frameTime * 0.001f;
            float invFrameTime = 1.0f / frameTimeInSeconds;
            // Pins the byte buffer so it can be viewed as particle structs through a pointer for
            // the rest of the update.
            fixed (byte* particlesData = layer.ParticlesData) {
                Particle15974472* particles = (Particle15974472*)particlesData;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                Emitter emitter = layer.Emitter;

                //--更新存在的粒子
                for (int particle_i = 0; particle_i < layer.ParticlesCount; particle_i++) {
                    // True while the particle's age is still before the end of its current
                    // keyframe segment; the age is advanced in both cases.
                    if (ProcessLifeTime(&particles[particle_i], emitter.KeyFrames, frameTimeInSeconds)) {
                        StepParticle(emitter, &particles[particle_i], frameTimeInSeconds);
                    } else {
                        // NextKeyFrame returns false once the last keyframe is passed without
                        // Loopback; the particle dies here. When it returns true, decrementing
                        // particle_i re-runs the same particle against its new target keyframe,
                        // after the frame time is taken back so it is added only once.
                        if (!NextKeyFrame(random, emitter, &particles[particle_i])) {
                            // Removes the birth-layer context at this particle's index before the
                            // particle is swapped out below.
                            birthLayer.RemoveEmitter(particle_i);
                            // The death layer gets a new context at the particle's final position,
                            // velocity, color and size. PrevPosition equals Position, so emissions
                            // from it have no path to interpolate along.
                            ref EmitterContext emitter1 = ref deathLayer.AddEmitter();
                            emitter1.Position = particles[particle_i].RenderPosition;
                            emitter1.PrevPosition = emitter1.Position;
                            emitter1.Direction = particles[particle_i].Direction;
                            emitter1.Color.R = particles[particle_i].ColorR;
                            emitter1.Color.G = particles[particle_i].ColorG;
                            emitter1.Color.B = particles[particle_i].ColorB;
                            emitter1.Color.A = particles[particle_i].ColorA;
                            emitter1.Size.X = particles[particle_i].SizeX;
                            emitter1.Size.Y = particles[particle_i].SizeY;
                            // Queues a forced burst of the death emitter's InitialParticleCount on
                            // this context.
                            emitter1.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            emitter1.EmitCount = 0.0f;
                            emitter1.LifeTime = particles[particle_i].LifeTime;
                            // Timed emission is enabled with probability EmitProbability.
                            // Otherwise ElapsedTime starts at float.MinValue, which adding frame
                            // times cannot raise, so with a non-negative emit window the context
                            // never emits by rate. Forced bursts do not check ElapsedTime.
                            emitter1.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : (float.MinValue);
                            // Swap-remove: the last particle moves into this slot, and the index
                            // steps back so the moved particle is still processed in this pass.
                            // With 5 particles and index 1 dying, particle 4 moves to slot 1 and
                            // the count becomes 4.
                            layer.ParticlesCount--;
                            particles[particle_i] = particles[layer.ParticlesCount];
                            particle_i--;
                            continue;
                        } else {
                            particles[particle_i].ElapsedTime -= frameTimeInSeconds;
                            particle_i--;
                            continue;
                        }
                    }
                    // The birth-layer context at the particle's index follows the particle. Its
                    // old Position becomes PrevPosition first, so emissions from it can
                    // interpolate between the two, as InitParticle does.
                    ref EmitterContext context = ref birthLayer.EmitterContexts[particle_i];
                    context.PrevPosition = context.Position;
                    context.Position = particles[particle_i].RenderPosition;
                    context.Direction = particles[particle_i].Direction;
                    context.Color.R = particles[particle_i].ColorR;
                    context.Color.G = particles[particle_i].ColorG;
                    context.Color.B = particles[particle_i].ColorB;
                    context.Color.A = particles[particle_i].ColorA;
                    context.Size.X = particles[particle_i].SizeX;
                    context.Size.Y = particles[particle_i].SizeY;
                }
                EmitterContext[] emitters = layer.EmitterContexts;
                // The limit never exceeds the layer's Capacity. A negative ParticleLimit wraps to
                // a large uint and so ends up as Capacity.
                uint particleLimit = (uint)emitter.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
                //--强制发射粒子
                for (int emitter_i = 0; emitter_i < layer.EmittersCount; emitter_i++) {
                    ref EmitterContext emitterContext = ref emitters[emitter_i];
                    // Forced emission drains EmitParticleCount in one frame at delta 0; the count
                    // is set from InitialParticleCount when a context is added. If the limit stops
                    // the loop, the remainder stays and is emitted in later frames as slots free
                    // up. ElapsedTime and Duration are not checked here.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit) {
                        InitParticle(random, emitter,
                                    ref emitterContext, origin, transform,
                                    &particles[layer.ParticlesCount],
                                    0.0f);
                        // Moves the new particle from keyframe 0 toward keyframe 1 and sets its
                        // per-second rates; the particle is not stepped this frame.
                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
                        // One birth-layer context is added for each particle added, in the same
                        // order, which matches the index-based lookup in the update loop above.
                        ref EmitterContext emitter1 = ref birthLayer.AddEmitter();
                        emitter1.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitter1.PrevPosition = emitter1.Position;
                        emitter1.Direction = particles[layer.ParticlesCount].Direction;
                        emitter1.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitter1.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitter1.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitter1.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitter1.Size.X = particles[layer.ParticlesCount].SizeX;
                        emitter1.Size.Y = particles[layer.ParticlesCount].SizeY;
                        emitter1.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                        emitter1.EmitCount = 0.0f;
                        emitter1.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        emitter1.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : (float.MinValue);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                //--发射新粒子
                float emissionRate = emitter.EmissionRate;
                if (emissionRate > 0) {
                    for (int emitter_i = 0; emitter_i < layer.EmittersCount; emitter_i++) {
                        ref EmitterContext emitterContext = ref emitters[emitter_i];
                        // The context's age advances even outside the emission window, because
                        // both Duration and the window below are measured from it.
                        float emitTime = emitterContext.ElapsedTime += frameTimeInSeconds;
                        // A Duration of -1 means emission has no time limit.
                        if (emitter.Duration == -1 || emitTime <= emitter.Duration) {
                            // The window is a fraction of the context's LifeTime: LifeTime 2 with
                            // start 0.1 and end 0.5 emits from 0.2 s up to, but not at, 1.0 s.
                            float minEmitLifeTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float maxEmitLifeTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime >= minEmitLifeTime && emitterContext.ElapsedTime < maxEmitLifeTime) {
                                // emitCount is the time owed since the last emission. Each
                                // particle uses one interval, and what remains is how long ago in
                                // this frame it was born. With interval 0.005, a 0.016 frame and
                                // nothing carried over, particles get leftovers of 0.011, 0.006
                                // and 0.001, and 0.001 is carried to the next frame.
                                float emitCount = emitterContext.EmitCount + frameTimeInSeconds;
                                while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit) {
                                    emitCount -= emissionRate;
                                    InitParticle(random, emitter,
                                                ref emitterContext, origin, transform,
                                                &particles[layer.ParticlesCount],
                                                emitCount * invFrameTime);
                                    NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
                                    // The new particle is aged and stepped by its leftover time,
                                    // so it appears as if emitted mid-frame. If that age already
                                    // reaches the end of its first segment, the count is not
                                    // advanced and the next emission reuses the slot.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emitCount)) {
                                        ref EmitterContext emitter1 = ref birthLayer.AddEmitter();
                                        // PrevPosition is taken before the catch-up step and
                                        // Position after it, so the new context starts with a real
                                        // movement to interpolate along.
                                        emitter1.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                        StepParticle(emitter, &particles[layer.ParticlesCount], emitCount);
                                        emitter1.Position = particles[layer.ParticlesCount].RenderPosition;
                                        emitter1.Direction = particles[layer.ParticlesCount].Direction;
                                        emitter1.Color.R = particles[layer.ParticlesCount].ColorR;
                                        emitter1.Color.G = particles[layer.ParticlesCount].ColorG;
                                        emitter1.Color.B = particles[layer.ParticlesCount].ColorB;
                                        emitter1.Color.A = particles[layer.ParticlesCount].ColorA;
                                        emitter1.Size.X = particles[layer.ParticlesCount].SizeX;
                                        emitter1.Size.Y = particles[layer.ParticlesCount].SizeY;
                                        emitter1.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                                        // Starts one frame below the leftover, so adding one frame
                                        // time gives back the time this particle has existed.
                                        emitter1.EmitCount = emitCount - frameTimeInSeconds;
                                        emitter1.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                        emitter1.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : (float.MinValue);
                                        layer.ParticlesCount++;
                                    }
                                }
                                // Reached only when the particle limit stopped the loop. Whole
                                // owed intervals are dropped so the backlog is not emitted later
                                // as a burst; 0.012 with interval 0.005 keeps 0.002.
                                if (emitCount >= emissionRate) {
                                    emitCount %= emissionRate;
                                }
                                emitterContext.EmitCount = emitCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe being approached, so the segment ends at that
        /// keyframe's StartTimePercent of LifeTime. LifeTime 2 with 0.5 keeps this true while the
        /// age is under 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Integrates one step of timeInSeconds. Color, size and frame advance linearly by the
        /// rates from NextKeyFrame, and velocity and Position change under forces from the emitter
        /// settings. RenderPosition is rebuilt from EmitPosition and Position before the blend, so
        /// the blend does not build up across steps.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle15974472* particle, float timeInSeconds) {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D accel = Vector2D.Zero;
            //--径向加速度是从原点向粒子的矢量。
            //--切向加速度的方向是垂直的。
            if (particle->Position.X != 0 || particle->Position.Y != 0) {
                Vector2D radial;
                Vector2D.Normalize(in particle->Position, out radial);
                // Rotating the unit radial vector by 90 degrees as (y, -x) gives the tangential
                // direction.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }

            //--重力
            accel.X += description.Gravity.X;
            accel.Y += description.Gravity.Y;

            //--磁力
            Vector2D magneticAccel;
            // The pull is proportional to the distance from the particle's absolute position to
            // MagneticPoint, like a spring, not to the inverse of that distance.
            magneticAccel.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            magneticAccel.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in accel, in magneticAccel, out accel);

            //--空气阻力
            Vector2D resistance;
            // Drag is proportional to the velocity and points against it.
            resistance.X = -particle->Direction.X * description.AirResistance;
            resistance.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in accel, in resistance, out accel);

            //--线速度
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            // Viscosity is applied once per whole millisecond of the step: 0.99 over 16.7 ms gives
            // 0.99^16 ≈ 0.85. Steps under 1 ms give an exponent of 0.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            //--风速度
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //--混合方位
            float mix = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, mix, out particle->RenderPosition);
        }

        /// <summary>
        /// Starts the particle's next keyframe segment. KeyFrameIndex moves on by one, and each
        /// flagged channel gets a constant per-second rate. That rate takes the channel from its
        /// current value to the next keyframe's value plus variance exactly when that keyframe's
        /// time arrives.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle15974472* particle) {
            // At the last keyframe, Loopback restarts the cycle from keyframe 0 with the age
            // reset. Without it or with no lifetime, false tells the caller the particle has
            // ended.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1) {
                // With a single keyframe there is no segment to loop through, so the particle ends
                // even when Loopback is set.
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0) {
                    return false;
                } else {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
            }
            ref KeyFrame2 emitterFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which channels change, not those of the
            // keyframe being approached. An unflagged channel gets a rate of 0 and holds its
            // value.
            ParticlesFlags updateMask = emitterFrame.UpdateFlags;

            particle->KeyFrameIndex++;
            float invDeltaTime;
            float randomZ;
            float targetColorChannelR;
            float targetColorChannelG;
            float targetColorChannelB;
            float targetColorChannelA;

            ref KeyFrame2 nextFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];

            // The reciprocal of the seconds left until the next keyframe: LifeTime 2, start 0.5
            // and age 0.2 give 1/0.8 = 1.25. Moving ColorR from 0.2 to a target of 0.8 then needs
            // 0.6 * 1.25 = 0.75 per second.
            invDeltaTime = 1.0f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateMask & ParticlesFlags.ColorR) != 0) {
                randomZ = 1.0f - random.NextFloat() * 2.0f;
                // Targets are multiplied by the particle's stored mask, so the mask tint applies
                // at every keyframe, not only the first.
                targetColorChannelR = nextFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (targetColorChannelR +
                                            nextFrame.ColorVariance.R * randomZ -
                                            particle->ColorR) * invDeltaTime;
            } else {
                particle->DeltaColorR = 0.0f;
            }

            if ((updateMask & ParticlesFlags.ColorG) != 0) {
                randomZ = 1.0f - random.NextFloat() * 2.0f;
                targetColorChannelG = nextFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (targetColorChannelG +
                                            nextFrame.ColorVariance.G * randomZ -
                                            particle->ColorG) * invDeltaTime;
            } else {
                particle->DeltaColorG = 0.0f;
            }

            if ((updateMask & ParticlesFlags.ColorB) != 0) {
                randomZ = 1.0f - random.NextFloat() * 2.0f;
                targetColorChannelB = nextFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (targetColorChannelB +
                                            nextFrame.ColorVariance.B * randomZ -
                                            particle->ColorB) * invDeltaTime;
            } else {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateMask & ParticlesFlags.ColorA) != 0) {
                randomZ = 1.0f - random.NextFloat() * 2.0f;
                targetColorChannelA = nextFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (targetColorChannelA +
                                            nextFrame.ColorVariance.A * randomZ -
                                            particle->ColorA) * invDeltaTime;
            } else {
                particle->DeltaColorA = 0.0f;
            }

            if ((updateMask & ParticlesFlags.SizeX) != 0) {
                randomZ = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextFrame.Size.X +
                                        nextFrame.SizeVariance.X * randomZ -
                                        particle->SizeX) * invDeltaTime;
            } else {
                particle->DeltaSizeX = 0.0f;
            }

            if ((updateMask & ParticlesFlags.SizeY) != 0) {
                randomZ = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (nextFrame.Size.Y +
                                        nextFrame.SizeVariance.Y * randomZ -
                                        particle->SizeY) * invDeltaTime;
            } else {
                particle->DeltaSizeY = 0.0f;
            }

            // The draw happens before the flag test, so it is taken in both branches. Without the
            // Frame flag, FrameSpeed is drawn anew from the emitter's base speed and variance.
            randomZ = 1.0f - random.NextFloat() * 2.0f;
            if ((updateMask & ParticlesFlags.Frame) != 0) {
                particle->FrameSpeed = (nextFrame.Frame +
                                        nextFrame.FrameVariance * randomZ -
                                        particle->Frame) * invDeltaTime;
            } else {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomZ;
            }
            return true;
        }
    }
}
