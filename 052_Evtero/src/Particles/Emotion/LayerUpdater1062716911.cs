/*
 * Advances one particle layer per frame: it ages and moves each stored particle through its
 * keyframe segments with simple physics and a tiled turbulence map, retires particles whose
 * keyframes run out, and spawns new particles from the layer's emitter contexts, both as one-off
 * bursts and at a fixed time interval. Particle i is paired with birth-layer emitter context i,
 * which is refreshed every frame from the particle's render state, and a dying particle hands its
 * final state to a new emitter context in the death layer. InitParticle sets starting values from
 * keyframe 0 and the emitter, and NextKeyFrame must follow it to set the per-second deltas toward
 * the next keyframe. Each frame, ProcessLifeTime then decides whether StepParticle runs or the
 * next keyframe is due. Particles live in the layer's byte buffer, pinned and read as
 * Particle5750856 records.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Represents a particles layer updater.
    /// </summary>
    public class LayerUpdater1062716911 : LayerUpdater
    {
        /// <summary>
        /// Gets a size of the particle structure.
        /// </summary>
        public override unsafe int ParticleSize
        {
            // The unmanaged byte size of one particle record, which is the stride of the records
            // packed in the layer's ParticlesData buffer.
            get { return sizeof(Particle5750856); }
        }

        /// <summary>
        /// Initializes the specified particle.
        /// </summary>
        /// <param name="random">A random generator to use.</param>
        /// <param name="layer">A layer the particle belongs to.</param>
        /// <param name="emitterContext">An emitter context.</param>
        /// <param name="origin">Particles system origin.</param>
        /// <param name="transform">Particles system transformation matrix.</param>
        /// <param name="particle">A pointer to the particle data.</param>
        /// <param name="delta">A fraction in the range from 0f to 1f showing a part of the frame in which the particle should be initialized.</param>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D randomValue;
            Vector2D position;
            // Taken by reference, so the emitter settings are read in place and not copied.
            ref Emitter emitter = ref layer.Emitter;
            float percent;

            // Each percent is 1 - 2r, so r = 0 gives 1, r = 0.5 gives 0 and r = 1 gives -1; it
            // scales a variance symmetrically around the base value. For example, LifeTime 2 with
            // variance 0.5 and r = 0.25 gives 2 + 0.5 * 0.5 = 2.25.
            percent = 1 - random.NextFloat() * 2;
            particle->LifeTime = (emitter.LifeTime + emitter.LifeTimeVariance * percent);
            // Index 0 and age 0 mark the start of the first segment. The Delta fields are not set
            // here; the caller runs NextKeyFrame next to aim them at keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 places the
            // particle at the emitter's current position and delta 1 at its position one frame
            // earlier. Particles born earlier in the frame therefore start nearer to where a
            // moving emitter was.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D deltaVelocity);
            Vector2D.Multiply(in deltaVelocity, delta, out deltaVelocity);
            Vector2D.Add(in emitterContext.Position, in deltaVelocity, out particle->EmitPosition);

            // The emitter function gives a shape-local offset, which the next steps jitter by up
            // to ±PositionVariance and shift by EmitterPosition relative to the system origin.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            randomValue.X = random.NextFloat();
            position.X += (randomValue.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            randomValue.Y = random.NextFloat();
            position.Y += (randomValue.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, because Position is an offset from
            // EmitPosition. The drawn point is always EmitPosition + Position.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The launch direction points from the emitter's DirectionOrigin offset through the
            // spawn offset, so particles fly outward from that point.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            // A zero vector is not normalized. Such a particle gets no launch speed and moves only
            // by the inherited emitter direction and the forces.
            if (position.X != 0 || position.Y != 0)
            {
                Vector2D.Normalize(in position, out position);
            }

            // The same matrix is applied to the normalized direction, so a scaling transform also
            // scales the launch speed.
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            // Speed multiplies the direction, so Direction holds a velocity in units per second.
            // StepParticle integrates it as such.
            percent = 1 - random.NextFloat() * 2;
            float acceleration = emitter.Speed + emitter.SpeedVariance * percent;

            particle->Direction.X *= acceleration;
            particle->Direction.Y *= acceleration;

            percent = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * percent;

            percent = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * percent;

            // The inherited part is added after the speed scaling, so SpeedInheritance 1 carries
            // the parent emitter's full velocity on top of the particle's own.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            percent = 1 - random.NextFloat() * 2;
            // Each channel blends keyframe 0 with the emitter context's color: c = k * (1 - inh) +
            // e * inh, then adds variance. For example, k = 1, e = 0 and inheritance 0.25 give
            // 0.75 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR = particle->ColorR + layer.KeyFrames[0].ColorVariance.R * percent;

            percent = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG = particle->ColorG + layer.KeyFrames[0].ColorVariance.G * percent;

            percent = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB = particle->ColorB + layer.KeyFrames[0].ColorVariance.B * percent;

            percent = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA = particle->ColorA + layer.KeyFrames[0].ColorVariance.A * percent;

            // Size blends with the emitter context size the same way as color. RenderSizeX starts
            // equal to SizeX, and StepParticle later adds turbulence to it.
            percent = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX = particle->SizeX + layer.KeyFrames[0].SizeVariance.X * percent;
            particle->RenderSizeX = particle->SizeX;

            // Rotation and animation frame take only keyframe 0 values plus variance, without
            // inheritance.
            percent = 1 - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * percent;

            percent = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * percent;

            // FrameSpeed is a random emitter speed here; NextKeyFrame may replace it with a speed
            // that reaches the next keyframe's frame.
            percent = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * percent;
        }

        /// <summary>
        /// Updates the layer.
        /// </summary>
        /// <param name="layer">A layer to update.</param>
        /// <param name="frameTime">Elapsed time since previous frame in milliseconds.</param>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds. For example, 20 ms gives 0.02 s, and timeFactor
            // 50 turns a leftover of 0.01 s into the frame fraction 0.5 that InitParticle expects.
            float timeInSeconds = frameTime * 0.001f;
            float timeFactor = 1f / timeInSeconds;
            float delta;
            // The layer clock feeds the turbulence evolution offset through context->ElapsedTime.
            layer.ElapsedTime += timeInSeconds;
            // Pinning keeps the byte buffer in place while particles are read and written through
            // raw pointers.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)particlesData;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                // One per-frame physics context on the stack holds the scaled gravity and wind,
                // computed once and shared by every StepParticle call in this frame.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still inside its current segment after aging by
                    // this frame. False means it has reached the start time of its target
                    // keyframe.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
                    }
                    else
                    {
                        // False means the keyframes are used up and the particle dies.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // Birth-layer context i belongs to particle i, so it is removed at the
                            // same index as the particle.
                            birthLayer.RemoveEmitter(i);
                            // The dying particle's final render state seeds a death-layer emitter.
                            // That emitter's InitialParticleCount is a burst emitted when the
                            // death layer runs its own initial-emission loop.
                            ref EmitterContext newEmitter = ref deathLayer.AddEmitter();
                            newEmitter.Position = particles[i].RenderPosition;
                            newEmitter.PrevPosition = newEmitter.Position;
                            newEmitter.Direction = particles[i].Direction;
                            newEmitter.Color.R = particles[i].ColorR;
                            newEmitter.Color.G = particles[i].ColorG;
                            newEmitter.Color.B = particles[i].ColorB;
                            newEmitter.Color.A = particles[i].ColorA;
                            newEmitter.Size.X = particles[i].RenderSizeX;
                            newEmitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            newEmitter.EmitCount = 0f;
                            newEmitter.LifeTime = particles[i].LifeTime;
                            // A failed EmitProbability roll sets ElapsedTime to float.MinValue.
                            // Frame times added later never bring it to zero, so the rate-emission
                            // loop skips that context for good.
                            newEmitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                            // The dead slot is filled with the last particle, and the count drops
                            // by one.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The particle moved to a new keyframe. Its age is rolled back by this
                            // frame so that re-running ProcessLifeTime adds the same time once,
                            // not twice, and tests it against the new segment.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // With the loop's i++, slot i is processed again. It then holds either the
                        // moved last particle, which has not been processed this frame, or the
                        // same particle in its new segment, so one frame can cross several
                        // keyframes.
                        i--;
                        continue;
                    }
                    // A surviving particle refreshes its birth-layer emitter. Keeping the previous
                    // position lets child particles interpolate their spawn point along the
                    // parent's path.
                    ref EmitterContext emitter0 = ref birthLayer.EmitterContexts[i];
                    emitter0.PrevPosition = emitter0.Position;
                    emitter0.Position = particles[i].RenderPosition;
                    emitter0.Direction = particles[i].Direction;
                    emitter0.Color.R = particles[i].ColorR;
                    emitter0.Color.G = particles[i].ColorG;
                    emitter0.Color.B = particles[i].ColorB;
                    emitter0.Color.A = particles[i].ColorA;
                    emitter0.Size.X = particles[i].RenderSizeX;
                }
                // Called once before any Emit call this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                // Create initial particles
                EmitterContext[] contexts = layer.EmitterContexts;
                // A negative ParticleLimit cast to uint becomes a huge value. For example, -1
                // becomes 4294967295, so the clamp leaves the limit at Capacity.
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }
                // Burst emission: each context emits its pending EmitParticleCount at once. Any
                // remainder cut off by the limit stays pending for later frames.
                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref EmitterContext emitter = ref contexts[emitterIndex];
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        // Delta 0 puts burst particles at the emitter's current position, and they
                        // are not aged or stepped this frame.
                        InitParticle(random, layer, ref emitter, in origin, in transform, particles + layer.ParticlesCount, 0);
                        // The return value is ignored. The call only advances index 0 to 1 and
                        // sets the deltas toward keyframe 1.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        ref EmitterContext newEmitter = ref birthLayer.AddEmitter();
                        newEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                        newEmitter.PrevPosition = newEmitter.Position;
                        newEmitter.Direction = particles[layer.ParticlesCount].Direction;
                        newEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                        newEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                        newEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                        newEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                        newEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        // Every new particle gets its own birth-layer emitter, so the birth
                        // layer's context count grows in step with this layer's particles.
                        newEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newEmitter.EmitCount = 0f;
                        newEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        newEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                        layer.ParticlesCount++;
                        // Decrementing the pending count stops the same burst from being emitted
                        // twice.
                        emitter.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the interval in seconds between particles, because the
                // accumulator below gains seconds and loses one interval per particle. A value of
                // zero or less turns off rate emission.
                delta = environment.EmissionRate;
                // If particles are generated per some time-frame, generate as much particles as needed.
                if (delta > 0)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitter = ref contexts[emitterIndex];
                        // The context's own clock advances here, and the Duration and
                        // emission-window checks below measure against it.
                        float elapsedTime = emitter.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        // Duration -1 means emission is not cut off by time.
                        if (environment.Duration != -1 && elapsedTime > environment.Duration)
                        {
                            continue;
                        }
                        // The window is a fraction of the emitter context's LifeTime. For example,
                        // 0.2 to 0.8 of a 5 s lifetime emits only between 1 s and 4 s.
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float start = environment.StartEmitTimePercent * emitter.LifeTime;
                            float end = environment.EndEmitTimePercent * emitter.LifeTime;
                            if (emitter.ElapsedTime < start || emitter.ElapsedTime > end)
                            {
                                continue;
                            }
                        }
                        // For example, interval 0.005, carried 0.003 and a frame of 0.02 give
                        // 0.023, which yields four particles with leftovers 0.018, 0.013, 0.008
                        // and 0.003.
                        float emitCount = emitter.EmitCount + timeInSeconds;
                        while (emitCount >= delta && layer.ParticlesCount < limit)
                        {
                            // After subtraction, emitCount is how long ago within this frame the
                            // particle was born, oldest first. For the example above, 0.018 / 0.02
                            // gives InitParticle the fraction 0.9.
                            emitCount -= delta;
                            InitParticle(random, layer, ref emitter, in origin, in transform, particles + layer.ParticlesCount, emitCount * timeFactor);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            // The new particle is aged only by the part of the frame it existed. If
                            // that time passes a keyframe, the particle moves on to its next
                            // keyframe as a live particle does, and it is not counted only when
                            // NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref EmitterContext newEmitter = ref birthLayer.AddEmitter();
                                // PrevPosition is taken before the catch-up step and Position
                                // after it, so the child emitter starts with a valid movement
                                // segment.
                                newEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, emitCount);
                                newEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                                newEmitter.Direction = particles[layer.ParticlesCount].Direction;
                                newEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                                newEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                                newEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                                newEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                                newEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                newEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // The stored count is the particle's age minus this frame's
                                // length, so adding a frame of the same length later gives back
                                // that age as the accumulator.
                                newEmitter.EmitCount = emitCount - timeInSeconds;
                                newEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                newEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                                layer.ParticlesCount++;
                            }
                        }
                        // The loop stops with a full interval still left only when the limit was
                        // reached. The modulo drops the whole intervals that could not be emitted
                        // so they do not pile up; for example, 0.023 with interval 0.005 becomes
                        // 0.003.
                        if (emitCount >= delta)
                        {
                            emitCount %= delta;
                        }
                        emitter.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Processes the life time.
        /// </summary>
        /// <param name="particle">A pointer to the particle structure.</param>
        /// <param name="keyFrames">An array of the key frames.</param>
        /// <param name="timeInSeconds">A time in seconds during which this particle lived.</param>
        /// <returns><see langword="true"/> if the particle is still within its current key frame; otherwise, <see langword="false"/>.</returns>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // The age is measured against the start time of the particle's target keyframe, the
            // one NextKeyFrame moved it to. For example, LifeTime 2 and StartTimePercent 0.5 keep
            // the particle in its segment while its age is below 1.
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Transforms the physics parameters of environment into a particular substate.
        /// </summary>
        /// <param name="environment">A physics environment.</param>
        /// <param name="scale">A velocity scale.</param>
        /// <param name="context">An environment context.</param>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are combined with the velocity scale once per frame, and
            // StepParticle reads only the results in the context.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves the particle forward to a specified time.
        /// </summary>
        /// <param name="physicsEnvironment">A physics environment.</param>
        /// <param name="context">A state of the physics environment.</param>
        /// <param name="particle">A particle structure to process</param>
        /// <param name="timeInSeconds">Particle's time length.</param>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            // Linear interpolation: the deltas set by NextKeyFrame are per-second rates that reach
            // the target keyframe values when the segment ends.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSizeX is reset from SizeX at every step, so the turbulence size offset added
            // below never builds up across frames.
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            Vector2D dir;

            //XY
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                // Radial acceleration acts along the offset from EmitPosition, and tangential
                // acceleration acts along the perpendicular (dir.Y, -dir.X). Both are skipped at a
                // zero offset, which has no direction to normalize.
                Vector2D.Normalize(in particle->Position, out dir);
                Vector2D tmp = new Vector2D(dir.Y, -dir.X);
                dir.X *= particle->RadialAccel;
                dir.Y *= particle->RadialAccel;
                tmp.X *= particle->TangentialAccel;
                tmp.Y *= particle->TangentialAccel;

                acceleration.X = dir.X + tmp.X;
                acceleration.Y = dir.Y + tmp.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // Magnetic pull is proportional to the vector from the particle's absolute position to
            // MagneticPoint, so farther particles are pulled harder.
            dir.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            dir.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in dir, out acceleration);

            // Air resistance opposes velocity in proportion to it, damping speed over time.
            dir.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            dir.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in dir, out acceleration);

            // Velocity is updated before position, so the position uses the new velocity in the
            // same step.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and never enters Direction, so it neither builds up
            // speed nor is damped by air resistance.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // The render position is rebuilt from EmitPosition + Position every step. The blend
            // and turbulence offsets below change only the drawn point and do not feed back into
            // the physics.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend amount grows with the particle's age fraction. For example, age 1 of
            // lifetime 2 with multiplier 0.5 gives 0.25.
            float amount = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, amount, out particle->RenderPosition);

            // The sample point drifts with layer time, so the turbulence pattern moves even for a
            // still particle.
            int xx = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int yy = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // The absolute value mirrors negative coordinates into the positive range.
            xx = xx < 0 ? -xx : xx;
            yy = yy < 0 ? -yy : yy;

            // A tile index and a remainder inside the map, computed by integer division. The map
            // width and height must be nonzero.
            int xixc = xx / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yiyc = yy / physicsEnvironment.TurbulenceMapImageSize.Height;

            int xx0 = xx - xixc * physicsEnvironment.TurbulenceMapImageSize.Width;
            int yy0 = yy - yiyc * physicsEnvironment.TurbulenceMapImageSize.Height;

            // Odd tiles are mirrored, so neighboring tiles join without a seam. For example, width
            // 64 and x = 70 give tile 1 and remainder 6, which becomes 6 + (63 - 12) = 57 = 63 -
            // 6.
            xx0 += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xx0 << 1)) * (xixc & 1);
            yy0 += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yy0 << 1)) * (yiyc & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
            // is capped at full strength.
            float affection = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (affection > 1)
            {
                affection = 1;
            }

            unsafe
            {
                // The map is read as a row-major Width by Height grid of bytes.
                byte* ptr = (byte*)physicsEnvironment.TurbulenceMapImage;
                dir.X = *(ptr + xx0 + yy0 * physicsEnvironment.TurbulenceMapImageSize.Width);
                // The Y sample reads the vertically flipped row of the same map, so the two axes
                // get different noise from one image.
                dir.Y = *(ptr + xx0 + ((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - yy0) * physicsEnvironment.TurbulenceMapImageSize.Width));
            }

            // A byte maps to about -1 to 1: 0 becomes -1, 127 becomes 0 and 255 becomes about
            // 1.008.
            Vector2D.Multiply(in dir, 1 / 127f, out dir);
            Vector2D.Subtract(in dir, 1f, out dir);

            Vector2D.Multiply(in dir, physicsEnvironment.TurbulenceAffectPosition * affection, out Vector2D offset);

            Vector2D.Add(in particle->RenderPosition, in offset, out particle->RenderPosition);

            float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * affection;

            // Size turbulence uses only the X sample and is clamped at zero so a strong negative
            // sample cannot make the size negative.
            particle->RenderSizeX += dir.X * turbulenceAffectSize;

            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }
        }

        /// <summary>
        /// Proceeds particle to the next key frame.
        /// </summary>
        /// <param name="random">A random generator to use.</param>
        /// <param name="emitter">An emitter parameters.</param>
        /// <param name="keyframes">An array of the key frames.</param>
        /// <param name="particle">A pointer to the particle structure.</param>
        /// <returns><see langword="true"/> if particle has been successfully moved; otherwise, <see langword="false"/>.</returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // At the last key frame the particle either dies (false) or restarts from frame 0 with
            // its age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags come from the keyframe being left, so that keyframe decides which
            // properties change during the coming segment.
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            ParticlesFlags flags = keyframe.UpdateFlags;

            // After this increment, KeyFrameIndex names the target keyframe whose start time
            // ProcessLifeTime tests against.
            particle->KeyFrameIndex++;

            float invTimeLeft, percent, colorR, colorG, colorB, colorA;

            ref KeyFrame2 newKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // This is one over the seconds left until the target keyframe starts. Each delta is
            // (target - current) * invTimeLeft; for example, a color of 0.2 aiming at 0.8 with 2 s
            // left gets 0.3 per second.
            invTimeLeft = 1f / (newKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // A cleared flag sets the delta to zero, so the property holds its current value for
            // the whole segment.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                percent = 1 - random.NextFloat() * 2;
                colorR = newKeyFrame.Color.R;
                particle->DeltaColorR = (colorR + newKeyFrame.ColorVariance.R * percent - particle->ColorR) * invTimeLeft;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                percent = 1 - random.NextFloat() * 2;
                colorG = newKeyFrame.Color.G;
                particle->DeltaColorG = (colorG + newKeyFrame.ColorVariance.G * percent - particle->ColorG) * invTimeLeft;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                percent = 1 - random.NextFloat() * 2;
                colorB = newKeyFrame.Color.B;
                particle->DeltaColorB = (colorB + newKeyFrame.ColorVariance.B * percent - particle->ColorB) * invTimeLeft;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                percent = 1 - random.NextFloat() * 2;
                colorA = newKeyFrame.Color.A;
                particle->DeltaColorA = (colorA + newKeyFrame.ColorVariance.A * percent - particle->ColorA) * invTimeLeft;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                percent = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (newKeyFrame.Size.X + newKeyFrame.SizeVariance.X * percent - particle->SizeX) * invTimeLeft;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                percent = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (newKeyFrame.Rotate + newKeyFrame.RotateVariance * percent - particle->Rotate) * invTimeLeft;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // The frame percent is drawn on both branches below, so the number of random draws
            // does not depend on the Frame flag.
            percent = 1 - random.NextFloat() * 2;

            // With the Frame flag, the speed is chosen to land on the target frame when the
            // segment ends; otherwise a fresh random emitter frame speed is used.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (newKeyFrame.Frame + newKeyFrame.FrameVariance * percent - particle->Frame) * invTimeLeft;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * percent;
            }

            return true;
        }
    }
}
