/*
 * Each frame this advances the Particle5750856 records of one emitter layer and spawns new ones on
 * a timer. Motion uses radial, tangential and gravity acceleration, and the records also carry a
 * rotation. Update pins the particle bytes and runs ProcessLifeTime on each particle. Live
 * particles are stepped by StepParticle. When a keyframe segment ends inside the frame, the
 * particle is stepped only to that end, NextKeyFrame opens the next segment, and the remaining
 * time is spent there. A particle that runs out of keyframes or keeps stalling is removed by
 * copying the last particle into its slot. Each emitter context builds new particles through
 * InitParticle followed by NextKeyFrame.
 */
using Evtero.Utils;
using System;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
    #region NOSITE__CODEGEN__
    public class LayerUpdater39305464 : LayerUpdater
    {
        /// <summary>
        /// Update reads ParticlesData in steps of this size, indexed from 0 up to ParticlesCount.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Builds a new particle. Its position comes from Function plus the emitter offset, passed
        /// through the 2×2 transform. Its velocity comes from a degree angle and a speed. Every
        /// other property is base + variance × (1 − 2r), taken from the emitter or keyframe 0.
        /// LifeTime stays 0 until the caller's NextKeyFrame sets the lifetime and the deltas.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle5750856* particle)
        {
            var description = layer.Emitter;
            particle->KeyFrameIndex = 0;
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;
            Vector2D rnd, mod;
            rnd.X = random.NextFloat();
            rnd.Y = random.NextFloat();
            description.Function(rnd, description.PositionVariance, out mod);
            mod.X += description.EmitterPosition.X - origin.X;
            mod.Y += description.EmitterPosition.Y - origin.Y;
            // No translation is applied, so Position stays measured from origin, and StepParticle
            // takes its radial direction from there.
            particle->Position.X = transform.A * mod.X + transform.B * mod.Y;
            particle->Position.Y = transform.C * mod.X + transform.D * mod.Y;
            float scalar = 1.0f - random.NextFloat() * 2.0f;
            // Example: Angle 90, AngleVariance 10 and r 0.25 give 95 degrees before the transform.
            CosSin(ToRadians(description.Angle + description.AngleVariance * scalar), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            float speed = description.Speed + description.SpeedVariance * scalar;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * scalar;
            particle->LifeTime = 0.0f;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = description.KeyFrames[0].Color.R + description.KeyFrames[0].ColorVariance.R * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = description.KeyFrames[0].Color.G + description.KeyFrames[0].ColorVariance.G * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = description.KeyFrames[0].Color.B + description.KeyFrames[0].ColorVariance.B * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = description.KeyFrames[0].Color.A + description.KeyFrames[0].ColorVariance.A * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = description.KeyFrames[0].Rotate + description.KeyFrames[0].RotateVariance * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * scalar;
            scalar = 1.0f - random.NextFloat() * 2.0f;
            // NextKeyFrame overwrites FrameSpeed whenever it opens a segment.
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * scalar;
        }

        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds: 16 gives 0.016 s.
            float timeInSeconds = frameTime * 0.001f;
            fixed(byte* data = layer.ParticlesData)
            {
                var particles = (Particle5750856*)data;
                var description = layer.Emitter;
                // time is how much of this frame the particle in slot i still has to spend. It is
                // the full frame for a fresh slot and the carried leftover when a slot is
                // revisited after a keyframe change.
                float time = timeInSeconds;
                // stalls counts consecutive revisits of one slot that spent no time.
                int stalls = 0;
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if(ProcessLifeTime(&particles[i], time))
                    {
                        StepParticle(description, &particles[i], time);
                        time = timeInSeconds;
                        stalls = 0;
                    }
                    else
                    {
                        // The ended keyframe covers part of the time, and the rest is carried
                        // over to the next keyframe.
                        float leftover = -particles[i].LifeTime;
                        // Example: a time of 0.016 with 0.010 left leaves LifeTime at −0.006. The
                        // particle steps 0.010 here, and the next segment then receives 0.006 on
                        // the revisit, so the frame is spent exactly once.
                        if(leftover < time)
                        {
                            StepParticle(description, &particles[i], time - leftover);
                            stalls = 0;
                        }
                        else
                        {
                            // A leftover at least as large as time means the segment ended no
                            // later than the point where this visit started, so no time was spent.
                            stalls++;
                        }
                        // More consecutive stalls than there are keyframes ends the particle. This
                        // limits how many empty segments one slot can cycle through in a single
                        // update.
                        if(stalls > description.KeyFrames.Length || !NextKeyFrame(random, layer, &particles[i]))
                        {
                            layer.ParticlesCount -= 1;
                            // The particle moved in has not been processed yet, so it gets the
                            // full frame and a cleared stall count.
                            particles[i] = particles[layer.ParticlesCount];
                            time = timeInSeconds;
                            stalls = 0;
                        }
                        else
                        {
                            // The revisit subtracts only the leftover from the new segment's
                            // lifetime.
                            time = leftover;
                        }
                        i--;
                    }
                }
                var ctx = layer.EmitterContexts;
                // A negative ParticleLimit wraps to a large uint here and is then clamped, so
                // limit is at most Capacity.
                uint limit = (uint)description.ParticleLimit;
                if(limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }
                // EmissionRate is used as the interval in seconds between emissions. Zero or a
                // negative value means no particles are emitted.
                float emitInterval = description.EmissionRate;
                if(emitInterval > 0.0f)
                {
                    for(int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var elapsedTime = ref ctx[i].ElapsedTime;
                        var totalElapsedTime = elapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (totalElapsedTime < 0) continue;
                        // Duration −1 means emitting without end. Otherwise a context stops once
                        // its elapsed time passes Duration.
                        if (description.Duration != -1.0f && totalElapsedTime > description.Duration)
                        {
                            continue;
                        }
                        // Unspent time from earlier frames comes back from EmitCount. Example:
                        // interval 0.005, carried 0.002 and frame 0.016 give 0.018, which produces
                        // three particles and stores 0.003.
                        var totalEmitTime = ctx[i].EmitCount + timeInSeconds;
                        while(totalEmitTime >= emitInterval && layer.ParticlesCount < limit)
                        {
                            totalEmitTime -= emitInterval;
                            InitParticle(random, layer, ctx[i].Position, origin, transform, &particles[layer.ParticlesCount]);
                            NextKeyFrame(random, layer, &particles[layer.ParticlesCount]);
                            // The new particle is aged by the time left after its emission point.
                            // If its first segment is shorter than that, it is not counted, and
                            // the next emission reuses the slot.
                            if(ProcessLifeTime(&particles[layer.ParticlesCount], totalEmitTime))
                            {
                                StepParticle(description, &particles[layer.ParticlesCount], totalEmitTime);
                                layer.ParticlesCount += 1;
                            }
                        }
                        if (totalEmitTime >= emitInterval)
                        {
                            // The limit stopped the loop. The backlog is cut below one interval so
                            // stored emissions are not released all at once later.
                            totalEmitTime %= emitInterval;
                        }
                        ctx[i].EmitCount = totalEmitTime;
                    }
                }
            }
        }

        /// <summary>
        /// Any overshoot is left as a negative LifeTime, which Update reads as the time to carry
        /// into the next segment.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            return particle->LifeTime >= 0.0f;
        }

        /// <summary>
        /// Moves one particle forward: accelerations update Direction, and the new velocity then
        /// moves Position. Colour, size, rotation and frame advance linearly by their per-second
        /// deltas, with no damping of velocity.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
        {
            Vector2D mod = Vector2D.Zero;
            // Radial acceleration acts along Position, which is measured from origin, and
            // tangential acceleration acts along (y, −x). A particle exactly at origin skips both
            // because it has no direction.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out var direction);
                Vector2D perp = new Vector2D(direction.Y, -direction.X);
                direction.X *= particle->RadialAccel;
                direction.Y *= particle->RadialAccel;
                perp.X *= particle->TangentialAccel;
                perp.Y *= particle->TangentialAccel;
                mod.X = direction.X + perp.X;
                mod.Y = direction.Y + perp.Y;
            }
            mod.X += description.Gravity.X;
            mod.Y += description.Gravity.Y;
            particle->Direction.X += mod.X * timeInSeconds;
            particle->Direction.Y += mod.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // Rotate moves toward the next keyframe's sampled rotation at the rate NextKeyFrame
            // chose.
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }

        /// <summary>
        /// Opens the segment from keyframe k to k + 1. The lifetime and UpdateFlags come from k,
        /// and each flagged property gets the per-second delta that lands it on the varied value of
        /// k + 1 after that lifetime. Returns false with the particle untouched at the last
        /// keyframe when looping is off or only one keyframe exists.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle5750856* particle)
        {
            if (particle->KeyFrameIndex >= (layer.Emitter.KeyFrames.Length - 1))
            {
                // When looping, the next segment uses keyframe 0's lifetime and flags and
                // interpolates from the current values toward keyframe 1.
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                {
                    particle->KeyFrameIndex = 0;
                }
                else
                {
                    return false;
                }
            }
            ParticlesFlags flags;
            float scalar;
            fixed (KeyFrame* keyFrames = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                flags = keyFrames->UpdateFlags;
                // The variance here is scaled by the raw random value, not by the symmetric 1 − 2r
                // scalar.
                particle->LifeTime = keyFrames->LifeTime + keyFrames->LifeTimeVariance * random.NextFloat();
            }
            scalar = 1.0f / particle->LifeTime;
            particle->KeyFrameIndex += 1;
            fixed (KeyFrame* nKeyFrames = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                if ((flags & ParticlesFlags.ColorR) != 0)
                {
                    float delta = 1.0f - random.NextFloat() * 2.0f;
                    float value = nKeyFrames->Color.R;
                    // Example: ColorR at 0.2, a target of 1.0 with no variance and a lifetime of
                    // 0.4 s give a delta of 2.0 per second.
                    particle->DeltaColorR = (value + nKeyFrames->ColorVariance.R * delta - particle->ColorR) * scalar;
                }
                else
                {
                    particle->DeltaColorR = 0.0f;
                }
                if ((flags & ParticlesFlags.ColorG) != 0)
                {
                    float delta = 1.0f - random.NextFloat() * 2.0f;
                    float value = nKeyFrames->Color.G;
                    particle->DeltaColorG = (value + nKeyFrames->ColorVariance.G * delta - particle->ColorG) * scalar;
                }
                else
                {
                    particle->DeltaColorG = 0.0f;
                }
                if ((flags & ParticlesFlags.ColorB) != 0)
                {
                    float delta = 1.0f - random.NextFloat() * 2.0f;
                    float value = nKeyFrames->Color.B;
                    particle->DeltaColorB = (value + nKeyFrames->ColorVariance.B * delta - particle->ColorB) * scalar;
                }
                else
                {
                    particle->DeltaColorB = 0.0f;
                }
                if ((flags & ParticlesFlags.ColorA) != 0)
                {
                    float delta = 1.0f - random.NextFloat() * 2.0f;
                    float value = nKeyFrames->Color.A;
                    particle->DeltaColorA = (value + nKeyFrames->ColorVariance.A * delta - particle->ColorA) * scalar;
                }
                else
                {
                    particle->DeltaColorA = 0.0f;
                }
                if ((flags & ParticlesFlags.SizeX) != 0)
                {
                    // SizeX draws its random value through NextDouble cast to float, and it goes
                    // into the same 1 − 2r mapping.
                    float delta = 1.0f - (float)random.NextDouble() * 2.0f;
                    particle->DeltaSizeX = (nKeyFrames->Size.X + nKeyFrames->SizeVariance.X * delta - particle->SizeX) * scalar;
                }
                else
                {
                    particle->DeltaSizeX = 0.0f;
                }
                if ((flags & ParticlesFlags.Rotate) != 0)
                {
                    float delta = 1.0f - random.NextFloat() * 2.0f;
                    // Example: Rotate 0, a target of 90 and a lifetime of 0.5 s give a DeltaRotate
                    // of 180 per second.
                    particle->DeltaRotate = (nKeyFrames->Rotate + nKeyFrames->RotateVariance * delta - particle->Rotate) * scalar;
                }
                else
                {
                    particle->DeltaRotate = 0.0f;
                }
                if ((flags & ParticlesFlags.Frame) != 0)
                {
                    float delta = 1.0f - random.NextFloat() * 2.0f;
                    particle->FrameSpeed = (nKeyFrames->Frame + nKeyFrames->FrameVariance * delta - particle->Frame) * scalar;
                }
                else
                {
                    // Without the Frame flag, the emitter's unvaried FrameSpeed sets the frame
                    // rate for this segment.
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
                }
            }
            return true;
        }
    }
    #endregion
}
