/*
 * Advances one particle layer by a frame of time: it ages and moves the live particles, removes
 * finished ones, and spawns new ones from the layer's emitter contexts. Update is the entry point.
 * It treats the layer's byte buffer as a packed array whose first ParticlesCount entries are live,
 * and removes a particle by copying the last live one into its slot. Each particle runs through
 * its keyframes in segments. NextKeyFrame sets per-second rates toward the next keyframe,
 * ProcessLifeTime tells whether the current segment still runs, and StepParticle applies those
 * rates together with the forces. InitParticle sets the starting state of a new particle, and
 * every spawn path calls NextKeyFrame right after it so the rates exist before the first step.
 */
using Evtero.Utils;
using System;
using System.Numerics;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater for Particle7585864 records. Its emitters interpolate their spawn position, it
    /// supports death layers and keyframe loopback, and its physics covers radial, tangential,
    /// gravity, magnetic, air and wind forces.
    /// </summary>
    public unsafe class LayerUpdater1047774702 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record. Update reads ParticlesData as an array of
        /// Particle7585864, so this must match that element type.
        /// </summary>
        public override int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// delta is the fraction of the frame between the spawn moment and the frame's end: 0
        /// places the particle at the context's current Position, 1 at PrevPosition. Each variance
        /// draw of the form 1 - NextFloat*2 maps 0..1 to 1..-1. For example, LifeTime 2, variance
        /// 0.5 and a draw of -0.4 give 1.8.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // Lifetime values
            float variance = 1f - random.NextFloat() * 2f;
            // KeyFrameIndex 0 and ElapsedTime 0 are what NextKeyFrame expects; the caller's
            // NextKeyFrame call then moves the index to 1 and sets the rates for the first
            // segment.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            // Position
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var subPosition);
            // Example: Position (10,0), PrevPosition (0,0), delta 0.25 gives EmitPosition (7.5,0),
            // a quarter of the way back along the emitter's path this frame.
            Vector2D.Multiply(in subPosition, delta, out subPosition);
            Vector2D.Add(in emitterContext.Position, in subPosition, out particle->EmitPosition);

            // The emitter function yields an offset relative to the emitter. Random jitter and the
            // emitter position relative to origin are added, and the result is multiplied by the
            // 2x2 transform (A B / C D) into Position, which is always kept relative to
            // EmitPosition.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var emitPosition);

            float rand = random.NextFloat();
            emitPosition.X += (rand * 2f - 1f) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            float rand3 = random.NextFloat();
            emitPosition.Y += (rand3 * 2f - 1f) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction
            emitPosition.X += emitter.DirectionOrigin.X;
            // The direction runs from the point -DirectionOrigin through the spawn offset. The
            // zero check skips normalizing a zero vector, in which case Direction stays zero and
            // the speed has nothing to scale.
            emitPosition.Y += emitter.DirectionOrigin.Y;
            if (emitPosition.X != 0f || emitPosition.Y != 0f)
            {
                Vector2D.Normalize(in emitPosition, out emitPosition);
            }

            particle->Direction.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Direction.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            float rand4 = 1f - random.NextFloat() * 2f;
            // Speed only scales the unit direction. The inherited emitter velocity is added
            // afterwards, so it is not scaled by speed and not transformed by the matrix.
            float speed = emitter.Speed + emitter.SpeedVariance * rand4;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rand = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;

            rand4 = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand4;
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Color
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Each channel is a blend of the first keyframe's value and the emitter context's
            // value by ColorInheritance, plus variance. Example: keyframe R 1, context R 0 and
            // inheritance 0.25 give 0.75 before variance.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            // Size
            variance = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            // Render sizes mirror the simulated sizes. StepParticle keeps them in step, and the
            // death-layer handoff reads them.
            particle->RenderSizeX = particle->SizeX;

            variance = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
            particle->RenderSizeY = particle->SizeY;

            variance = 1f - random.NextFloat() * 2f;
            // Frame and FrameSpeed here hold only until NextKeyFrame runs; it replaces FrameSpeed
            // in either of its branches.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime is taken in milliseconds and turned into seconds, so 16 gives 0.016. The frame
        /// runs in three passes in this order: step or retire the existing particles, emit any
        /// pending burst counts, then emit over time.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            // invTimeInSeconds turns leftover emission time into the delta fraction that
            // InitParticle uses for interpolating the spawn position.
            float invTimeInSeconds = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (byte* pParticles = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)pParticles;
                Layer? deathLayer = layer.DeathLayer;
                // The scaled gravity and wind are computed once per frame into this single stack
                // slot and shared by every StepParticle call below, the spawn pass included.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // Step particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time before the check, so a particle whose
                    // segment ends this frame is not stepped here but goes through NextKeyFrame
                    // first.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        // Step if alive
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // No more keyframes
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // A removed particle hands its final render position, velocity, color,
                            // size and lifetime to a new emitter context in the death layer.
                            // PrevPosition equals Position, so that context does not interpolate
                            // its spawn positions.
                            ref var emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // The context emits over time only if the probability roll passes. Its
                            // InitialParticleCount burst is still set either way.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            layer.ParticlesCount--;

                            // Remove from list by swapping
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The i-- below makes ProcessLifeTime add timeInSeconds again to this
                            // same particle, and this subtraction keeps the frame's time from
                            // being counted twice against the new segment.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Must reprocess same particle in case it used the last one to swap
                        i--;
                    }
                }

                // Prepare is called once per frame before any InitParticle call, both here and in
                // the burst pass, uses the emitter function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitters = layer.EmitterContexts;
                // The limit is clamped to Capacity, so the spawn loops, which write at index
                // ParticlesCount, stop at whichever of the two is smaller.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // This step performs catch-up for every emitter
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitter = ref emitters[i];

                    // Burst particles go in with delta 0 and are not stepped in this frame. A
                    // count that is cut short by the limit stays in EmitParticleCount and carries
                    // over to later frames.
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitter, in origin, in transform, &particles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                // Go through each emitter and spawn new particles
                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as seconds per particle: EmitCount builds up elapsed
                // seconds, and each full interval emits one particle. A value of 0 or less turns
                // off emission over time.
                float invEmissionRate = emitterEnvironment.EmissionRate;
                if (invEmissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitter = ref emitters[i];

                        emitter.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitter.ElapsedTime < 0)
                            continue;
                        // A Duration of -1 means no limit on how long the context emits.
                        if (emitterEnvironment.Duration != -1f && emitter.ElapsedTime > emitterEnvironment.Duration)
                            continue;

                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            // Window example: LifeTime 2, start 0.25 and end 0.75 allow emission
                            // only while ElapsedTime is between 0.5 and 1.5 seconds.
                            float lifetime = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
                            float lifetime2 = emitterEnvironment.EndEmitTimePercent * emitter.LifeTime;
                            if (emitter.ElapsedTime < lifetime || emitter.ElapsedTime > lifetime2)
                                continue;
                        }

                        float emitCount = emitter.EmitCount + timeInSeconds;
                        while (emitCount >= invEmissionRate && layer.ParticlesCount < particleLimit)
                        {
                            // After the subtraction, emitCount is how long ago within this frame
                            // the particle would have been emitted. Example: stored 0.01 plus
                            // 0.016 gives 0.026 at rate 0.01, which emits at leftovers 0.016 and
                            // then 0.006, and 0.006 is carried over.
                            emitCount -= invEmissionRate;

                            InitParticle(random, layer, ref emitter, in origin, in transform, &particles[layer.ParticlesCount], emitCount * invTimeInSeconds);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is advanced by its leftover time, so particles
                            // emitted within one frame are spread out. If that time passes a
                            // keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            // Each successful NextKeyFrame is followed by a ProcessLifeTime call
                            // with zero added time, which only checks the new segment against the
                            // time already held.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);

                                // A particle that is not kept is never counted, so the next spawn
                                // overwrites its slot.
                                layer.ParticlesCount++;
                            }
                        }

                        if (emitCount >= invEmissionRate)
                        {
                            // When the particle limit stops the loop, whole intervals that were
                            // not used are dropped here, so they do not come out as a burst later.
                            // Example: 0.035 at rate 0.01 becomes 0.005.
                            emitCount %= invEmissionRate;
                        }

                        emitter.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and returns true while the particle has not reached the start time of the
        /// keyframe it is heading to. Example: LifeTime 2 and a target StartTimePercent of 0.5 give
        /// true while ElapsedTime is below 1.0.
        /// </summary>
        protected bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // The scale multiplies gravity and wind, so the environment's values are in unscaled
            // units and the context holds the values used for this frame.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Rates are per second, so the properties change linearly across a segment. The velocity
        /// is updated before the position, and the position then uses the new velocity.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            // Animate Properties
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Particle physics
            Vector2D force = Vector2D.Zero;

            // Radial and tangential forces act along the particle's offset from its emit point and
            // along a perpendicular to it. At the emit point itself the offset has no direction,
            // so those two forces are left out.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out var vec);

                Vector2D radial = vec;
                Vector2D tangential = new Vector2D(vec.Y, -vec.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                force.X = radial.X + tangential.X;
                force.Y = radial.Y + tangential.Y;
            }

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;

            Vector2D magnetic;
            // The magnetic pull grows linearly with the distance to MagneticPoint, and
            // MagneticForce sets its strength.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in force, in magnetic, out force);

            Vector2D air;
            // Air resistance is a drag proportional to the current velocity that acts against it.
            air.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            air.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in force, in air, out force);

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and does not build up in the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with the fraction of life elapsed. Example: ElapsedTime 1,
            // LifeTime 2 and multiplier 0.5 give 0.25. Loopback resets ElapsedTime, so the weight
            // drops again.
            float blendStrength = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendStrength, out particle->RenderPosition);
        }

        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // On the last keyframe without Loopback or with no lifetime, the method returns false
            // and the caller removes the particle. With Loopback, the particle restarts at
            // keyframe 0 with its elapsed time reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // The keyframe count guard keeps index 1 valid after the reset. A particle with
                // zero or negative lifetime is removed rather than looped.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref var keyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties change toward the next
            // one. The index is then moved so that it points at the target keyframe, which is the
            // one ProcessLifeTime checks.
            var keyframeFlags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            // Compute remaining time
            ref var keyFrame1 = ref keyframes[particle->KeyFrameIndex];
            // invTime is one over the seconds left until the target keyframe starts. Each rate is
            // then (target plus variance minus current) times invTime, so the value reaches its
            // target on time. Example: ColorA 1, target 0, LifeTime 2, StartTimePercent 0.5 and
            // elapsed 0 give -1 per second.
            float invTime = 1f / (keyFrame1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Compute properties
            if ((keyframeFlags & ParticlesFlags.ColorR) != 0)
            {
                float random1 = 1f - random.NextFloat() * 2f;
                float r = keyFrame1.Color.R;
                particle->DeltaColorR = (r + keyFrame1.ColorVariance.R * random1 - particle->ColorR) * invTime;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((keyframeFlags & ParticlesFlags.ColorG) != 0)
            {
                float random1 = 1f - random.NextFloat() * 2f;
                float g = keyFrame1.Color.G;
                particle->DeltaColorG = (g + keyFrame1.ColorVariance.G * random1 - particle->ColorG) * invTime;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((keyframeFlags & ParticlesFlags.ColorB) != 0)
            {
                float random1 = 1f - random.NextFloat() * 2f;
                float b = keyFrame1.Color.B;
                particle->DeltaColorB = (b + keyFrame1.ColorVariance.B * random1 - particle->ColorB) * invTime;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((keyframeFlags & ParticlesFlags.ColorA) != 0)
            {
                float random1 = 1f - random.NextFloat() * 2f;
                float a = keyFrame1.Color.A;
                particle->DeltaColorA = (a + keyFrame1.ColorVariance.A * random1 - particle->ColorA) * invTime;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((keyframeFlags & ParticlesFlags.SizeX) != 0)
            {
                float random1 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (keyFrame1.Size.X + keyFrame1.SizeVariance.X * random1 - particle->SizeX) * invTime;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((keyframeFlags & ParticlesFlags.SizeY) != 0)
            {
                float random1 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (keyFrame1.Size.Y + keyFrame1.SizeVariance.Y * random1 - particle->SizeY) * invTime;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }

            // This draw happens before the flag check, so a variance draw is used whether
            // FrameSpeed is aimed at the keyframe's frame or taken from the emitter's speed range.
            float random2 = 1f - random.NextFloat() * 2f;
            if ((keyframeFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame1.Frame + keyFrame1.FrameVariance * random2 - particle->Frame) * invTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random2;
            }

            return true;
        }
    }
}
