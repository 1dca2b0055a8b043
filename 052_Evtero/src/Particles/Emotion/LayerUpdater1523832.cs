/*
 * Advances one particle layer per frame: particles already alive in the layer's byte buffer are
 * aged, moved and removed, then each emitter context spawns new particles at a fixed time
 * interval. Update drives the work. InitParticle fills a new particle, and NextKeyFrame sets
 * per-second rates toward the next keyframe. ProcessLifeTime says whether the particle is still
 * before that keyframe, and StepParticle applies the rates plus radial and tangential
 * acceleration. All randomness comes from one XorshiftRandom, drawn in a fixed order, so that
 * sequence decides every particle's values. Only the red, blue and alpha channels are read or
 * written here.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Works on Particle1523784 records reached through pointers into layer.ParticlesData, and
    /// ParticleSize gives the byte size of one such record.
    /// </summary>
    public class LayerUpdater1523832 : LayerUpdater
    {
        #region Properties

        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle1523784); }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Fills the slot the caller passes. delta is a 0 to 1 fraction of the frame, from
        /// emitDelta * deltaInv in Update, and it places the particle along the emitter's path this
        /// frame. The rate fields are not written here and a reused slot may still hold an earlier
        /// particle's rates, so Update calls NextKeyFrame right after this.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1523784* particle, float delta)
        {
            Vector2D position2, position;
            ref Emitter emitter = ref layer.Emitter;
            // offset = 1 - 2r turns each draw into a symmetric factor. For example, r = 0.25 gives
            // 0.5, so a LifeTime of 2 with a LifeTimeVariance of 0.4 becomes 2.2 seconds. A fresh
            // draw is taken before each randomized value below.
            var offset = 1f - random.NextFloat() * 2f;

            // randomize lifetime
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * offset;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            // calculate emit position
            Vector2D tmp = Vector2D.Zero;

            // EmitPosition = Position + (PrevPosition - Position) * delta. A delta of 1 puts the
            // particle at PrevPosition and 0.375 puts it 37.5% of the way back, so particles
            // emitted in one frame are spread along the emitter's motion.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp);
            Vector2D.Multiply(in tmp, delta, out tmp);
            Vector2D.Add(in emitterContext.Position, in tmp, out particle->EmitPosition);

            // calculate position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            // Position is the offset from EmitPosition. It is built from the emitter function's
            // sample, plus uniform jitter within ±PositionVariance, plus the emitter's position
            // relative to origin.
            position2.X = random.NextFloat();
            position.X += (position2.X * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            position2.Y = random.NextFloat();
            position.Y += (position2.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform (A, B, C, D) is applied, so the offset is rotated and
            // scaled but not translated; placement in the world comes from EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // calculate render position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // calculate direction
            offset = 1f - random.NextFloat() * 2f;
            float a;
            // Angle and AngleVariance are in degrees. The unit vector passes through the same 2x2
            // transform, so the launch direction turns with the layer.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * offset), out a, out var s);
            particle->Direction.X = transform.A * a + transform.B * s;
            particle->Direction.Y = transform.C * a + transform.D * s;

            // calculate speed
            offset = 1f - random.NextFloat() * 2f;
            // Direction becomes a velocity in units per second here, because StepParticle adds
            // Direction * seconds to Position.
            var speed = emitter.Speed + emitter.SpeedVariance * offset;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // calculate radial acceleration
            offset = 1f - random.NextFloat() * 2f;
            // Both accelerations stay fixed for the particle's life. StepParticle applies them
            // along and across the particle's offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * offset;

            // calculate tangential acceleration
            offset = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * offset;

            // calculate initial color
            offset = 1f - random.NextFloat() * 2f;
            // The starting values come from keyframe 0, so KeyFrames must hold at least one entry.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * offset;

            offset = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * offset;

            offset = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * offset;

            // calculate initial size
            offset = 1f - random.NextFloat() * 2f;
            // Only the X size is kept. StepParticle copies it to RenderSizeX on every step.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * offset;

            // calculate initial rotate
            offset = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * offset;

        }

        #endregion

        #region LayerUpdater Methods

        /// <summary>
        /// frameTime is in milliseconds, so 16 ms becomes a delta of 0.016 s. Live particles are
        /// updated before emission, so each newborn particle is aged only by its leftover time and
        /// not also by the full frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float delta = frameTime * 0.001f;
            float deltaInv = 1f / delta;

            // update element timer
            layer.ElapsedTime += delta;
            // Pins ParticlesData so the Particle1523784 pointers stay valid. Every pointer access
            // must stay inside this block.
            fixed (byte* pParticles = layer.ParticlesData)
            {
                Particle1523784* particles = (Particle1523784*)pParticles;
                // A single context on the stack carries the layer's total elapsed time into every
                // StepParticle call this frame.
                PhysicsEnvironmentContext* pContext = stackalloc PhysicsEnvironmentContext[1];
                pContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, pContext);

                // update existing particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Returns true while the particle is still before the start of its target
                    // keyframe. In that case it only moves with its current rates.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(in layer.PhysicsEnvironment, pContext, &particles[i], delta);
                    }
                    else
                    {
                        // When no next keyframe exists, the particle is swap-removed: the last
                        // live particle is copied into slot i and the count drops, so the order is
                        // not kept. The i-- below makes the loop revisit slot i, which now holds a
                        // particle that has not yet been updated this frame.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The particle has a new target, so delta is taken back. The revisit
                            // of slot i adds it again without aging the particle twice. After a
                            // Loopback reset to 0, this makes ElapsedTime -delta, and the revisit
                            // returns it to 0.
                            particles[i].ElapsedTime -= delta;
                        }

                        i--;
                        continue;
                    }
                }

                // prepare emitter
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitters = layer.EmitterContexts;
                // The limit is clamped to Capacity, so new particles written at
                // particles[ParticlesCount] never push the count past Capacity.
                var particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particlesLimit > layer.Capacity)
                    particlesLimit = (uint)layer.Capacity;

                // emit new particles
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is the interval in seconds between two emissions, since each
                // particle subtracts it from emitDelta. A value of zero or less turns off emission
                // for every context.
                var emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int iEmitter = 0; iEmitter < layer.EmittersCount; iEmitter++)
                    {
                        ref EmitterContext emitter = ref emitters[iEmitter];
                        var elapsedTime = (emitter.ElapsedTime += delta);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;

                        // if no negative duration
                        if (emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
                            continue;

                        // if emitter time range specified
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            // Start and end are fractions of the context's LifeTime. For example,
                            // 0.25 and 0.75 with a LifeTime of 4 allow emission only while
                            // ElapsedTime is between 1 and 3 seconds.
                            var startEmissionTime = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
                            var endEmissionTime = emitterEnvironment.EndEmitTimePercent * emitter.LifeTime;
                            if (emitter.ElapsedTime < startEmissionTime || emitter.ElapsedTime > endEmissionTime)
                                continue;
                        }

                        // EmitCount carries time left over from earlier frames. For example,
                        // EmitCount 0.01 plus delta 0.016 with rate 0.01 gives 0.026. The first
                        // particle leaves 0.016 (fraction 1, born at PrevPosition), the second
                        // leaves 0.006 (fraction 0.375), and 0.006 is stored for the next frame.
                        var emitDelta = emitter.EmitCount + delta;
                        while (emitDelta >= emissionRate && layer.ParticlesCount < particlesLimit)
                        {
                            emitDelta -= emissionRate;
                            InitParticle(random, layer, ref emitter, in origin, in transform, &particles[layer.ParticlesCount], emitDelta * deltaInv);
                            // Moves the new particle's target to keyframe 1 and sets its rates
                            // before the leftover time is added.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The particle is aged by the leftover time. If that time passes a
                            // keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitDelta);
                            // Passing 0 only re-checks the particle's time against the newly
                            // chosen keyframe, so a large leftover can pass several short
                            // keyframes in one go.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // Only kept particles raise the count. A rejected slot is overwritten
                            // by the next emission.
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, pContext, &particles[layer.ParticlesCount], emitDelta);
                                layer.ParticlesCount++;
                            }
                        }

                        // If the particle limit stopped the loop, the backlog is cut below one
                        // interval. For example, 0.035 with rate 0.01 becomes 0.005, so emissions
                        // do not pile up while the layer is full.
                        if (emitDelta >= emissionRate)
                            emitDelta = emitDelta % emissionRate;
                        emitter.EmitCount = emitDelta;
                    }
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>Processes life time of the particle.</summary>
        protected unsafe bool ProcessLifeTime(Particle1523784* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // Compares against the start of the keyframe the particle is heading to, scaled by the
            // particle's own LifeTime. With a LifeTime of 2 and a StartTimePercent of 0.5, this
            // stays true until ElapsedTime reaches 1.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>Transforms physics parameters to current world transform and other context variables.</summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>Updates a particle.</summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1523784* particle, float timeInSeconds)
        {
            // Each value moves linearly by the per-second rate from NextKeyFrame, so it reaches
            // the keyframe's target when that keyframe's start time arrives.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D radialAcceleration = Vector2D.Zero;
            Vector2D normal = default;
            // A particle exactly on EmitPosition has no direction to push along, so it gets no
            // radial or tangential acceleration on this step.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // normalize
                Vector2D.Normalize(in particle->Position, out normal);
                // The tangent is the normal turned a quarter turn. TangentialAccel therefore
                // swirls the particle around EmitPosition, while RadialAccel pushes it outward, or
                // inward when negative.
                Vector2D tangent = new Vector2D(normal.Y, -normal.X);

                // compute the new position = the normalized position * the radial acc
                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;

                // compute the new position = the normalized position * the tangential acc
                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;

                // the velocity = the new radial position + the new tangential position
                radialAcceleration.X = normal.X + tangent.X;
                radialAcceleration.Y = normal.Y + tangent.Y;
            }
            // Velocity is updated before position, so this step's acceleration already affects
            // this step's movement.
            particle->Direction.X += radialAcceleration.X * timeInSeconds;
            particle->Direction.Y += radialAcceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>Updates key frame of a particle.</summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1523784* particle)
        {
            // At the last keyframe the particle dies unless Loopback restarts it at keyframe 0
            // with its time reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // keyframes.Length < 2 keeps a single-keyframe layer from looping, because the
                // restart would then read keyframes[1].
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left choose which values animate over the coming
            // span. Values that are not flagged get a zero rate and hold still.
            ParticlesFlags flags = current.UpdateFlags;
            particle->KeyFrameIndex++;

            float rand;
            float inv;
            float ColorRValue;
            float ColorBValue;
            float ColorAValue;
            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
            // inv is one over the seconds left until the next keyframe starts. With LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.2, inv is 1/0.8 = 1.25, so alpha going from 1
            // to 0 gets DeltaColorA -1.25 and reaches 0 after 0.8 seconds.
            inv = 1f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // assign items to move from current to next frame
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;

                ColorRValue = next.Color.R;
                // The target includes a fresh variance draw, so each particle aims at its own
                // value for this keyframe.
                particle->DeltaColorR = ((ColorRValue + next.ColorVariance.R * rand) - particle->ColorR) * inv;
            }
            else particle->DeltaColorR = 0f;
            // B
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;

                ColorBValue = next.Color.B;
                particle->DeltaColorB = ((ColorBValue + next.ColorVariance.B * rand) - particle->ColorB) * inv;
            }
            else particle->DeltaColorB = 0f;
            // A
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;

                ColorAValue = next.Color.A;
                particle->DeltaColorA = ((ColorAValue + next.ColorVariance.A * rand) - particle->ColorA) * inv;
            }
            else particle->DeltaColorA = 0f;
            // Size
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;

                particle->DeltaSizeX = ((next.Size.X + next.SizeVariance.X * rand) - particle->SizeX) * inv;
            }
            else particle->DeltaSizeX = 0f;
            // Rotate
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;

                particle->DeltaRotate = ((next.Rotate + next.RotateVariance * rand) - particle->Rotate) * inv;
            }
            else particle->DeltaRotate = 0f;

            return true;
        }

        #endregion
    }
}
