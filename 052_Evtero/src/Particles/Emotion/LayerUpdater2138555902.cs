/*
 * Advances one layer of a 2D particle system by one frame: particles are stored as raw structs in
 * the layer's byte buffer, and each one is aged, moved, retired or spawned in place. Update drives
 * the whole pass. It steps live particles with StepParticle while ProcessLifeTime reports that
 * they have not yet reached their target keyframe. It calls NextKeyFrame to retarget or retire
 * them, and turns each retired particle into an emitter context on the death layer. New particles
 * come from InitParticle followed by NextKeyFrame, first as bursts and then at a fixed time
 * interval.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Keyframe deltas set by NextKeyFrame are rates per second, so StepParticle multiplies each of
    /// them by the step length in seconds.
    /// </summary>
    public class LayerUpdater2138555902 : LayerUpdater
    {
        /// <summary>
        /// Gives the unmanaged byte size of one particle record, which is the stride Update uses
        /// when it reinterprets ParticlesData as an array of these structs.
        /// </summary>
        public unsafe override int ParticleSize { get => sizeof(Particle7848008); }

        /// <summary>
        /// Fills a fresh particle slot from the emitter settings, keyframe 0 and the emitter
        /// context. Each value is a base plus a variance times a draw mapped as 1 - 2r, so a draw r
        /// of 0 gives +1 and r of 1 gives -1. The sequence of NextFloat calls fixes the result for
        /// a given seed, so reordering or adding draws changes every later particle. Deltas are
        /// left to NextKeyFrame, which the caller runs next.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Vector2D v;
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;
            float variance = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            Vector2D translates;
            // EmitPosition is Position + (PrevPosition - Position) * delta: a delta of 0 places
            // the particle at the context's current position and 1 at its previous one, spreading
            // particles emitted within one frame along the path moved.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out translates);
            Vector2D.Multiply(in translates, delta, out translates);
            Vector2D.Add(in emitterContext.Position, in translates, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            v.X = random.NextFloat();
            position.X += (v.X * 2f - 1f) * emitter.PositionVariance.X;
            // The local offset combines the emitter shape's point, a uniform jitter of up to
            // ±PositionVariance, and EmitterPosition relative to origin.
            position.X += emitter.EmitterPosition.X - origin.X;
            v.Y = random.NextFloat();
            position.Y += (v.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform is applied; the offset stays relative to
            // EmitPosition, and RenderPosition adds the two together.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            variance = 1f - random.NextFloat() * 2f;
            float cosA, sinA;
            // Angle is in degrees; the resulting unit vector goes through the same transform and
            // is then scaled by the rolled speed, so Direction holds a velocity, not a unit
            // vector.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out cosA, out sinA);
            particle->Direction.X = transform.A * cosA + transform.B * sinA;
            particle->Direction.Y = transform.C * cosA + transform.D * sinA;
            variance = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            variance = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
            // Adds a share of the context's own velocity; a SpeedInheritance of 0 ignores it and 1
            // adds it in full.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends the keyframe colour with the context colour by ColorInheritance, then adds
            // variance; for example, with inheritance 0.25, a keyframe R of 1 and a context R of 0
            // the base is 0.75.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) +
                emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) +
                emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) +
                emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) +
                emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) +
                emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            // RenderSize mirrors Size here because StepParticle rebuilds RenderSize from Size each
            // step before adding turbulence.
            particle->RenderSizeX = particle->SizeX;
            variance = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) +
                emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
            particle->RenderSizeY = particle->SizeY;
            variance = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            // Any FrameSpeed set here is replaced when the caller's NextKeyFrame sets a new rate,
            // either toward the next keyframe's frame or as a fresh emitter roll.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// Runs one frame for the layer: retires or advances existing particles, emits bursts, then
        /// emits at a fixed interval. The first pass must come first because it compacts the
        /// buffer, and ParticlesCount must be final before new particles are appended at its end.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; for example, 16 ms becomes 0.016 s.
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            // Pins the byte buffer so it can be read and written through a particle pointer for
            // the rest of the frame.
            fixed (byte* dataPtr = layer.ParticlesData)
            {
                Particle7848008* particlesPtr = (Particle7848008*)dataPtr;
                Layer deathLayer = layer.DeathLayer;
                // One context on the stack holds the scaled gravity, the scaled wind and the
                // layer's elapsed time, and is shared by every StepParticle call this frame.
                PhysicsEnvironmentContext* contextPtr = stackalloc PhysicsEnvironmentContext[1];
                contextPtr->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, contextPtr);
                // index is decremented inside the loop whenever a slot must be examined again, so
                // a particle that crosses several keyframes in one frame is handled here without
                // separate bookkeeping.
                for (int index = 0; index < layer.ParticlesCount; ++index)
                {
                    if (ProcessLifeTime(particlesPtr + index, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, contextPtr, particlesPtr + index, timeInSeconds);
                    }
                    else
                    {
                        // A particle past its keyframe start is retargeted; if NextKeyFrame
                        // reports it dead it is removed, otherwise its time is rewound so the
                        // repeat visit re-adds the same time against the new target.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlesPtr + index))
                        {
                            // The death layer receives a new emitter context seeded from the dying
                            // particle's rendered position, velocity, colour, size and lifetime,
                            // so follow-up effects start where it was drawn.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particlesPtr[index].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particlesPtr[index].Direction;
                            emitterContext.Color.R = particlesPtr[index].ColorR;
                            emitterContext.Color.G = particlesPtr[index].ColorG;
                            emitterContext.Color.B = particlesPtr[index].ColorB;
                            emitterContext.Color.A = particlesPtr[index].ColorA;
                            emitterContext.Size.X = particlesPtr[index].RenderSizeX;
                            emitterContext.Size.Y = particlesPtr[index].RenderSizeY;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particlesPtr[index].LifeTime;
                            // A failed probability roll sets ElapsedTime to float.MinValue, which
                            // stays negative and blocks only rate-based emission; the
                            // InitialParticleCount burst set just above is still emitted.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                            // Removes by swapping in the last particle and shrinking the count;
                            // when the dead particle is itself last, the copy is a self-copy and
                            // the loop then ends.
                            --layer.ParticlesCount;
                            particlesPtr[index] = particlesPtr[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels the time that the repeated ProcessLifeTime call will add, so
                            // the net elapsed time is unchanged; after a loopback it returns to 0.
                            particlesPtr[index].ElapsedTime -= timeInSeconds;
                        }
                        --index;
                    }
                }
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Clamping to Capacity keeps every write at particlesPtr + ParticlesCount inside
                // the layer's capacity, whatever ParticleLimit says.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (int alive = 0; alive < layer.EmittersCount; ++alive)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[alive];
                    // Burst emission at delta 0 places particles at the context's current position
                    // without stepping them this frame; a burst cut short by the limit keeps its
                    // remaining count for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particlesPtr + layer.ParticlesCount, 0f);
                        // Advances the new particle from keyframe 0 to 1, giving it rates toward
                        // keyframe 1 before it is counted.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlesPtr + layer.ParticlesCount);
                        ++layer.ParticlesCount;
                        --emitterContext.EmitParticleCount;
                    }
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // The loop treats EmissionRate as the number of seconds between particles, so a
                // value of 0 or less disables this emission.
                float emitRate = emitterEnvironment.EmissionRate;
                if (emitRate > 0f)
                {
                    for (int alive = 0; alive < layer.EmittersCount; ++alive)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[alive];
                        float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means the context emits for as long as it exists.
                        if (emitterEnvironment.Duration != -1f && elapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }
                        // The window is a fraction of the context's LifeTime; for example,
                        // LifeTime 2 with start 0.25 and end 0.5 emits only while elapsed time is
                        // between 0.5 and 1.0.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }
                        // EmitCount carries unspent time between frames. For example, with a carry
                        // of 0.004, a step of 0.016 and an interval of 0.005, diff is 0.020 and
                        // four particles are emitted, with leftover times 0.015, 0.010, 0.005 and
                        // 0.
                        float diff = emitterContext.EmitCount + timeInSeconds;
                        while (diff >= emitRate && layer.ParticlesCount < particleLimit)
                        {
                            diff -= emitRate;
                            // diff * invTimeInSeconds is the share of this frame since the
                            // particle was due; with a leftover of 0.015 of a 0.016 step, the
                            // delta is 0.9375, placing it close to PrevPosition.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particlesPtr + layer.ParticlesCount, diff * invTimeInSeconds);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlesPtr + layer.ParticlesCount);
                            // The new particle is advanced by its leftover time. If that
                            // passes a keyframe, it moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame
                            // ends it.
                            bool kept = ProcessLifeTime(particlesPtr + layer.ParticlesCount, layer.KeyFrames, diff);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlesPtr + layer.ParticlesCount))
                                kept = ProcessLifeTime(particlesPtr + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Steps the new particle by the time since it was due, so
                                // particles emitted earlier in the frame have already moved
                                // further.
                                StepParticle(in layer.PhysicsEnvironment, contextPtr, particlesPtr + layer.ParticlesCount, diff);
                                ++layer.ParticlesCount;
                            }
                        }
                        // Happens only when the particle limit stopped the loop; dropping whole
                        // intervals keeps a backlog from building up. For example, 0.012 with an
                        // interval of 0.005 keeps 0.002.
                        if (diff >= emitRate)
                        {
                            diff %= emitRate;
                        }
                        emitterContext.EmitCount = diff;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the step to the particle's age and reports whether it is still before the start of
        /// its target keyframe, KeyFrameIndex, which NextKeyFrame has already advanced. For
        /// example, LifeTime 2 and StartTimePercent 0.5 return true while ElapsedTime is below 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return  particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Multiplies gravity and wind by the layer scale once per frame, so StepParticle reads the
        /// results from the shared context instead of recomputing them per particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle by timeInSeconds, then builds its render values. Velocity is
        /// updated before position, so position moves with the new velocity. Position stays
        /// relative to EmitPosition, and only RenderPosition and RenderSize receive the blend,
        /// Bézier and turbulence offsets, so those offsets do not build up over steps.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            // Update physical parameters.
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
            // Update position derives from physics.
            Vector2D distanceToMagneticPoint, gravitationalAcceleration = Vector2D.Zero;
            // Radial acceleration points along the offset from the emit point and tangential along
            // its perpendicular (Y, -X); both are skipped when the offset is exactly zero, where
            // there is no direction to normalize.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D directionNormalized);
                var directionNormalizedCrossed = new Vector2D(directionNormalized.Y, -directionNormalized.X);
                float radialAccelScalar = particle->RadialAccel;
                float tangentialAccelScalar = particle->TangentialAccel;
                directionNormalized.X *= radialAccelScalar;
                directionNormalized.Y *= radialAccelScalar;
                directionNormalizedCrossed.X *= tangentialAccelScalar;
                directionNormalizedCrossed.Y *= tangentialAccelScalar;
                gravitationalAcceleration.X = directionNormalized.X + directionNormalizedCrossed.X;
                gravitationalAcceleration.Y = directionNormalized.Y + directionNormalizedCrossed.Y;
            }
            gravitationalAcceleration.X += context->Gravity.X;
            gravitationalAcceleration.Y += context->Gravity.Y;
            // The magnetic pull is the vector from the particle's world position to MagneticPoint
            // times MagneticForce, so it grows with distance.
            distanceToMagneticPoint.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            distanceToMagneticPoint.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in gravitationalAcceleration, in distanceToMagneticPoint, out gravitationalAcceleration);
            Vector2D airResistanceAcceleration;
            // Air resistance opposes velocity in proportion to it.
            airResistanceAcceleration.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistanceAcceleration.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in gravitationalAcceleration, in airResistanceAcceleration, out gravitationalAcceleration);
            particle->Direction.X += gravitationalAcceleration.X * timeInSeconds;
            particle->Direction.Y += gravitationalAcceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves position directly and never enters the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The Mix weight is the life fraction times BlendAlphaMultiplier; for example,
            // ElapsedTime 1 of LifeTime 2 with a multiplier of 0.5 gives 0.25.
            float blendStartPercent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendStartPercent, out particle->RenderPosition);
            float bezierMultiplier = particle->ElapsedTime / particle->LifeTime;
            Vector2D v;
            // Adds a path offset sampled on the cubic curve at the particle's life fraction.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, bezierMultiplier, out v);
            Vector2D.Add(in particle->RenderPosition, in v, out particle->RenderPosition);
            int mapX, mapY;
            // The sample point is the rendered position drifted by TurbulenceEvolution times the
            // layer's elapsed time, truncated to whole pixels and made non-negative.
            mapX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            mapY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            mapX = mapX < 0 ? -mapX : mapX;
            mapY = mapY < 0 ? -mapY : mapY;
            int tileX = mapX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int tileY = mapY / physicsEnvironment.TurbulenceMapImageSize.Height;
            mapX -= tileX * physicsEnvironment.TurbulenceMapImageSize.Width;
            mapY -= tileY * physicsEnvironment.TurbulenceMapImageSize.Height;
            // Odd tiles are mirrored, so the map repeats without seams; for example, width 64 and
            // x 70 give tile 1 and remainder 6, which mirrors to 63 - 6 = 57.
            mapX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (mapX << 1)) * (tileX & 0x1);
            mapY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (mapY << 1)) * (tileY & 0x1);
            // Turbulence ramps in linearly over TurbulenceFadeInTime seconds of the particle's age
            // and then stays at full strength.
            float fadeInPercent = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeInPercent > 1f) fadeInPercent = 1f;
            byte* turbulenceMap = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D from;
            from.X = turbulenceMap[mapX + mapY * physicsEnvironment.TurbulenceMapImageSize.Width];
            // X is read from row mapY and Y from the vertically flipped row of the same map, so
            // the two channels differ.
            from.Y = turbulenceMap[mapX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - mapY) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Maps byte values to the range -1 to 1: 0 gives -1 and 255 gives 1.
            Vector2D.Multiply(in from, 2f / 255f, out from);
            Vector2D.Subtract(from, 1f, out from);
            Vector2D.Multiply(in from, physicsEnvironment.TurbulenceAffectPosition * fadeInPercent, out Vector2D noiseAccel);
            Vector2D.Add(particle->RenderPosition, noiseAccel, out particle->RenderPosition);
            float sizeScalar = physicsEnvironment.TurbulenceAffectSize * fadeInPercent;
            particle->RenderSizeX += from.X * sizeScalar;
            // Turbulence may shrink the rendered size, but never below zero.
            if (particle->RenderSizeX < 0f) particle->RenderSizeX = 0f;
            particle->RenderSizeY += from.Y * sizeScalar;
            if (particle->RenderSizeY < 0f) particle->RenderSizeY = 0f;
        }
        /// <summary>
        /// Go to the next key frame.
        /// </summary>
        /// <param name="random">The random number provider.</param>
        /// <param name="emitter">The emitter.</param>
        /// <param name="keyframes">The key frames.</param>
        /// <param name="particle">The particle.</param>
        /// <returns>Returns false if the particle is dead.</returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // When the particle already targets the last keyframe, it either dies or, with
            // Loopback, at least two keyframes and a positive lifetime, restarts from keyframe 0
            // with zero age.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which values change on the way to the
            // next one; cleared flags get a delta of 0, which holds the current value.
            var flags = currentKeyFrame.UpdateFlags;
            ++particle->KeyFrameIndex;
            float variance, currentTimeFactor, nextValue;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Each delta is the gap to the target value divided by the seconds left until the next
            // keyframe, so linear stepping lands on the target at that keyframe. For example, R
            // 0.2 toward 1.0, with 0.8 s left, gives a delta of 1.0 per second.
            currentTimeFactor = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                nextValue = nextKeyFrame.Color.R;
                particle->DeltaColorR = (nextValue + nextKeyFrame.ColorVariance.R * variance - particle->ColorR) * currentTimeFactor;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                nextValue = nextKeyFrame.Color.G;
                particle->DeltaColorG = (nextValue + nextKeyFrame.ColorVariance.G * variance - particle->ColorG) * currentTimeFactor;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                nextValue = nextKeyFrame.Color.B;
                particle->DeltaColorB = (nextValue + nextKeyFrame.ColorVariance.B * variance - particle->ColorB) * currentTimeFactor;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                nextValue = nextKeyFrame.Color.A;
                particle->DeltaColorA = (nextValue + nextKeyFrame.ColorVariance.A * variance - particle->ColorA) * currentTimeFactor;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - particle->SizeX) * currentTimeFactor;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * variance - particle->SizeY) * currentTimeFactor;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * variance - particle->Rotate) * currentTimeFactor;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }
            // The frame draw is taken whether or not the Frame flag is set, so the count of random
            // draws per call does not depend on that flag.
            variance = 1f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance - particle->Frame) * currentTimeFactor;
            }
            else
            {
                // Without the Frame flag the frame is not driven toward a target; it plays at a
                // freshly rolled emitter speed.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }
            return true;
        }
    }
}
