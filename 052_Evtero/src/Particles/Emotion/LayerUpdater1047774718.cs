/*
 * Simulates one particle layer whose particles live in a byte buffer read as an array of
 * Particle7585864 records. Update adds the frame time to each live particle's age and steps its
 * physics while its target keyframe is not yet reached. Once it is reached, the particle either
 * advances through NextKeyFrame or is removed, and removal starts an emitter in the death layer
 * from the particle's final state. Update then emits bursts and rate-based particles from each
 * emitter context, up to the smaller of the particle limit and the layer capacity. InitParticle
 * leaves the per-second deltas unset, so NextKeyFrame must follow it before StepParticle runs.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1047774718 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads layer.ParticlesData as a packed array of
        /// this struct, so ParticlesCount and indices there count records, not bytes.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);
        /// <summary>
        /// Fills a new particle from the emitter settings, the emitter context and keyframe 0, but
        /// sets none of the keyframe deltas; callers run NextKeyFrame right after, which raises
        /// KeyFrameIndex to 1 and sets them. delta is how far to step back along the context's last
        /// movement.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            Vector2D tempVec, posVal;
            float normalizedValue;

            // Each property draws its own random value r and maps it to 1 - 2r, so r of 0 gives +1
            // and r of 0.5 gives 0. With LifeTime 2, LifeTimeVariance 0.5 and r 0.25 the value is
            // 0.5 and the lifetime 2.25.
            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * normalizedValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // EmitPosition is Position plus (PrevPosition - Position) times delta: delta 0 is the
            // context's current position, delta 1 its previous one. Update passes the leftover
            // share of the frame, so a particle emitted earlier in the frame sits further back
            // along the path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D length);
            Vector2D.Multiply(in length, delta, out length);
            Vector2D.Add(in emitterContext.Position, in length, out particle->EmitPosition);

            // The local offset is the emitter function's point, plus up to PositionVariance of
            // jitter on each axis, plus the emitter position relative to origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out posVal);
            tempVec.X = random.NextFloat();
            posVal.X += (tempVec.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            posVal.X += emitter.EmitterPosition.X - origin.X;
            tempVec.Y = random.NextFloat();
            posVal.Y += (tempVec.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            posVal.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so the offset is rotated and scaled
            // but not moved; Position stays relative to EmitPosition, and StepParticle uses it as
            // the radial vector.
            particle->Position.X = transform.A * posVal.X + transform.B * posVal.Y;
            particle->Position.Y = transform.C * posVal.X + transform.D * posVal.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Angle and its variance are in degrees; the unit direction goes through the same
            // transform as the position and is then scaled by the randomized speed.
            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * normalizedValue), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            float speedVal = emitter.Speed + emitter.SpeedVariance * normalizedValue;
            particle->Direction.X *= speedVal;
            particle->Direction.Y *= speedVal;

            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * normalizedValue;

            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * normalizedValue;

            // Inherited velocity is added after the transform, so the context's direction is not
            // rotated by it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            // Each channel blends keyframe 0's value with the context's by ColorInheritance, then
            // adds variance: key R 1.0, context R 0.2 and inheritance 0.25 give 0.75 + 0.05 = 0.8
            // before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * normalizedValue;

            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * normalizedValue;

            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * normalizedValue;

            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * normalizedValue;

            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            // Size blends the same way with SizeInheritance; the render size starts equal to the
            // simulated size, and StepParticle keeps the two equal.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * normalizedValue;
            particle->RenderSizeX = particle->SizeX;

            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * normalizedValue;
            particle->RenderSizeY = particle->SizeY;

            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * normalizedValue;

            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            // This FrameSpeed holds only until NextKeyFrame, which either replaces it with a rate
            // toward the target frame or rolls it again.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * normalizedValue;
        }
        /// <summary>
        /// Advances the layer by frameTime, scaled by 0.001 into the seconds used below: first
        /// every live particle is aged, moved, advanced or retired, then bursts are emitted, then
        /// particles at the emission rate.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float time = frameTime * 0.001f;
            // invTime turns leftover emission time into the share of this frame that InitParticle
            // steps back along the emitter's path.
            float invTime = 1.0f / time;
            
            layer.ElapsedTime += time;

            // Pinning the buffer lets the loops address particles by pointer; every pointer below
            // is valid only inside this block.
            fixed (byte* particlePtr = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)particlePtr;
                Layer deathLayer = layer.DeathLayer;
                // One physics context per frame, on the stack and shared by all particles: gravity
                // and wind multiplied by scale, plus the layer's total elapsed time.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                // ParticlesCount is read again on each pass because removals lower it during the
                // loop.
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    if (ProcessLifeTime(particles + particleIndex, layer.KeyFrames, time))
                    {
                        // Particle life time is not over yet
                        StepParticle(layer.PhysicsEnvironment, physicsContext, particles + particleIndex, time);
                        continue;
                    }

                    // The target keyframe was reached; NextKeyFrame either starts the next segment
                    // or, by returning false, ends the particle's life.
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + particleIndex))
                    {
                        // Particle life time is over
                        //  spawn a new emitter in the death particle layer

                        ref EmitterContext context = ref deathLayer.AddEmitter();
                        // The death-layer emitter starts at the particle's rendered position with
                        // no movement history, and takes its velocity, color, rendered size and
                        // lifetime.
                        context.Position = particles[particleIndex].RenderPosition;
                        context.PrevPosition = context.Position;
                        context.Direction = particles[particleIndex].Direction;
                        context.Color.R = particles[particleIndex].ColorR;
                        context.Color.G = particles[particleIndex].ColorG;
                        context.Color.B = particles[particleIndex].ColorB;
                        context.Color.A = particles[particleIndex].ColorA;
                        context.Size.X = particles[particleIndex].RenderSizeX;
                        context.Size.Y = particles[particleIndex].RenderSizeY;
                        // The burst count is set whether or not the probability roll below passes;
                        // only rate-based emission depends on the roll.
                        context.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                        context.EmitCount = 0.0f;
                        context.LifeTime = particles[particleIndex].LifeTime;
                        // float.MinValue is the most negative float, and adding frame times to it
                        // never brings it back to zero.
                        context.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        // The last live particle moves into this slot, so order is not kept. If
                        // this was the last one it copies onto itself, and the loop then ends.
                        layer.ParticlesCount -= 1;
                        particles[particleIndex] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Taking this frame's time back out offsets the time ProcessLifeTime adds
                        // on the next pass, so the particle is checked against its new target
                        // without counting the frame twice; after a loop restart its age ends at
                        // 0.
                        particles[particleIndex].ElapsedTime -= time;
                    }

                    // Stepping back makes the loop revisit this slot: either the particle swapped
                    // in from the end, not yet processed this frame, or the same particle against
                    // its new keyframe, so one particle can pass several keyframes in one frame.
                    particleIndex -= 1;
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] contexts = layer.EmitterContexts;
                // The cap is the smaller of the configured limit and the buffer capacity; a
                // negative limit becomes a large unsigned value under the cast, so the capacity
                // applies.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int contextIndex = 0; contextIndex < layer.EmittersCount; contextIndex++)
                {
                    ref EmitterContext context = ref contexts[contextIndex];

                    // Each context emits its pending EmitParticleCount at its current position;
                    // what the cap holds back stays pending for later frames. These particles are
                    // not aged or stepped this frame.
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref context, origin, transform, particles + layer.ParticlesCount, 0f);

                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        layer.ParticlesCount += 1;
                        context.EmitParticleCount -= 1;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emitRate = emitterEnvironment.EmissionRate;

                // EmissionRate acts as seconds between particles: each context banks frame time in
                // EmitCount and spends EmissionRate per particle. A rate of 0 or below turns this
                // emission off.
                if (emitRate > 0)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex += 1)
                    {
                        ref EmitterContext context = ref contexts[emitterIndex];
                        float contextElapsedTime = context.ElapsedTime += time;
                        // A context that failed its probability roll never emits over time.
                        if (contextElapsedTime < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 means no time limit. A skipped context keeps its
                        // EmitCount, so no time is banked while it cannot emit.
                        if (emitterEnvironment.Duration != -1 && contextElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window bounds are fractions of the context's LifeTime: with LifeTime
                        // 4, bounds 0.25 and 0.5 allow emission from 1 to 2 seconds.
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float minEmitTime = emitterEnvironment.StartEmitTimePercent * context.LifeTime;
                            float maxEmitTime = emitterEnvironment.EndEmitTimePercent * context.LifeTime;
                            if (context.ElapsedTime < minEmitTime || context.ElapsedTime > maxEmitTime)
                            {
                                continue;
                            }
                        }

                        // Example: EmitCount 0.05, time 0.25 and rate 0.1 give 0.3, which emits
                        // three particles with leftovers 0.2, 0.1 and 0.0, so delta 0.8, 0.4 and
                        // 0.
                        float emitCount = context.EmitCount + time;

                        while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emitRate;
                            // The leftover is how long ago this particle would have been emitted,
                            // so it is also the age and the physics step it gets below.
                            InitParticle(random, layer, ref context, origin, transform, particles + layer.ParticlesCount, emitCount * invTime);

                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle
                            // does, and the count is not raised only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            // A particle not kept leaves its slot at ParticlesCount to be
                            // overwritten by the next one, and no death emitter starts for it.
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emitCount);
                                layer.ParticlesCount += 1;
                            }

                        }

                        // Time is still banked here only when the cap stopped emission; the modulo
                        // keeps less than one interval, so 0.35 with rate 0.1 becomes 0.05 and the
                        // backlog is dropped.
                        if (emitCount >= emitRate)
                        {
                            emitCount %= emitRate;
                        }

                        context.EmitCount = emitCount;
                    }
                }
            }
        }
        /// <summary>
        /// Adds the time to the particle's age and reports whether the age is still before its
        /// target keyframe's start, StartTimePercent times LifeTime: LifeTime 2 and 0.5 put it at 1
        /// second. KeyFrameIndex already names the target, since NextKeyFrame raises it when a
        /// segment starts.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }
        /// <summary>
        /// One explicit time step: color, size and frame change by their per-second rates, then
        /// acceleration updates the velocity and the new velocity moves Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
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

            Vector2D acceleration = Vector2D.Zero, tmpVec = default;

            // Radial and tangential acceleration act along and across the offset from
            // EmitPosition; a zero offset has no direction, so Normalize is skipped and only the
            // forces below act.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out tmpVec);
                // (y, -x) is the offset turned a quarter turn, so TangentialAccel pushes around
                // the emit point rather than away from it.
                Vector2D perpVec = new Vector2D(tmpVec.Y, -tmpVec.X);
                tmpVec.X *= particle->RadialAccel;
                tmpVec.Y *= particle->RadialAccel;
                perpVec.X *= particle->TangentialAccel;
                perpVec.Y *= particle->TangentialAccel;
                acceleration.X = (tmpVec.X + perpVec.X);
                acceleration.Y = (tmpVec.Y + perpVec.Y);
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            // The magnetic pull grows with the distance from the particle's world position,
            // EmitPosition plus Position before this step's move, to MagneticPoint.
            tmpVec.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            tmpVec.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in tmpVec, out acceleration);

            // Drag is proportional to velocity: AirResistance 0.5 at 10 units per second gives an
            // opposing 5 units per second squared.
            Vector2D airResistance = new Vector2D(-particle->Direction.X * physicsEnvironment.AirResistance, -particle->Direction.Y * physicsEnvironment.AirResistance);
            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves Position directly and never changes the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Age 1 of LifeTime 2 with multiplier 0.5 gives 0.25. Only RenderPosition is mixed
            // toward BlendPosition; Position is not, so the blend does not feed back into physics.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);
        }
        /// <summary>
        /// Starts the segment from the current keyframe to the next, setting per-second rates so
        /// that each flagged value reaches a randomized target when the next keyframe starts.
        /// Returns false, with the particle unchanged, only when its life ends.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // At the last keyframe, a non-looping particle, or one with no lifetime, reports the
            // end of its life. A looping one restarts from keyframe 0 with its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Current particle has ended its life
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    // Looping is disabled
                    return false;
                }
                // On restart the age goes back to 0 and the segment from keyframe 0 to 1 is
                // replayed, with new random targets.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, not the target, and pick which values
            // change during this segment.
            ParticlesFlags flags = currentFrame.UpdateFlags;

            // Transition to the next keyframe
            particle->KeyFrameIndex += 1;

            ref KeyFrame2 targetFrame = ref keyframes[particle->KeyFrameIndex];
            // invTime is one over the seconds left before the target keyframe starts: LifeTime 2,
            // target 0.5 and age 0.2 leave 0.8 seconds, so ColorR going from 0.2 to 1.0 with no
            // variance changes at 1.0 per second.
            float invTime = 1.0f / (targetFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float normalizedValue;
            float targetValue;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                normalizedValue = 1.0f - random.NextFloat() * 2.0f;
                targetValue = targetFrame.Color.R;
                particle->DeltaColorR = (targetValue + targetFrame.ColorVariance.R * normalizedValue - particle->ColorR) * invTime;
            }
            else
            {
                // Values without a flag stay fixed for the rest of this segment.
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                normalizedValue = 1.0f - random.NextFloat() * 2.0f;
                targetValue = targetFrame.Color.G;
                particle->DeltaColorG = (targetValue + targetFrame.ColorVariance.G * normalizedValue - particle->ColorG) * invTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                normalizedValue = 1.0f - random.NextFloat() * 2.0f;
                targetValue = targetFrame.Color.B;
                particle->DeltaColorB = (targetValue + targetFrame.ColorVariance.B * normalizedValue - particle->ColorB) * invTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                normalizedValue = 1.0f - random.NextFloat() * 2.0f;
                targetValue = targetFrame.Color.A;
                particle->DeltaColorA = (targetValue + targetFrame.ColorVariance.A * normalizedValue - particle->ColorA) * invTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                normalizedValue = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (targetFrame.Size.X + targetFrame.SizeVariance.X * normalizedValue - particle->SizeX) * invTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                normalizedValue = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (targetFrame.Size.Y + targetFrame.SizeVariance.Y * normalizedValue - particle->SizeY) * invTime;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }

            // One random value is drawn here whether or not the frame flag is set; with the flag
            // FrameSpeed becomes the rate to the target frame, without it a new emitter speed is
            // rolled.
            normalizedValue = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (targetFrame.Frame + targetFrame.FrameVariance * normalizedValue - particle->Frame) * invTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * normalizedValue;
            }

            return true;
        }
    }
}
