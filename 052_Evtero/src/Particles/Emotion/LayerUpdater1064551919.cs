/*
 * Advances one layer of a 2D particle system by one frame: it ages and moves the live particles,
 * retires those past their last keyframe, and spawns new ones. Update drives the work. It walks
 * the packed particle array in ParticlesData and uses ProcessLifeTime to test for a keyframe
 * crossing, StepParticle to move color, size, motion and turbulence, and NextKeyFrame to set
 * per-second rates toward the next keyframe. New particles come from InitParticle, first as bursts
 * counted in each emitter context's EmitParticleCount and then at a steady EmissionRate. Each live
 * particle mirrors its state into a context on BirthLayer, and each retired one opens a context on
 * DeathLayer, so that dependent layers can emit from them.
 */
using System.Runtime.CompilerServices;

using Evtero.Utils;
using Evtero.Graphics;


namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Treats a layer's raw particle bytes as an array of Particle7585864 records and keeps
    /// BirthLayer's emitter contexts in step with them. The helpers work on raw pointers, which
    /// stay valid only inside the fixed block in Update.
    /// </summary>
    public unsafe class LayerUpdater1064551919 : LayerUpdater
    {
        /// <summary>
        /// Reports the byte size of the Particle7585864 record that this updater reads
        /// ParticlesData as.
        /// </summary>
        public override int ParticleSize
        {
            get => sizeof(Particle7585864);
        }

        /// <summary>
        /// Fills a fresh particle from the layer's Emitter, its first keyframe and the emitter
        /// context it spawns from. delta picks the spawn point along the context's last move: 0
        /// uses Position, 1 uses PrevPosition, and values in between interpolate. layer.KeyFrames
        /// must hold at least one entry. The per-channel rates are left for NextKeyFrame, which
        /// Update calls right after this.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D temp;
            Vector2D original;
            ref Emitter emitter = ref layer.Emitter;

            // This is recomputed before every randomized value. If NextFloat returns values in [0,
            // 1), the result lies in (-1, 1], so each variance field sets a symmetric spread
            // around its base value.
            float variance = 1 - random.NextFloat() * 2;

            /* Basic */
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            /* Position */
            Vector2D lerped;
            // EmitPosition = Position + (PrevPosition - Position) * delta. Example: Position (10,
            // 0), PrevPosition (0, 0) and delta 0.25 give (7.5, 0), a quarter of the way back
            // along the move.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out lerped);
            Vector2D.Multiply(in lerped, delta, out lerped);
            Vector2D.Add(in emitterContext.Position, in lerped, out particle->EmitPosition);
            
            // The emitter function gives the spawn offset. Per-axis jitter and the emitter's own
            // placement relative to origin are added below.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out original);

            temp.X = random.NextFloat();
            // (temp * 2 - 1) maps the random value to a signed jitter of up to PositionVariance on
            // this axis.
            original.X += (temp.X * 2 - 1) * emitter.PositionVariance.X;
            original.X += emitter.EmitterPosition.X - origin.X;

            temp.Y = random.NextFloat();
            original.Y += (temp.Y * 2 - 1) * emitter.PositionVariance.Y;
            original.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, with no translation, so Position is an
            // offset from EmitPosition. RenderPosition is their sum, the same rule StepParticle
            // uses.
            particle->Position.X = transform.A * original.X + transform.B * original.Y;
            particle->Position.Y = transform.C * original.X + transform.D * original.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            /* Direction */
            original.X += emitter.DirectionOrigin.X;
            original.Y += emitter.DirectionOrigin.Y;
            // The direction is the spawn offset shifted by DirectionOrigin and made unit length.
            // Example: offset (3, 4) with DirectionOrigin (0, 0) gives (0.6, 0.8), pointing
            // outward. When the sum is zero, Normalize is skipped and the direction stays zero, so
            // Speed adds nothing and only inherited speed moves the particle.
            if (original.X != 0 || original.Y != 0)
            {
                Vector2D.Normalize(in original, out original);
            }

            // The direction goes through the same matrix as the position, so a transform with
            // scale changes its length before Speed multiplies it.
            particle->Direction.X = transform.A * original.X + transform.B * original.Y;
            particle->Direction.Y = transform.C * original.X + transform.D * original.Y;

            /* Speed */
            variance = 1 - random.NextFloat() * 2;

            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            // From here on, Direction holds velocity in units per second, and StepParticle
            // integrates it.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            variance = 1 - random.NextFloat() * 2;
            // Radial and tangential acceleration are fixed per particle here. StepParticle applies
            // them each step relative to the spawn point.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            /* Speed Inheritance */
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            // The context's velocity is added after speed scaling, so the inherited part is not
            // multiplied by Speed.
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            /* Color */
            variance = 1 - random.NextFloat() * 2;

            // Each channel starts from keyframe 0, is blended toward the context's color by
            // ColorInheritance, and then gets its own variance. Example: keyframe R 1.0, context R
            // 0.2 and inheritance 0.25 give 0.75 + 0.05 = 0.8 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1 - random.NextFloat() * 2;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1 - random.NextFloat() * 2;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1 - random.NextFloat() * 2;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            /* Size */
            variance = 1 - random.NextFloat() * 2;

            // Size follows the same blend, using SizeInheritance. RenderSize starts equal to Size,
            // and StepParticle rebuilds it from Size each step before adding turbulence.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            particle->RenderSizeX = particle->SizeX;

            variance = 1 - random.NextFloat() * 2;

            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
            particle->RenderSizeY = particle->SizeY;

            /* Frame */
            variance = 1 - random.NextFloat() * 2;

            // Frame and FrameSpeed are set here. NextKeyFrame replaces FrameSpeed once the
            // particle heads toward a keyframe.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime is in milliseconds. Order matters: live particles are stepped first, then
        /// bursts and rate emissions append new particles at the end of the array, so the alive
        /// loop does not step particles born this frame. BirthLayer and DeathLayer are dereferenced
        /// without checks and must be set.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 1e-3f;
            // Turns leftover emission time into the fraction of this frame that is passed to
            // InitParticle as delta.
            float invTimeInSeconds = 1 / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // Pinning ParticlesData keeps the particle pointers valid; none of them should be kept
            // after this block ends.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)data;
                Layer birth = layer.BirthLayer;
                Layer death = layer.DeathLayer;
                
                // A single context on the stack carries this frame's scaled gravity and wind, plus
                // the layer time that turbulence evolves with.
                PhysicsEnvironmentContext* physicsEnvironment = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironment->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironment);

                /* Alive particles */
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still before its target keyframe and can be
                    // stepped normally.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironment, particles + i, timeInSeconds);
                    }
                    else
                    {
                        // The particle has reached its target keyframe. If NextKeyFrame cannot
                        // advance it, the particle dies: it hands its final state to a new
                        // DeathLayer context and is replaced by the last particle.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // Birth context i is paired with particle i, so it is removed together
                            // with the particle.
                            birth.RemoveEmitter(i);
                            ref EmitterContext emitterContext = ref death.AddEmitter();
                            // PrevPosition equals Position, so InitParticle's interpolation has no
                            // path to spread along, and spawns from this context sit at the point
                            // of death.
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;
                            // The death layer's InitialParticleCount becomes this context's
                            // pending burst, the field that Update's burst loop decrements.
                            emitterContext.EmitParticleCount = death.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0;
                            // The particle's lifetime is stored so the emission loop can scale
                            // StartEmitTimePercent and EndEmitTimePercent by it.
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // A context that fails the probability roll starts at float.MinValue.
                            // Adding frame times cannot lift it to zero, so the rate loop skips it
                            // as a context below zero.
                            emitterContext.ElapsedTime = random.NextFloat() <= death.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            // The last particle fills slot i, and the i-- below makes the loop
                            // process it in this same pass. When i is the last slot, the copy is
                            // onto itself and the loop ends.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // NextKeyFrame moved the particle to a new target. The frame time is
                            // taken back because the i-- below re-runs ProcessLifeTime on this
                            // particle, which adds it again. The net effect is one frame of age
                            // tested against the new keyframe, so a particle can pass several
                            // keyframes in one frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                        continue;
                    }
                    // PrevPosition takes last frame's position before Position is overwritten, so
                    // child emissions can interpolate along this frame's motion.
                    ref EmitterContext currentEmitterContext = ref birth.EmitterContexts[i];
                    currentEmitterContext.PrevPosition = currentEmitterContext.Position;
                    currentEmitterContext.Position = particles[i].RenderPosition;
                    currentEmitterContext.Direction = particles[i].Direction;
                    currentEmitterContext.Color.R = particles[i].ColorR;
                    currentEmitterContext.Color.G = particles[i].ColorG;
                    currentEmitterContext.Color.B = particles[i].ColorB;
                    currentEmitterContext.Color.A = particles[i].ColorA;
                    currentEmitterContext.Size.X = particles[i].RenderSizeX;
                    currentEmitterContext.Size.Y = particles[i].RenderSizeY;
                }

                /* Births */
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of ParticleLimit and Capacity. Every write at particles +
                // ParticlesCount is guarded by it, so the array never grows past Capacity. A
                // negative ParticleLimit becomes a large uint and is then capped by Capacity.
                uint particlesMaxCount = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particlesMaxCount > layer.Capacity)
                {
                    particlesMaxCount = layer.Capacity;
                }

                // Each context spends its EmitParticleCount one particle at a time, until the
                // count reaches zero or the cap is hit. A context cut short keeps the remainder
                // for the next frame. Burst particles spawn at the context's current position
                // (delta 0) and are not stepped this frame.
                for (int u = 0; u < layer.EmittersCount; u++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[u];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesMaxCount)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0);
                        // The return value is ignored here. If the particle cannot advance, the
                        // next frame's alive loop finds that through ProcessLifeTime and
                        // NextKeyFrame and retires it.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        // The birth context is appended as the particle is appended, which keeps
                        // the index pairing that the alive loop reads.
                        ref EmitterContext birthEmitterContext = ref birth.AddEmitter();
                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        birthEmitterContext.EmitParticleCount = birth.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0;
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // This is the same EmitProbability gate as for death contexts, but it uses
                        // the birth layer's setting.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birth.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                /* Emissions */
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // Rate emission runs only for a positive EmissionRate, which is the number of
                // seconds between two spawns from one context.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    // skipBurst is set when the emit window is narrowed from the full 0..1 share
                    // of a context's lifetime. Only then are the window bounds checked per
                    // context.
                    bool skipBurst = emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1;
                    // A Duration of -1 removes the time limit on emission.
                    bool velocityOnly = emitterEnvironment.Duration == -1;

                    for (int u = 0; u < layer.EmittersCount; u++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[u];
                        // ElapsedTime is advanced for every context, including those that are then
                        // skipped.
                        float emitterElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        if (emitterElapsedTime >= 0 && (velocityOnly || emitterElapsedTime <= emitterEnvironment.Duration))
                        {
                            if (skipBurst)
                            {
                                // Example: LifeTime 2, StartEmitTimePercent 0.25 and
                                // EndEmitTimePercent 0.5 let the context emit only while its
                                // ElapsedTime is within 0.5..1.0 seconds. A skipped context keeps
                                // its old EmitCount, so time spent outside the window is not
                                // banked.
                                float emitStartTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float emitEndTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < emitStartTime || emitterContext.ElapsedTime > emitEndTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries time left over from earlier frames. This frame's
                            // time is added, and one particle is spawned per EmissionRate
                            // consumed. Example: a carry of 0.002, a frame of 0.016 and a rate of
                            // 0.005 give 0.018, so three particles with leftovers 0.013, 0.008 and
                            // 0.003, and 0.003 is carried on.
                            float elapsedTime = emitterContext.EmitCount + timeInSeconds;
                            while (elapsedTime >= emissionRate && layer.ParticlesCount < particlesMaxCount)
                            {
                                elapsedTime -= emissionRate;

                                // The leftover time is how long ago this particle should have
                                // spawned. Dividing it by the frame time gives delta for
                                // InitParticle, so earlier spawns sit nearer PrevPosition.
                                // Example: a leftover of 0.013 in a 0.016 frame gives delta
                                // 0.8125.
                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, elapsedTime * invTimeInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged and stepped by its leftover time, so it
                                // lines up with particles spawned earlier. If that time passes a
                                // keyframe, the particle moves on to its next keyframe as a live
                                // particle does, and it is not counted only when NextKeyFrame ends
                                // it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, elapsedTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext birthEmitterContext = ref birth.AddEmitter();
                                    // PrevPosition is taken before the catch-up step and Position
                                    // after it, so the child context starts with the motion of
                                    // that step.
                                    birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironment, particles + layer.ParticlesCount, elapsedTime);
                                    birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    birthEmitterContext.EmitParticleCount = birth.EmitterEnvironment.InitialParticleCount;
                                    birthEmitterContext.EmitCount = elapsedTime - timeInSeconds;
                                    birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthEmitterContext.ElapsedTime = random.NextFloat() <= birth.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the cap stops the loop early, unspent time would otherwise keep
                            // growing, so the remainder drops whole intervals. Example: 0.023 with
                            // a rate of 0.005 becomes 0.003.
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
        /// Adds time to the particle's age and reports whether it is still before the start of
        /// keyframe KeyFrameIndex, the keyframe it is heading toward. StartTimePercent is a share
        /// of LifeTime. Example: LifeTime 2 and StartTimePercent 0.5 keep the result true while
        /// ElapsedTime is below 1. Called with 0, it only re-tests.
        /// </summary>
        protected bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind per axis by the layer's scale. Update calls this once per frame,
        /// before any particle is stepped.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Color, size and frame move by the per-second rates that NextKeyFrame set. Velocity is
        /// updated first, and the new velocity then moves the offset. RenderPosition and RenderSize
        /// are rebuilt from EmitPosition, Position and Size on each call before blend and
        /// turbulence are added, so those effects shift what is drawn without building up in the
        /// simulated state.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D extraAccel = Vector2D.Zero;
            // Radial acceleration points along the offset from the spawn point, and tangential
            // acceleration points at right angles to it. The zero check keeps a zero vector out of
            // Normalize, so a particle sitting on its spawn point gets neither.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radial;
                Vector2D tangential;
                Vector2D.Normalize(in particle->Position, out radial);
                // Mapping (x, y) to (y, -x) turns the radial unit vector by a quarter turn.
                tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                extraAccel.X = radial.X + tangential.X;
                extraAccel.Y = radial.Y + tangential.Y;
            }

            extraAccel.X += context->Gravity.X;
            extraAccel.Y += context->Gravity.Y;

            Vector2D magneticAccel;
            // The pull toward MagneticPoint grows linearly with distance from it, measured from
            // the particle's world position EmitPosition + Position.
            magneticAccel.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAccel.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in extraAccel, in magneticAccel, out extraAccel);

            Vector2D resistance;
            // Drag opposes velocity in proportion to it, scaled by AirResistance.
            resistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in extraAccel, in resistance, out extraAccel);

            particle->Direction.X += extraAccel.X * timeInSeconds;
            particle->Direction.Y += extraAccel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the offset directly and never enters the velocity, so drag does not act
            // on it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // blendAlpha grows with age as a share of LifeTime, times BlendAlphaMultiplier.
            // Example: age 1 of LifeTime 2 with a multiplier of 0.5 gives 0.25.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            // The turbulence sample point is the render position drifted by TurbulenceEvolution
            // times the layer time, truncated to whole pixels and made non-negative.
            int u = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * (*context).ElapsedTime);
            int v = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * (*context).ElapsedTime);
            u = u < 0 ? -u : u;
            v = v < 0 ? -v : v;

            // The map tiles in mirrored copies. xx and yy count whole tiles, u and v become the
            // position inside a tile, and odd tiles are read flipped. Example: width 256 and u 300
            // give xx 1 and u 44, then 44 + (255 - 88) = 211, which is 255 - 44.
            int xx = u / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yy = v / physicsEnvironment.TurbulenceMapImageSize.Height;
            u -= xx * physicsEnvironment.TurbulenceMapImageSize.Width;
            v -= yy * physicsEnvironment.TurbulenceMapImageSize.Height;
            u += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (u << 1)) * (xx & 1);
            v += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (v << 1)) * (yy & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
            // then stays at full strength.
            float turbu = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbu > 1)
            {
                turbu = 1;
            }

            byte* cmap = (byte*)(nint)physicsEnvironment.TurbulenceMapImage;
            Vector2D dist;
            // The X sample comes from row v and the Y sample from the vertically mirrored row,
            // both in column u of a byte map whose rows are Width bytes long.
            dist.X = (cmap + u)[v * physicsEnvironment.TurbulenceMapImageSize.Width];
            dist.Y = (cmap + u)[((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - v) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Maps each byte from 0..255 to -1..1, so 0 gives -1 and 255 gives 1.
            Vector2D.Multiply(in dist, 2f / 0xff, out dist);
            Vector2D.Subtract(in dist, 1, out dist);

            Vector2D turbTrans;
            Vector2D.Multiply(in dist, physicsEnvironment.TurbulenceAffectPosition * turbu, out turbTrans);
            Vector2D.Add(in particle->RenderPosition, in turbTrans, out particle->RenderPosition);

            // Size turbulence uses the same samples. Only the render size changes, and it is
            // clamped at zero.
            float strength = physicsEnvironment.TurbulenceAffectSize * turbu;

            particle->RenderSizeX += dist.X * strength;
            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }

            particle->RenderSizeY += dist.Y * strength;
            if (particle->RenderSizeY < 0)
            {
                particle->RenderSizeY = 0;
            }
        }
        
        /// <summary>
        /// Moves the particle's target to the next keyframe and sets per-second rates so each
        /// flagged channel reaches that keyframe's value, plus variance, at the keyframe's start
        /// time. The UpdateFlags of the keyframe being left choose which channels change; the rest
        /// stop changing. Returns false only at the last keyframe, when the emitter does not loop
        /// back, there are fewer than two keyframes, or the particle has no positive lifetime.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping restarts the particle's age at 0 and sends it from keyframe 0 toward
                // keyframe 1. Its values are not reset, so the new rates start from the current
                // values.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // We read this before incrementing particle->KeyFrameIndex.
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float variance, timeDelta;
            float color_r, color_g, color_b, color_a;
            
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // timeDelta is one over the time left until the target keyframe starts. Example:
            // LifeTime 2, StartTimePercent 0.5 and ElapsedTime 0.2 leave 0.8 seconds, so timeDelta
            // is 1.25, and red going from 0.2 to 1.0 then changes by 1.0 per second.
            timeDelta = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                // Random numbers are drawn only for flagged channels, so the flags change which
                // value each later draw feeds.
                variance = 1 - random.NextFloat() * 2;
                color_r = nextKeyFrame.Color.R;
                particle->DeltaColorR = (color_r + nextKeyFrame.ColorVariance.R * variance - particle->ColorR) * timeDelta;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                color_g = nextKeyFrame.Color.G;
                particle->DeltaColorG = (color_g + nextKeyFrame.ColorVariance.G * variance - particle->ColorG) * timeDelta;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                color_b = nextKeyFrame.Color.B;
                particle->DeltaColorB = (color_b + nextKeyFrame.ColorVariance.B * variance - particle->ColorB) * timeDelta;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                color_a = nextKeyFrame.Color.A;
                particle->DeltaColorA = (color_a + nextKeyFrame.ColorVariance.A * variance - particle->ColorA) * timeDelta;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - particle->SizeX) * timeDelta;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * variance - particle->SizeY) * timeDelta;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            // This draw happens whether or not the frame flag is set.
            variance = 1 - random.NextFloat() * 2;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance - particle->Frame) * timeDelta;
            } else
            {
                // Without the flag, the frame runs at a new random FrameSpeed from the emitter
                // instead of aiming at a keyframe's frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            return true;
        }
    }
}
