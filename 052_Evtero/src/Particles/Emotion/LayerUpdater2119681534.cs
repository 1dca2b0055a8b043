/*
 * Advances one particle layer by a frame of time given in milliseconds, working on particle
 * records stored back to back in the layer's ParticlesData byte buffer. Update ages each particle
 * against its current keyframe segment and steps its physics. A particle that passes its last
 * keyframe is removed and becomes an emitter context on the layer's death layer. Update then
 * places new particles, first from each emitter context's one-off burst count and then from its
 * continuous emission interval. InitParticle sets a new particle's starting state, NextKeyFrame
 * sets the per-second rates that carry it to the next keyframe, and StepParticle applies those
 * rates and the forces.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Update layers
    /// </summary>
    public class LayerUpdater2119681534 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the stride at which Update reads ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// delta is the fraction of the current frame that has passed since this particle was
        /// emitted, from 0 for the newest to near 1 for the oldest; it only moves EmitPosition back
        /// along the emitter's path. Each property draws its own random value in a fixed order, so
        /// reordering the draws changes every property a given seed produces.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D offset, position;
            ref var emitter = ref layer.Emitter;

            // 1 - 2r maps r from 0..1 onto 1..-1, so each variance is applied symmetrically around
            // its base value.
            float temp = 1 - random.NextFloat() * 2;


            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            Vector2D delta_position;
            // EmitPosition = Position + (PrevPosition - Position) * delta. For example, with
            // Position (10,0), PrevPosition (0,0) and delta 0.75, the particle starts at (2.5,0),
            // near where the emitter was earlier in the frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta_position);
            Vector2D.Multiply(in delta_position, delta, out delta_position);
            Vector2D.Add(in emitterContext.Position, in delta_position, out (*particle).EmitPosition);

            // The emitter function gives a shape-local offset, which is kept separate from
            // EmitPosition so that Position stays relative to the emit point.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            // Random jitter within ±PositionVariance on each axis, then the emitter's own offset
            // measured from origin.
            offset.X = random.NextFloat();
            position.X += (offset.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            offset.Y = random.NextFloat();
            position.Y += (offset.Y * 2 - 1) * emitter.PositionVariance.Y;
            // Next, the offset goes through the 2x2 matrix A B / C D, which has no translation, to
            // become Position. RenderPosition is then EmitPosition plus Position.
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * position.X + transform.B * position.Y;
            (*particle).Position.Y = transform.C * position.X + transform.D * position.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            temp = 1 - random.NextFloat() * 2;

            float x, y;
            // Angle is in degrees. The unit vector is put through the same matrix as the position,
            // so a rotated or mirrored layer also turns the launch direction.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * temp), out x, out y);

            (*particle).Direction.X = transform.A * x + transform.B * y;
            (*particle).Direction.Y = transform.C * x + transform.D * y;

            temp = 1 - random.NextFloat() * 2;

            // Speed scales the transformed direction. The emitter's inherited velocity is added
            // afterwards without the matrix.
            float speed = emitter.Speed + emitter.SpeedVariance * temp;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // RadialAccel and TangentialAccel are applied in StepParticle along and across the
            // particle's offset from its emit point.
            temp = 1 - random.NextFloat() * 2;

            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * temp;

            temp = 1 - random.NextFloat() * 2;

            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * temp;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;


            // Colour blends keyframe 0 with the emitter context's colour by ColorInheritance, then
            // adds variance. For example, R 1.0, context R 0.2 and inheritance 0.5 give 0.6 before
            // variance. Inheritance 0 uses only the keyframe and 1 uses only the context.
            temp = 1 - random.NextFloat() * 2;

            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * temp;

            temp = 1 - random.NextFloat() * 2;

            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * temp;

            temp = 1 - random.NextFloat() * 2;

            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * temp;

            temp = 1 - random.NextFloat() * 2;

            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * temp;

            // Only the X size is tracked. RenderSizeX mirrors SizeX and is what a death emitter
            // inherits.
            temp = 1 - random.NextFloat() * 2;

            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * temp;
            (*particle).RenderSizeX = (*particle).SizeX;

            temp = 1 - random.NextFloat() * 2;

            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * temp;


            temp = 1 - random.NextFloat() * 2;

            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * temp;

            // NextKeyFrame, which runs right after this, replaces FrameSpeed again.
            temp = 1 - random.NextFloat() * 2;

            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
        }

        /// <summary>
        /// Runs three phases in order: age and remove existing particles, place burst particles,
        /// and place interval particles. Removal comes first so that freed slots can take new
        /// particles in the same frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, and delta is in seconds.
            float delta = frameTime * 0.001f, invDelta = 1.0f / delta;

            layer.ElapsedTime += delta;

            // Pinning keeps the byte buffer from moving while raw pointers into it are in use.
            fixed (byte* ptr = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)ptr;

                var deathLayer = layer.DeathLayer;
                // The context lives on the stack only for this call and holds the gravity and wind
                // that each StepParticle call reads.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];

                (*physicsEnvironmentContext).ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // ParticlesCount shrinks during the loop, and i is sometimes stepped back, so the
                // bound is re-read on every pass.
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // True while the particle has not yet reached its target keyframe's time, so
                    // it just integrates for the full frame.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, delta);
                    }
                    else
                    {
                        // The target keyframe was reached. NextKeyFrame either starts the
                        // following segment or reports that the particle has ended.
                        bool removeParticle = !NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i);


                        if (removeParticle)
                        {

                            // The dying particle becomes an emitter on the death layer and passes
                            // on its rendered position, velocity, colour, size and lifetime.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();

                            emitterContext.Position = particles[i].RenderPosition;
                            // PrevPosition equal to Position means particles emitted from this
                            // context get no in-frame spread.
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;

                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;

                            emitterContext.Size.X = particles[i].RenderSizeX;

                            // The burst count is set whatever the probability roll gives, so the
                            // roll below only gates interval emission.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;


                            emitterContext.EmitCount = 0;

                            emitterContext.LifeTime = particles[i].LifeTime;

                            // float.MinValue stays negative after any realistic sum of frame
                            // times, so the emission loop skips this context for good.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            //Remove dead particle
                            --layer.ParticlesCount;
                            // Swap-remove: the last particle fills the slot in O(1), and the
                            // particle order is not kept.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back this frame's time so that the re-check at the same index,
                            // which adds delta again, measures against the new target keyframe.
                            particles[i].ElapsedTime -= delta;
                        }
                        // Re-runs index i. That is either the same particle in its next segment,
                        // possibly crossing several keyframes in one frame, or the particle just
                        // moved into this slot, which has not been processed yet.
                        --i;
                    }
                }

                // Warm up reading memory
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                // Prepare emotions
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity, so new particles are only written below
                // Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; ++i)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Burst particles are placed with delta 0 and start at keyframe 0. They are
                    // not stepped until the next Update.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0);

                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        ++layer.ParticlesCount;

                        --emitterContext.EmitParticleCount;
                    }
                }

                // Emit new emotions
                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds between emissions, not a count per second. Zero or
                // less turns interval emission off.
                float emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount;++i)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // Context time advances before the checks, so time spent outside the
                        // window still counts toward Duration and the window.
                        float dur = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (dur < 0)
                            continue;

                        // A Duration of -1 means the emitter never times out.
                        if (emitterEnvironment.Duration != -1 && dur > emitterEnvironment.Duration)
                            continue;

                        // The emission window is given as fractions of the context's LifeTime. The
                        // defaults of 0 and 1 skip the check.
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            float start, end;

                            start = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            end = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                                continue;
                        }

                        // EmitCount holds leftover seconds from the last frame, not a count. The
                        // context keeps the previous value while it is skipped.
                        float elapsedEmitTime = emitterContext.EmitCount + delta;
                        while (elapsedEmitTime >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            elapsedEmitTime -= emissionRate;

                            // Each particle is emitted elapsedEmitTime seconds before the frame's
                            // end. For example, with delta 0.016, rate 0.005 and leftover 0.003,
                            // the total is 0.019, and the particles get fractions 0.875, 0.5625
                            // and 0.25, leaving 0.004.
                            InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, elapsedEmitTime * invDelta);

                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, elapsedEmitTime);
                            // Aging by the leftover time can cross keyframes. The loop advances
                            // segments with a zero-time re-check until the particle is inside a
                            // segment or NextKeyFrame ends it.
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                // The particle is stepped by its own age so that it matches
                                // particles emitted in earlier frames. If it is not kept, it is
                                // not counted, and its slot is overwritten by the next emission.
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, elapsedEmitTime);
                                ++layer.ParticlesCount;
                            }
                        }
                        // Reached only when the particle limit stopped the loop. The modulo drops
                        // the backlog to under one interval, so it does not come out as one large
                        // burst later.
                        if (elapsedEmitTime >= emissionRate)
                        {
                            elapsedEmitTime %= emissionRate;
                        }
                        emitterContext.EmitCount = elapsedEmitTime;
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex already points at the target keyframe, because NextKeyFrame advances it.
        /// For example, LifeTime 2 and a target StartTimePercent of 0.5 keep the segment going
        /// until ElapsedTime reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled by the layer scale once per Update, and every particle step
        /// then uses the same values.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(scale, environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Applies the keyframe rates linearly, then does a semi-implicit Euler step: velocity is
        /// updated from the summed acceleration first, and position then moves by the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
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
            // Radial and tangential terms need a direction from the emit point. A particle sitting
            // exactly on it has none, and normalizing a zero vector is skipped.
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D normalized;
                Vector2D.Normalize((*particle).Position, out normalized);
                // The perpendicular (y, -x) is used for tangential acceleration, so a positive
                // TangentialAccel turns the particle one way around its emit point.
                Vector2D radial = new Vector2D(normalized.Y, -normalized.X);

                normalized.X *= (*particle).RadialAccel;
                normalized.Y *= (*particle).RadialAccel;

                radial.X *= (*particle).TangentialAccel;
                radial.Y *= (*particle).TangentialAccel;

                acceleration.X = normalized.X + radial.X;
                acceleration.Y = normalized.Y + radial.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magnetic;
            // A spring-like pull toward MagneticPoint that grows with the distance from the
            // particle's unblended position.
            magnetic.X = ((physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce);
            magnetic.Y = ((physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce);
            Vector2D.Add(acceleration, magnetic, out acceleration);

            Vector2D airResistance;
            // Linear drag against the current velocity. Wind, added to position afterwards,
            // bypasses velocity, so drag never slows it and it does not build up.
            airResistance.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(acceleration, airResistance, out acceleration);

            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += context->Wind.X * timeInSeconds;
            (*particle).Position.Y += context->Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // From here on, only RenderPosition changes, so blending and the curve below shift
            // where the particle is drawn without feeding back into the physics.
            float t = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, t, out (*particle).RenderPosition);

            // t runs from 0 to 1 over the lifetime. The Bezier point is added as an offset on top
            // of the blended position.
            t = (*particle).ElapsedTime / (*particle).LifeTime;
            Vector2D postion;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, t, out postion);
            Vector2D.Add((*particle).RenderPosition, postion, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Leaves the current keyframe and sets per-second rates so that linear stepping reaches
        /// the next keyframe's values, plus variance, exactly at its start time. Returns false only
        /// when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // At or past the last key frame, a particle either dies (returns false) or, with
            // Loopback, restarts from key frame 0 and elapsed time 0. A particle with no lifetime
            // dies even with Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
                    return false;
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }
            ref KeyFrame2 keyframe = ref keyframes[(*particle).KeyFrameIndex];
            // The flags come from the keyframe being left, and they choose which properties change
            // during the segment that follows.
            ParticlesFlags flags = keyframe.UpdateFlags;
            ++(*particle).KeyFrameIndex;

            float temp, rate;

            ref KeyFrame2 nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];

            // rate is 1 divided by the seconds left until the target keyframe. For example,
            // LifeTime 4, StartTimePercent 0.5 and ElapsedTime 1.5 give rate 2, so ColorA moving
            // from 1 to 0 gets a delta of -2 per second.
            rate = 1.0f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            // With a flag cleared, the delta is 0 and the property holds its value for the whole
            // segment.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                float color = nextKeyFrame.Color.R;
                (*particle).DeltaColorR = ((color + nextKeyFrame.ColorVariance.R * temp) - (*particle).ColorR) * rate;
            }
            else
            {
                (*particle).DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                float color = nextKeyFrame.Color.G;
                (*particle).DeltaColorG = ((color + nextKeyFrame.ColorVariance.G * temp) - (*particle).ColorG) * rate;
            }
            else
            {
                (*particle).DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                float color = nextKeyFrame.Color.B;
                (*particle).DeltaColorB = ((color + nextKeyFrame.ColorVariance.B * temp) - (*particle).ColorB) * rate;
            }
            else
            {
                (*particle).DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                float color = nextKeyFrame.Color.A;
                (*particle).DeltaColorA = ((color + nextKeyFrame.ColorVariance.A * temp) - (*particle).ColorA) * rate;
            }
            else
            {
                (*particle).DeltaColorA = 0;
            }

            // Same as colour, for the X size only.
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                (*particle).DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * temp) - (*particle).SizeX) * rate;
            }
            else
            {
                (*particle).DeltaSizeX = 0;
            }

            // Same as colour, for rotation.
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                (*particle).DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * temp) - (*particle).Rotate) * rate;
            }
            else
            {
                (*particle).DeltaRotate = 0;
            }

            // This value is drawn even when the Frame flag is off, so the number of random draws
            // per call does not depend on the flags.
            temp = 1 - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * temp) - (*particle).Frame) * rate;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
            }

            // Reaching here means the particle has a valid target keyframe and continues.
            return true;
        }
    }
}
