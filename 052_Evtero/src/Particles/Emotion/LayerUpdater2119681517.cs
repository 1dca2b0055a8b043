/*
 * Advances one particle layer per frame and spawns its new particles, keeping fixed-size
 * Particle5750856 structs in the layer's byte buffer and working on them through pointers. Each
 * live particle owns the emitter context at the same index in BirthLayer, and Update refreshes
 * that context from the particle's position, direction, color and size so that layer can emit from
 * it. A particle moves between keyframes in four steps. InitParticle seeds it from keyframe 0,
 * NextKeyFrame sets per-second deltas toward the next keyframe, ProcessLifeTime ages it and
 * reports whether that keyframe is still ahead, and StepParticle applies the deltas and physics.
 * Update handles live and ending particles, then burst emission, then rate emission, in that
 * order.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2119681517 : LayerUpdater
    {
        /// <summary>
        /// The byte size of one particle; it has to match the stride Update uses when it casts
        /// ParticlesData to a Particle5750856 pointer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Fills one particle slot from the emitter settings, keyframe 0 and the parent context.
        /// delta picks where along the parent's last move the particle is born: EmitPosition is
        /// Position plus (PrevPosition minus Position) times delta, so 0 gives Position and 1 gives
        /// PrevPosition. Callers follow with NextKeyFrame, which sets the per-second deltas that
        /// are not assigned here.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer,
          ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
          Particle5750856 *particle, float delta)
        {
            Vector2D jitter;
            Vector2D offset;
            ref Emitter emitter = ref layer.Emitter;
            // Maps NextFloat's value v to 1 - 2v, a signed factor: a v of 0 gives +1, 0.5 gives 0
            // and 1 gives -1. Every randomized property below is its base plus its variance times
            // such a factor, each with a fresh draw.
            float variance = 1f - random.NextFloat() * 2f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;
            // Example with delta 0.25: Position (10,0) and PrevPosition (6,0) give a trail of
            // (-4,0), scaled to (-1,0), so the particle is born at (9,0).
            Vector2D trail = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position,
              out trail);
            Vector2D.Multiply(in trail, delta, out trail);
            Vector2D.Add(in emitterContext.Position, in trail, out (*particle).EmitPosition);
            // The emitter shape gives an offset relative to the emitter. Random jitter of up to
            // PositionVariance per axis and the emitter's position relative to origin are added
            // next, all before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out offset);
            jitter.X = random.NextFloat();
            offset.X += (jitter.X * 2f - 1f) * emitter.PositionVariance.X;
            offset.X += emitter.EmitterPosition.X - origin.X;
            jitter.Y = random.NextFloat();
            offset.Y += (jitter.Y * 2f - 1f) * emitter.PositionVariance.Y;
            offset.Y += emitter.EmitterPosition.Y - origin.Y;
            (*particle).Position.X = transform.A * offset.X + transform.B * offset.Y;
            (*particle).Position.Y = transform.C * offset.X + transform.D * offset.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            // Position above is the offset mapped through the 2x2 matrix (A B over C D) and is
            // rendered relative to EmitPosition. The direction instead takes the untransformed
            // offset shifted by DirectionOrigin, normalizes it and only then transforms it; offset
            // (3,4) with a zero DirectionOrigin becomes (0.6,0.8).
            offset.X += emitter.DirectionOrigin.X;
            offset.Y += emitter.DirectionOrigin.Y;
            // A zero vector is left as zero, so the particle gets no velocity from Speed and only
            // the inherited part added below moves it.
            if (offset.X != 0f || offset.Y != 0f)
                Vector2D.Normalize(in offset, out offset);
            (*particle).Direction.X = transform.A * offset.X + transform.B * offset.Y;
            (*particle).Direction.Y = transform.C * offset.X + transform.D * offset.Y;
            // The unit direction is scaled by a randomized speed, so from here on Direction holds
            // a velocity, not a unit vector.
            variance = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;
            // Radial and tangential accelerations are stored per particle for StepParticle. After
            // them, the parent's Direction times SpeedInheritance is added, so a particle carries
            // that fraction of its parent's velocity.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).TangentialAccel = emitter.TangentialAccel +
              emitter.TangentialAccelVariance * variance;
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Each color channel blends keyframe 0 with the parent color by ColorInheritance, then
            // adds variance: an R of 1, a parent R of 0 and an inheritance of 0.25 give 0.75, then
            // plus or minus up to ColorVariance.R.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) +
              emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) +
              emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) +
              emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) +
              emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
            // Only the X size is kept; RenderSizeX starts equal to SizeX, and StepParticle keeps
            // the two in step.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) +
              emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            (*particle).RenderSizeX = (*particle).SizeX;
            // Rotation and frame start at keyframe 0's values, each with its own variance.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate +
              layer.KeyFrames[0].RotateVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).Frame = layer.KeyFrames[0].Frame +
              layer.KeyFrames[0].FrameVariance * variance;
            // NextKeyFrame overwrites FrameSpeed whenever it gets past its first check, so this
            // value lasts only for a particle that call ends at once.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime is in milliseconds. origin and transform only place new particles, while scale
        /// only adjusts gravity and wind.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random,
          in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // For example, a frameTime of 16 gives 0.016 seconds.
            float deltaSeconds = frameTime * 0.001f;
            KeyFrame2[] keyFrames = layer.KeyFrames;
            ref PhysicsEnvironment physicsEnvironment = ref layer.PhysicsEnvironment;
            ref Emitter emitter = ref layer.Emitter;
            ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
            Layer birthLayer = layer.BirthLayer;
            // Turns leftover emission time into the delta fraction that InitParticle expects.
            float inverseDelta = 1f / deltaSeconds;
            // The layer's total age is what the physics context receives.
            layer.ElapsedTime += deltaSeconds;
            // Pinning the buffer keeps every particle pointer valid until the block ends. New
            // particles are written just past the live ones, at index ParticlesCount.
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                Particle5750856 *particles = (Particle5750856 *) pParticlesData;
                PhysicsEnvironmentContext physicsEnvironmentContext;
                physicsEnvironmentContext.ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are scaled once per frame into the context, leaving the
                // environment unchanged.
                this.TransformPhysicsParameters(in physicsEnvironment, in scale,
                  &physicsEnvironmentContext);
                // ParticlesCount shrinks during this loop when particles end, so the bound is
                // reread on each pass.
                for (int index = 0; index < layer.ParticlesCount; ++index)
                {
                    // True while the particle is still before the start time of the keyframe it is
                    // heading toward; in that case it is only stepped.
                    if (this.ProcessLifeTime(&particles[index], keyFrames, deltaSeconds))
                    {
                        this.StepParticle(in physicsEnvironment,
                          &physicsEnvironmentContext, &particles[index], deltaSeconds);
                    }
                    else
                    {
                        // The particle has reached its target keyframe. If no further keyframe is
                        // available, the particle is removed by moving the last live particle into
                        // its slot. BirthLayer.RemoveEmitter gets the same index, because the code
                        // below pairs particles and contexts by index.
                        if (!this.NextKeyFrame(random, in emitter, keyFrames, &particles[index]))
                        {
                            birthLayer.RemoveEmitter(index);
                            --layer.ParticlesCount;
                            particles[index] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The age added on this pass is taken back, because the slot is
                            // processed again and ProcessLifeTime adds deltaSeconds once more.
                            // Example: LifeTime 2, target StartTimePercent 0.5, age 0.99 and a
                            // delta of 0.02 give 1.01, which is past 1.0. After the keyframe
                            // advances, the age returns to 0.99, and the retry adds 0.02 against
                            // the new boundary.
                            particles[index].ElapsedTime -= deltaSeconds;
                        }
                        // Revisits the same slot. It now holds either the moved-in last particle,
                        // not yet updated this frame, or the same particle with its new keyframe.
                        --index;
                        continue;
                    }

                    // Copies the particle's state into its child context. PrevPosition keeps last
                    // frame's position, so the birth layer can place children along the move.
                    ref EmitterContext birthContext = ref birthLayer.EmitterContexts[index];
                    birthContext.PrevPosition = birthContext.Position;
                    birthContext.Position = particles[index].RenderPosition;
                    birthContext.Direction = particles[index].Direction;
                    birthContext.Color.R = particles[index].ColorR;
                    birthContext.Color.G = particles[index].ColorG;
                    birthContext.Color.B = particles[index].ColorB;
                    birthContext.Color.A = particles[index].ColorA;
                    birthContext.Size.X = particles[index].RenderSizeX;
                }

                // Prepare runs once before any Emit call this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // New particles are written at index ParticlesCount, so the limit is clamped to
                // Capacity to keep writes inside the buffer.
                uint particleLimit = (uint) emitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                // Burst emission: each context spawns its pending EmitParticleCount at once, with
                // delta 0, at its current position and without a step. Any count the limit blocks
                // stays pending for a later frame.
                for (int index1 = 0; index1 < layer.EmittersCount; ++index1)
                {
                    ref EmitterContext context = ref emitterContexts[index1];
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        this.InitParticle(random, layer, ref context, in origin, in transform,
                          &particles[layer.ParticlesCount], 0.0f);
                        // Sets the first deltas. Its result is not checked, so the particle is
                        // kept even when this call returns false.
                        this.NextKeyFrame(random, in emitter, keyFrames, &particles[layer.ParticlesCount]);
                        ref EmitterContext birthContext = ref birthLayer.AddEmitter();
                        birthContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        // Both positions are set to the same point, so the child context has no
                        // move to spread its own births over on its first frame.
                        birthContext.PrevPosition = birthContext.Position;
                        birthContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        // Every new child context starts with the birth layer's initial burst
                        // count, an empty emission accumulator and the particle's lifetime, which
                        // is the LifeTime that emission windows are measured against.
                        birthContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthContext.EmitCount = 0.0f;
                        birthContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // A NextFloat at or below EmitProbability starts the context's age at 0;
                        // any other value makes float.MinValue its starting age.
                        birthContext.ElapsedTime = random.NextFloat() <=
                          birthLayer.EmitterEnvironment.EmitProbability
                            ? 0.0f
                            : float.MinValue;
                        // The count is raised only after the slot is filled, so
                        // particles[layer.ParticlesCount] names the new particle throughout.
                        ++layer.ParticlesCount;
                        --context.EmitParticleCount;
                    }
                }

                // EmissionRate is an interval in seconds per particle: time accumulates in
                // EmitCount, and each whole interval spawns one particle.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int index2 = 0; index2 < layer.EmittersCount; ++index2)
                    {
                        ref EmitterContext context = ref emitterContexts[index2];
                        // The context's age advances here even when the checks below skip it.
                        float elapsed = context.ElapsedTime += deltaSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsed < 0) continue;
                        // A Duration of -1 lets the context emit for as long as it lives.
                        if (emitterEnvironment.Duration == -1f || elapsed <= emitterEnvironment.Duration)
                        {
                            // The window is given as fractions of the context's LifeTime and is
                            // checked only when it differs from the full 0 to 1 range. With a
                            // LifeTime of 2 and fractions of 0.25 and 0.5, emission runs from 0.5
                            // to 1.0 seconds. Skipped contexts keep their EmitCount unchanged.
                            if (emitterEnvironment.StartEmitTimePercent != 0f ||
                              emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float emitStart = emitterEnvironment.StartEmitTimePercent * context.LifeTime;
                                float emitEnd = emitterEnvironment.EndEmitTimePercent * context.LifeTime;
                                if (context.ElapsedTime < emitStart ||
                                  context.ElapsedTime > emitEnd)
                                    continue;
                            }

                            // Example: a rate of 0.01, an EmitCount of 0.004 and a delta of 0.016
                            // give 0.02, so two particles spawn, with leftovers of 0.01 and 0. The
                            // first is aged 0.01 and is born 0.625 of the way back toward
                            // PrevPosition.
                            float emitTime = context.EmitCount + deltaSeconds;
                            while (emitTime >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitTime -= emissionRate;
                                this.InitParticle(random, layer, ref context, in origin, in transform,
                                  &particles[layer.ParticlesCount], emitTime * inverseDelta);
                                this.NextKeyFrame(random, in emitter, keyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = this.ProcessLifeTime(&particles[layer.ParticlesCount], keyFrames, emitTime);
                                while (!kept && this.NextKeyFrame(random, in emitter, keyFrames, &particles[layer.ParticlesCount]))
                                    kept = this.ProcessLifeTime(&particles[layer.ParticlesCount], keyFrames, 0);
                                // A particle that ended is not counted, so the next spawn reuses
                                // its slot, though its interval has already been used up.
                                if (kept)
                                {
                                    ref EmitterContext birthContext = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the step and Position after it,
                                    // so the child context's move covers the leftover time.
                                    birthContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    this.StepParticle(in physicsEnvironment, &physicsEnvironmentContext, &particles[layer.ParticlesCount], emitTime);
                                    birthContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthContext.Direction = particles[layer.ParticlesCount].Direction;
                                    birthContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    birthContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The child's emission accumulator starts at the leftover time
                                    // minus this frame's delta.
                                    birthContext.EmitCount = emitTime - deltaSeconds;
                                    birthContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthContext.ElapsedTime =
                                      random.NextFloat() <=
                                      birthLayer.EmitterEnvironment.EmitProbability
                                        ? 0.0f
                                        : float.MinValue;
                                    ++layer.ParticlesCount;
                                }
                            }

                            // When the particle limit ends the loop early, whole intervals still
                            // owed are dropped: 0.035 with a rate of 0.01 keeps 0.005, so blocked
                            // particles do not burst out later.
                            if (emitTime >= emissionRate)
                                emitTime %= emissionRate;
                            context.EmitCount = emitTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before its target keyframe, which
        /// starts at StartTimePercent times LifeTime: 0.25 of a 2-second life is 0.5 seconds. The
        /// target is the keyframe at KeyFrameIndex, which NextKeyFrame has already advanced.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856 *particle,
          KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex]
              .StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Writes the scaled gravity and wind into the frame's context, so StepParticle uses the
        /// scaled values while the environment keeps its own.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(
          in PhysicsEnvironment environment, in Vector2D scale,
          PhysicsEnvironmentContext *context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds with explicit Euler steps. Keyframe deltas move
        /// color, size, rotation and frame linearly, then the accelerations change Direction before
        /// Direction moves Position. Position is relative to EmitPosition, and blend and curve
        /// shape only RenderPosition, so they never feed back into the physics.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
          PhysicsEnvironmentContext *context, Particle5750856 *particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
            Vector2D acceleration = Vector2D.Zero;
            // Radial and tangential accelerations point along and across the particle's offset
            // from its emit point, so a particle sitting exactly at that point gets neither.
            if ((*particle).Position.X != 0f ||
              (*particle).Position.Y != 0f)
            {
                Vector2D radial = default;
                Vector2D.Normalize(in (*particle).Position, out radial);
                // Turns the unit radial vector a quarter turn: (1,0) gives (0,-1).
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= (*particle).RadialAccel;
                radial.Y *= (*particle).RadialAccel;
                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;
                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }

            // Gravity comes in through the context and so carries this frame's scale.
            acceleration.X += (*context).Gravity.X;
            acceleration.Y += (*context).Gravity.Y;
            Vector2D magnetic;
            // The magnetic pull grows with the distance from the particle's absolute position,
            // EmitPosition plus Position, to MagneticPoint.
            magnetic.X = (physicsEnvironment.MagneticPoint.X -
              (*particle).EmitPosition.X - (*particle).Position.X) *
              physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y -
              (*particle).EmitPosition.Y - (*particle).Position.Y) *
              physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magnetic, out acceleration);
            Vector2D drag;
            // Drag opposes the current velocity in proportion to AirResistance.
            drag.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            drag.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            // Wind is later added straight to Position rather than to Direction, so it shifts the
            // particle without building up speed.
            Vector2D.Add(in acceleration, in drag, out acceleration);
            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            // The render position is pulled toward BlendPosition by the particle's age fraction
            // times BlendAlphaMultiplier: an age of 1 in a 4-second life with a multiplier of 2
            // gives 0.5.
            float blendAlpha = (*particle).ElapsedTime / (*particle).LifeTime *
                           physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha,
              out (*particle).RenderPosition);
            // A cubic Bezier through the four environment points, sampled at the age fraction, is
            // added on top as an offset.
            float curveAlpha = (*particle).ElapsedTime / (*particle).LifeTime;
            Vector2D curveOffset = default;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint,
              in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2,
              in physicsEnvironment.EndPoint, curveAlpha, out curveOffset);
            Vector2D.Add(in (*particle).RenderPosition, in curveOffset,
              out (*particle).RenderPosition);
        }

        /// <summary>
        /// Sets per-second deltas so each flagged property reaches the next keyframe's value, plus
        /// its own variance, when the age reaches that keyframe's start time. Returns false when
        /// the particle has no keyframe left to head for.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter,
          KeyFrame2[] keyframes, Particle5750856 *particle)
        {
            // At the last keyframe there is nothing to interpolate toward. Loopback restarts from
            // keyframe 0 with age 0; otherwise the method returns false. A particle with no
            // lifetime ends even with Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // With fewer than two keyframes there is no keyframe 1 to head for after a
                // restart, so the particle ends.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                    return false;
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }

            // The flags come from the keyframe being left, not the one reached. Unflagged
            // properties get a delta of 0 and hold their value.
            ref KeyFrame2 current = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags updateFlags = current.UpdateFlags;
            ++(*particle).KeyFrameIndex;
            ref KeyFrame2 next = ref keyframes[(*particle).KeyFrameIndex];
            // Example: LifeTime 2, a next StartTimePercent of 0.5 and an age of 0.2 leave 0.8
            // seconds, so inverseDuration is 1.25. A ColorR of 0.2 heading for 1.0 gets a delta of
            // 1.0 per second and arrives at 1.0 seconds.
            float inverseDuration = 1f / (next.StartTimePercent *
              (*particle).LifeTime - (*particle).ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != ParticlesFlags.None)
            {
                // A variance draw happens only when the channel is flagged, so the flags decide
                // how many random values a call uses.
                float variance = 1f - random.NextFloat() * 2f;
                float colorR = next.Color.R;
                (*particle).DeltaColorR =
                  (colorR + next.ColorVariance.R * variance - (*particle).ColorR) * inverseDuration;
            }
            else
                (*particle).DeltaColorR = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorG) != ParticlesFlags.None)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float colorG = next.Color.G;
                (*particle).DeltaColorG =
                  (colorG + next.ColorVariance.G * variance - (*particle).ColorG) * inverseDuration;
            }
            else
                (*particle).DeltaColorG = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorB) != ParticlesFlags.None)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float colorB = next.Color.B;
                (*particle).DeltaColorB =
                  (colorB + next.ColorVariance.B * variance - (*particle).ColorB) * inverseDuration;
            }
            else
                (*particle).DeltaColorB = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorA) != ParticlesFlags.None)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float colorA = next.Color.A;
                (*particle).DeltaColorA =
                  (colorA + next.ColorVariance.A * variance - (*particle).ColorA) * inverseDuration;
            }
            else
                (*particle).DeltaColorA = 0.0f;

            if ((updateFlags & ParticlesFlags.SizeX) != ParticlesFlags.None)
            {
                float variance = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeX =
                  (next.Size.X + next.SizeVariance.X * variance - (*particle).SizeX) * inverseDuration;
            }
            else
                (*particle).DeltaSizeX = 0.0f;

            if ((updateFlags & ParticlesFlags.Rotate) != ParticlesFlags.None)
            {
                float variance = 1f - random.NextFloat() * 2f;
                (*particle).DeltaRotate =
                  (next.Rotate + next.RotateVariance * variance - (*particle).Rotate) * inverseDuration;
            }
            else
                (*particle).DeltaRotate = 0.0f;

            // This draw happens whatever the Frame flag says, since both branches use it.
            float frameVariance = 1f - random.NextFloat() * 2f;
            // With the flag, FrameSpeed is set so the frame reaches the next keyframe's value in
            // time; without it, the emitter's randomized frame speed applies.
            if ((updateFlags & ParticlesFlags.Frame) != ParticlesFlags.None)
                (*particle).FrameSpeed = (next.Frame +
                  next.FrameVariance * frameVariance - (*particle).Frame) * inverseDuration;
            else
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * frameVariance;
            return true;
        }
    }
}
