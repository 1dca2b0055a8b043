/*
 * Simulates one layer of a 2D particle system each frame. Live particles move through keyframed
 * color, size, rotation and frame values and a simple force model. A particle whose last keyframe
 * ends is removed, and a new emitter context is added on the layer's death layer in its place. New
 * particles are then emitted: first the initial burst each emitter context still owes, then a
 * stream paced by time each context carries from earlier frames. Particles are raw Particle7848008
 * structs packed in the layer's byte buffer, which stays pinned for the whole Update call.
 * InitParticle sets start values, NextKeyFrame derives per-second deltas toward the next keyframe,
 * ProcessLifeTime reports when that keyframe is reached, and StepParticle applies the deltas and
 * forces.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1048036846 : LayerUpdater
    {
        /// <summary>
        /// The byte size of one Particle7848008, so that the layer's ParticlesData buffer can be
        /// read as an array of these structs.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Fills every start value of a new particle from the layer's emitter settings and keyframe
        /// 0. The delta argument places the particle between the context's current and previous
        /// positions, so particles born earlier in the frame appear nearer where the emitter was.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle7848008* particle,
            float delta)
        {
            Vector2D offset;
            Vector2D tempVector;
            ref var emitter = ref layer.Emitter;
            float value;

            // Maps a random result r to 1 - 2r so variances spread on both sides of the base
            // value: r = 0.25 gives 0.5, so the lifetime becomes LifeTime + 0.5 *
            // LifeTimeVariance.
            value = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            // Index 0 with zero elapsed time lets the NextKeyFrame call that Update makes right
            // after InitParticle move the target to keyframe 1 and compute the first deltas.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // Position
            Vector2D interimPosition;
            // EmitPosition = Position + (PrevPosition - Position) * delta; with Position (10,0),
            // PrevPosition (0,0) and delta 0.25 this gives (7.5,0), and delta 0 gives the current
            // position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out interimPosition);
            Vector2D.Multiply(in interimPosition, delta, out interimPosition);
            Vector2D.Add(in emitterContext.Position, in interimPosition, out particle->EmitPosition);

            // The emitter function supplies a shape offset; Update calls Prepare on it before any
            // InitParticle in the same frame.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out offset);

            tempVector.X = random.NextFloat();
            // r * 2 - 1 spreads the jitter over -PositionVariance..+PositionVariance, and the next
            // line shifts the offset by the emitter position relative to origin.
            offset.X += (tempVector.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            offset.X += emitter.EmitterPosition.X - origin.X;

            tempVector.Y = random.NextFloat();
            offset.Y += (tempVector.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            offset.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so Position is an offset from
            // EmitPosition, and EmitPosition alone places the particle in the world.
            particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
            particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction
            offset.X += emitter.DirectionOrigin.X;
            offset.Y += emitter.DirectionOrigin.Y;

            // The direction comes from the offset shifted by DirectionOrigin. A zero vector is not
            // normalized, so such a particle gets no launch speed and moves only by inherited
            // velocity.
            if (offset.X != 0.0f || offset.Y != 0.0f)
            {
                Vector2D.Normalize(in offset, out offset);
            }

            // The direction passes through the same 2x2 part as the position before it is scaled
            // by speed, so its length is the speed only when that matrix keeps lengths.
            particle->Direction.X = transform.A * offset.X + transform.B * offset.Y;
            particle->Direction.Y = transform.C * offset.X + transform.D * offset.Y;

            value = 1.0f - random.NextFloat() * 2.0f;
            float speedValue = emitter.Speed + emitter.SpeedVariance * value;
            particle->Direction.X *= speedValue;
            particle->Direction.Y *= speedValue;

            value = 1.0f - random.NextFloat() * 2.0f;
            // Radial and tangential accelerations are fixed per particle here; StepParticle
            // applies them relative to the particle's Position.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;

            // Adds the context's velocity scaled by SpeedInheritance; on a death layer that is the
            // dying particle's Direction.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Color
            value = 1.0f - random.NextFloat() * 2.0f;
            // The start color blends keyframe 0 with the context color by ColorInheritance, then
            // adds variance: key R 1.0, context R 0.2 and inheritance 0.25 give 1.0 * 0.75 + 0.2 *
            // 0.25 = 0.8 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * (emitter.ColorInheritance);
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * (emitter.ColorInheritance);
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * (emitter.ColorInheritance);
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * (emitter.ColorInheritance);
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;

            // Size
            value = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * (emitter.SizeInheritance);
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;
            // RenderSize mirrors Size; StepParticle keeps the two equal each step.
            particle->RenderSizeX = particle->SizeX;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * (emitter.SizeInheritance);
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * value;
            particle->RenderSizeY = particle->SizeY;

            // Rotate
            value = 1.0f - random.NextFloat() * 2.0f;
            // Rotation and frame come from keyframe 0 with variance only; no inheritance from the
            // context applies to them.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;

            // Frame
            value = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * value;
            value = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
        }

        /// <summary>
        /// frameTime is in milliseconds: 16 ms gives 0.016 s and a reciprocal of 62.5, which turns
        /// leftover emission time into a fraction of the frame.
        /// </summary>
        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float timeInSecondsReverted = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // The pinned buffer keeps every Particle7848008 pointer below valid; none of them may
            // be used after this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle7848008*)particlesData;
                var deathLayer = layer.DeathLayer;

                // One stack context holds gravity and wind scaled for this frame, shared by every
                // StepParticle call below.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // ParticlesCount changes inside the loop, so the bound is read again on every
                // pass.
                for (int index = 0; index < layer.ParticlesCount; index++)
                {
                    // ProcessLifeTime adds the frame time first, so the test uses the particle's
                    // age at the end of this frame.
                    if (ProcessLifeTime(&particles[index], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[index], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[index]))
                        {
                            // The dying particle hands its render position, velocity, color and
                            // render size to a new context on the death layer.
                            ref var deathEmitterContext = ref deathLayer.AddEmitter();
                            deathEmitterContext.Position = particles[index].RenderPosition;
                            // With PrevPosition equal to Position, the interpolation in
                            // InitParticle places death-layer particles at this point for any
                            // delta.
                            deathEmitterContext.PrevPosition = deathEmitterContext.Position;
                            deathEmitterContext.Direction = particles[index].Direction;
                            deathEmitterContext.Color.R = particles[index].ColorR;
                            deathEmitterContext.Color.G = particles[index].ColorG;
                            deathEmitterContext.Color.B = particles[index].ColorB;
                            deathEmitterContext.Color.A = particles[index].ColorA;
                            deathEmitterContext.Size.X = particles[index].RenderSizeX;
                            deathEmitterContext.Size.Y = particles[index].RenderSizeY;

                            // The initial count becomes the burst the death layer's own Update
                            // emits; LifeTime sets the base for that layer's start and end emit
                            // window.
                            deathEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            deathEmitterContext.EmitCount = 0.0f;
                            deathEmitterContext.LifeTime = particles[index].LifeTime;
                            // The initial burst is still emitted after a failed roll, because the
                            // initial emitting loop checks only EmitParticleCount.
                            deathEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ?
                                0.0f : float.MinValue;

                            // Swap-remove: the last particle moves into this slot, so order is not
                            // kept; if this slot is the last one, it copies onto itself and the
                            // shrunken count ends the loop.
                            layer.ParticlesCount--;
                            particles[index] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking back the frame time means the next pass, which adds it again,
                            // checks the new target keyframe at the same age instead of aging the
                            // particle twice.
                            particles[index].ElapsedTime -= timeInSeconds;
                        }

                        // The same slot is handled again, holding either the swapped-in particle
                        // or this particle with its new keyframe target.
                        index--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // The limit is capped at Capacity so writes at particles[ParticlesCount] stay
                // inside the buffer; a negative limit turns into a large unsigned value and is
                // capped too.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Initial emitting
                for (int index = 0; index < layer.EmittersCount; index++)
                {
                    ref var emitterContext = ref emitterContexts[index];

                    // Burst particles use delta 0, so they start at the context's current
                    // position; a burst cut short by the limit keeps its remaining count for later
                    // frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var layerEmitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is the number of seconds between particles, not a count per second.
                float emissionRate = layerEmitterEnvironment.EmissionRate;

                // A rate of zero or less turns off stream emission; it also keeps the while loop
                // below from running forever.
                if (emissionRate > 0.0f)
                {
                    for (int index = 0; index < layer.EmittersCount; index++)
                    {
                        ref var emitterContext = ref emitterContexts[index];

                        emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 means no time limit; otherwise the context stops
                        // streaming once its own elapsed time passes Duration.
                        if (layerEmitterEnvironment.Duration != -1.0f &&
                            emitterContext.ElapsedTime > layerEmitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window is a share of the context's LifeTime: LifeTime 2, start 0.25
                        // and end 0.5 let it stream only between 0.5 s and 1.0 s; the default 0..1
                        // skips the test.
                        if (layerEmitterEnvironment.StartEmitTimePercent != 0.0f ||
                            layerEmitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startTime = layerEmitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = layerEmitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount holds leftover seconds from earlier frames, not a count: rate
                        // 0.01, carry 0.005 and frame 0.016 give 0.021, so two particles are
                        // emitted with leftovers 0.011 and 0.001.
                        float timeInSecondsLocal = emitterContext.EmitCount + timeInSeconds;

                        while (timeInSecondsLocal >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            timeInSecondsLocal -= emissionRate;

                            // The leftover times the reciprocal is the share of the frame since
                            // this particle's birth: 0.011 of 0.016 s gives delta 0.6875.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], timeInSecondsLocal * timeInSecondsReverted);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // A new particle is pre-aged and moved by its leftover time so
                            // particles emitted within one frame do not clump together. If that
                            // time passes a keyframe, the particle moves on to its next keyframe as
                            // a live particle does, and it is not counted only when NextKeyFrame
                            // ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, timeInSecondsLocal);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A particle that is not kept leaves the count unchanged, so the next
                            // InitParticle reuses its slot.
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext,
                                    &particles[layer.ParticlesCount], timeInSecondsLocal);
                                layer.ParticlesCount++;
                            }
                        }

                        // If the particle limit stopped the loop, whole emission periods are
                        // dropped so the backlog is not emitted later as a burst: 0.035 with rate
                        // 0.01 keeps 0.005.
                        if (timeInSecondsLocal >= emissionRate)
                        {
                            timeInSecondsLocal %= emissionRate;
                        }

                        emitterContext.EmitCount = timeInSecondsLocal;
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex already points at the target keyframe, because NextKeyFrame increments it.
        /// With LifeTime 2 and a target start of 0.5, this returns true while ElapsedTime is below
        /// 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime <
                keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled once per frame by the layer scale, so StepParticle does not
        /// repeat the work for each particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// One explicit step: values move by their per-second deltas, then velocity takes the
        /// summed forces before position moves by the new velocity.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle7848008* particle,
            float timeInSeconds)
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

            Vector2D forces = Vector2D.Zero;

            // Radial force points along the normalized offset from EmitPosition and tangential
            // force points at right angles to it; both are skipped at zero offset, where no
            // direction exists.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D norm;

                Vector2D.Normalize(in particle->Position, out norm);
                // (y, -x) turns the radial direction by a quarter turn: (1,0) becomes (0,-1).
                Vector2D tempVector = new Vector2D(norm.Y, -norm.X);

                norm.X *= particle->RadialAccel;
                norm.Y *= particle->RadialAccel;

                tempVector.X *= particle->TangentialAccel;
                tempVector.Y *= particle->TangentialAccel;

                forces.X = norm.X + tempVector.X;
                forces.Y = norm.Y + tempVector.Y;
            }

            forces.X += context->Gravity.X;
            forces.Y += context->Gravity.Y;

            Vector2D magneticForce;
            // The magnetic pull grows with distance from the particle's world position,
            // EmitPosition + Position, to MagneticPoint.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) *
                physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) *
                physicsEnvironment.MagneticForce;
            Vector2D.Add(in forces, in magneticForce, out forces);

            Vector2D airResistanceForce;
            // Air resistance opposes the current velocity in proportion to it.
            airResistanceForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistanceForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in forces, in airResistanceForce, out forces);

            particle->Direction.X += forces.X * timeInSeconds;
            particle->Direction.Y += forces.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly instead of adding to velocity, so air resistance
            // does not slow it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend grows with age: ElapsedTime 1, LifeTime 2 and multiplier 0.5 give 0.25.
            // Only RenderPosition is mixed toward BlendPosition, so Position and the physics are
            // unaffected.
            float blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle's target to the next keyframe. It computes per-second deltas so that
        /// each property flagged by the keyframe being left reaches the next keyframe's value plus
        /// variance at that keyframe's start time. Unflagged properties hold still, and false means
        /// the particle has ended.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // The last keyframe has no successor, so the particle either loops or ends.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // With Loopback on, the particle restarts from keyframe 0 with elapsed time reset,
                // and its current values carry on as the new start. A particle with no lifetime
                // ends even with Loopback.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags setFlags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];
            // The factor is 1 over the seconds left until the next keyframe: LifeTime 2, next
            // start 0.75 and elapsed 0.5 give 1/(1.5 - 0.5) = 1, so red moving from 0.2 to 1.0
            // gets a delta of 0.8 per second.
            float reverseTimeFactor = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float value;
            float nextTargetValue;

            // Flags come from the keyframe being left, not the one being approached.
            if ((setFlags & ParticlesFlags.ColorR) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;

                nextTargetValue = nextKeyframe.Color.R;
                particle->DeltaColorR = (nextTargetValue + nextKeyframe.ColorVariance.R * value - particle->ColorR) * reverseTimeFactor;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((setFlags & ParticlesFlags.ColorG) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;

                nextTargetValue = nextKeyframe.Color.G;
                particle->DeltaColorG = (nextTargetValue + nextKeyframe.ColorVariance.G * value - particle->ColorG) * reverseTimeFactor;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((setFlags & ParticlesFlags.ColorB) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;

                nextTargetValue = nextKeyframe.Color.B;
                particle->DeltaColorB = (nextTargetValue + nextKeyframe.ColorVariance.B * value - particle->ColorB) * reverseTimeFactor;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((setFlags & ParticlesFlags.ColorA) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;

                nextTargetValue = nextKeyframe.Color.A;
                particle->DeltaColorA = (nextTargetValue + nextKeyframe.ColorVariance.A * value - particle->ColorA) * reverseTimeFactor;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((setFlags & ParticlesFlags.SizeX) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;

                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X *
                    value - particle->SizeX) * reverseTimeFactor;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((setFlags & ParticlesFlags.SizeY) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;

                particle->DeltaSizeY = (nextKeyframe.Size.Y + nextKeyframe.SizeVariance.Y *
                    value - particle->SizeY) * reverseTimeFactor;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }

            if ((setFlags & ParticlesFlags.Rotate) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;

                particle->DeltaRotate = (nextKeyframe.Rotate + nextKeyframe.RotateVariance *
                    value - particle->Rotate) * reverseTimeFactor;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            // This draw is made whether or not Frame is flagged, and either branch uses it.
            value = 1.0f - random.NextFloat() * 2.0f;

            if ((setFlags & ParticlesFlags.Frame) != 0)
            {
                // When flagged, FrameSpeed becomes the rate that reaches the next keyframe's frame
                // on time; otherwise a fresh emitter frame speed is drawn.
                particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance *
                    value - particle->Frame) * reverseTimeFactor;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
            }

            return true;
        }
    }
}
