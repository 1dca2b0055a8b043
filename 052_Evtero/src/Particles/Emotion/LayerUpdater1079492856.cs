/*
 * Advances a particle layer each frame using Particle5750856 records packed into the layer's byte
 * buffer, with keyframed color, size, rotation and frame. Update ages each live particle with
 * ProcessLifeTime and moves it with StepParticle while its target keyframe is still ahead. Once
 * the target is reached, NextKeyFrame supplies a new one, and the particle is swap-removed when no
 * keyframe remains. Update then spawns new particles at each emitter context's rate through
 * InitParticle, NextKeyFrame and a first partial step. All helpers draw from one XorshiftRandom,
 * so their draw order fixes the generated values.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Keeps no fields; all the state it updates lives in the Layer and its emitter contexts.
    /// </summary>
    public class LayerUpdater1079492856 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle5750856, the layout that Update reads ParticlesData as.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Spawns one particle. delta is the 0..1 fraction stepping back from the context's
        /// Position toward PrevPosition. The particle starts at keyframe index 0 and age 0 with no
        /// deltas set, so NextKeyFrame must run before StepParticle.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin,
            in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D temp;
            // 1 - 2*draw gives a factor from +1 to -1, making each property its base plus or minus
            // up to its variance.
            var preTeleport = 1f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * preTeleport;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D origPos = default;
            // Interpolates the emit point along the emitter's movement this frame; delta 0.5
            // places it halfway between Position and PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out origPos);
            Vector2D.Multiply(in origPos, delta, out origPos);
            Vector2D.Add(in emitterContext.Position, in origPos, out particle->EmitPosition);

            Vector2D position;
            // The shape offset comes from the emitter's function, is jittered by PositionVariance,
            // and is shifted by EmitterPosition minus origin.
            emitter.Function.Function(random, emitter, out position);

            temp.X = random.NextFloat();
            position.X += ((temp.X * 2) - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            temp.Y = random.NextFloat();
            position.Y += ((temp.Y * 2) - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies only the 2x2 part of transform, because Position stays an offset from
            // EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            preTeleport = 1f - random.NextFloat() * 2;
            // Angle is in degrees; the direction is transformed like the position and then scaled
            // by speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * preTeleport), out float adx, out float ady);
            particle->Direction.X = transform.A * adx + transform.B * ady;
            particle->Direction.Y = transform.C * adx + transform.D * ady;

            preTeleport = 1f - random.NextFloat() * 2;
            var speed = emitter.Speed + emitter.SpeedVariance * preTeleport;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            preTeleport = 1f - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * preTeleport;
            preTeleport = 1f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * preTeleport;

            preTeleport = 1f - random.NextFloat() * 2;
            // Colors and size start at keyframe 0's values plus variance, with no inheritance from
            // the context.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * preTeleport;
            preTeleport = 1f - random.NextFloat() * 2;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * preTeleport;
            preTeleport = 1f - random.NextFloat() * 2;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * preTeleport;
            preTeleport = 1f - random.NextFloat() * 2;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * preTeleport;

            preTeleport = 1f - random.NextFloat() * 2;
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * preTeleport;

            preTeleport = 1f - random.NextFloat() * 2;
            // Rotate starts at keyframe 0's value and is later driven by DeltaRotate in
            // StepParticle.
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * preTeleport;

            preTeleport = 1f - random.NextFloat() * 2;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * preTeleport;

            preTeleport = 1f - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * preTeleport;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, float frameTime)
        {
            // Converts the millisecond frame time to seconds; oneSecond turns leftover emission
            // time into the frame fraction InitParticle expects.
            var updateTime = frameTime * 0.001f;
            float oneSecond = 1f / updateTime;

            // Pinning keeps the buffer fixed while it is accessed through raw pointers.
            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle5750856*)data;
                var description = layer.Emitter;
                var emitsContexts = layer.EmitterContexts;
                float teleportSeconds;
                uint particleLimit;

                // The i-- re-runs the same index after a removal, to process the swapped-in
                // particle, or after a keyframe change, to check the new target. The index
                // therefore advances only after a StepParticle.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], description.KeyFrames, updateTime))
                    {
                        StepParticle(description, &particles[i], updateTime);
                        continue;
                    }
                    // No keyframe is left, so the last particle is swapped into this slot and the
                    // count shrinks; particle order is not kept.
                    if (!NextKeyFrame(random, description, &particles[i]))
                    {
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Takes back this frame's time so the re-run adds it only once against the
                        // new target.
                        particles[i].ElapsedTime -= updateTime;
                    }
                    i--;
                }

                // Caps emission at the smaller of ParticleLimit and the buffer's Capacity.
                particleLimit = (uint)description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // emit the particles
                teleportSeconds = description.EmissionRate;
                // EmissionRate acts as seconds per particle; non-positive values disable emission.
                if (teleportSeconds > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitsContext = ref emitsContexts[i];
                        float delta;

                        emitsContext.ElapsedTime += updateTime;

                        // Duration -1 means no time limit; the context clock advances every frame
                        // either way.
                        if (description.Duration == -1 || emitsContext.ElapsedTime <= description.Duration)
                        {
                            float emitTimeStart = description.StartEmitTimePercent * emitsContext.LifeTime;
                            float emitTimeEnd = description.EndEmitTimePercent * emitsContext.LifeTime;

                            // The window runs from StartEmitTimePercent to EndEmitTimePercent of
                            // the context's LifeTime; for example, 0.1 to 0.5 of 4 s is 0.4 s to 2
                            // s.
                            if (emitsContext.ElapsedTime >= emitTimeStart && emitsContext.ElapsedTime < emitTimeEnd)
                            {
                                // EmitCount holds unspent time from earlier frames. With interval
                                // 0.05, carry 0.02 and a 40 ms frame, delta is 0.06, so one
                                // particle is emitted and 0.01 is left over.
                                delta = emitsContext.EmitCount + updateTime;
                                while (delta >= teleportSeconds && layer.ParticlesCount < particleLimit)
                                {
                                    delta -= teleportSeconds;
                                    // In that example the particle was due 0.01 s ago, and 0.01 *
                                    // 25 (oneSecond for 40 ms) puts it 0.25 of the way back along
                                    // the emitter's movement.
                                    InitParticle(random, description, ref emitsContext, origin, transform, &particles[layer.ParticlesCount], delta * oneSecond);
                                    NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
                                    // The particle is aged by delta and kept only if it is still
                                    // before its target keyframe; otherwise the next spawn reuses
                                    // the slot.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], description.KeyFrames, delta))
                                    {
                                        StepParticle(description, &particles[layer.ParticlesCount], delta);
                                        layer.ParticlesCount++;
                                    }
                                }
                                // Runs only when the cap stopped the loop; the backlog shrinks to
                                // under one interval instead of being emitted all at once in later
                                // frames.
                                if (delta >= teleportSeconds)
                                {
                                    delta %= teleportSeconds;
                                }
                                // Carries the leftover time, under one interval, into the next
                                // frame.
                                emitsContext.EmitCount = delta;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the age and returns true while the age is before the start of
        /// KeyFrames[KeyFrameIndex], which NextKeyFrame has already set to the target keyframe.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Advances a particle by timeInSeconds. Color, size and rotation move by their per-second
        /// deltas, and then radial, tangential and gravity acceleration drive an explicit Euler
        /// step.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            // DeltaRotate is a per-second rate set by NextKeyFrame so the rotation reaches its
            // target on time.
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            Vector2D accelerationRadial = default;

            // Process Radial, Tangential Accel
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // Radial acceleration points along the offset from EmitPosition, and tangential
                // along that direction rotated by -90 degrees. The step is skipped at zero offset,
                // which has no direction.
                Vector2D.Normalize(in particle->Position, out accelerationRadial);
                var normTemp = new Vector2D(accelerationRadial.Y, -accelerationRadial.X);
                accelerationRadial.X *= particle->RadialAccel;
                accelerationRadial.Y *= particle->RadialAccel;
                normTemp.X *= particle->TangentialAccel;
                normTemp.Y *= particle->TangentialAccel;
                acceleration.X = accelerationRadial.X + normTemp.X;
                acceleration.Y = accelerationRadial.Y + normTemp.Y;
            }

            // Process Gravity
            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;

            // Velocity is updated before position, so the position moves with this step's
            // velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // RenderPosition is always rebuilt from EmitPosition + Position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Reads the flags of the keyframe being left, advances KeyFrameIndex, and sets per-second
        /// deltas that reach the next keyframe's values at its start. A false return means the
        /// particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5750856* particle)
        {
            ParticlesFlags flags;

            // After the last keyframe the particle dies unless Loopback restarts its cycle at time
            // zero. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyFrameCurr = ref emitter.KeyFrames[particle->KeyFrameIndex];
            flags = keyFrameCurr.UpdateFlags;
            particle->KeyFrameIndex++;

            {
                ref var keyFrameNext = ref emitter.KeyFrames[particle->KeyFrameIndex];
                // This is 1 divided by the seconds until the next keyframe. LifeTime 3,
                // StartTimePercent 0.5 and age 1 give 1/0.5 = 2, so a rotation from 0 to 90 turns
                // at 180 per second.
                float winv = 1.0f / (keyFrameNext.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
                float randtor;
                if ((flags & ParticlesFlags.ColorR) != 0)
                {
                    randtor = 1f - random.NextFloat() * 2;
                    // Targets are the keyframe values plus variance, with no color mask; an
                    // unflagged channel gets delta 0 and holds its value.
                    var temp = keyFrameNext.Color.R;
                    particle->DeltaColorR = (temp + keyFrameNext.ColorVariance.R * randtor - particle->ColorR) * winv;
                }
                else
                {
                    particle->DeltaColorR = 0;
                }
                if ((flags & ParticlesFlags.ColorG) != 0)
                {
                    randtor = 1f - random.NextFloat() * 2;
                    var temp = keyFrameNext.Color.G;
                    particle->DeltaColorG = (temp + keyFrameNext.ColorVariance.G * randtor - particle->ColorG) * winv;
                }
                else
                {
                    particle->DeltaColorG = 0;
                }
                if ((flags & ParticlesFlags.ColorB) != 0)
                {
                    randtor = 1f - random.NextFloat() * 2;
                    var temp = keyFrameNext.Color.B;
                    particle->DeltaColorB = (temp + keyFrameNext.ColorVariance.B * randtor - particle->ColorB) * winv;
                }
                else
                {
                    particle->DeltaColorB = 0;
                }
                if ((flags & ParticlesFlags.ColorA) != 0)
                {
                    randtor = 1f - random.NextFloat() * 2;
                    var temp = keyFrameNext.Color.A;
                    particle->DeltaColorA = (temp + keyFrameNext.ColorVariance.A * randtor - particle->ColorA) * winv;
                }
                else
                {
                    particle->DeltaColorA = 0;
                }
                if ((flags & ParticlesFlags.SizeX) != 0)
                {
                    randtor = 1f - random.NextFloat() * 2;
                    particle->DeltaSizeX = (keyFrameNext.Size.X + keyFrameNext.SizeVariance.X * randtor - particle->SizeX) * winv;
                }
                else
                {
                    particle->DeltaSizeX = 0;
                }
                if ((flags & ParticlesFlags.Rotate) != 0)
                {
                    randtor = 1f - random.NextFloat() * 2;
                    particle->DeltaRotate = (keyFrameNext.Rotate + keyFrameNext.RotateVariance * randtor - particle->Rotate) * winv;
                }
                else
                {
                    particle->DeltaRotate = 0;
                }
                // Always drawn, so the generator advances the same way whether or not Frame is
                // flagged. The frame speed then either lands on the target frame or comes from the
                // emitter's FrameSpeed.
                randtor = 1f - random.NextFloat() * 2;
                if ((flags & ParticlesFlags.Frame) != 0)
                {
                    particle->FrameSpeed = (keyFrameNext.Frame + keyFrameNext.FrameVariance * randtor - particle->Frame) * winv;
                }
                else
                {
                    particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randtor;
                }
            }

            return true;
        }
    }
}
