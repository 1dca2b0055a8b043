/*
 * Runs one particle layer over a frame: it ages each particle, moves it between keyframes, applies
 * its forces, and emits new particles from the layer's emitter contexts. Update is the driver and
 * works in three passes over the pinned particle buffer. The first pass advances live particles
 * and removes dead ones, turning each dead particle into a new emitter on the death layer. The
 * second spends each context's pending start-up particle count. The third emits by accumulated
 * time. InitParticle fills a fresh slot, NextKeyFrame sets the per-second deltas toward the next
 * keyframe, and StepParticle integrates those deltas and the forces.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1054066686 : LayerUpdater
    {
        /// <summary>
        /// The byte size of one particle record, which is the stride Update relies on when it
        /// reinterprets layer.ParticlesData as an array of Particle13877320.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// Fills one particle slot from the emitter description. The delta argument places the
        /// particle between the context's current and previous position, so particles emitted
        /// within one frame spread along the emitter's path. Each call draws a fixed sequence of
        /// random numbers.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter description, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D positionVector = default;
            Vector2D position;
            Vector2D delta_ = default;

            // variance is 1 - 2r for a random r, so r = 0.25 gives 0.5 and the lifetime becomes
            // LifeTime + 0.5 * LifeTimeVariance. The same pattern recurs below for each varied
            // property.
            float variance = 1f - random.NextFloat() * 2f;
            (*particle).LifeTime = description.LifeTime + description.LifeTimeVariance * variance;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0f;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,0),
            // PrevPosition (0,0) and delta 0.25, this gives (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta_);
            Vector2D.Multiply(in delta_, delta, out delta_);
            Vector2D.Add(in emitterContext.Position, in delta_, out (*particle).EmitPosition);

            // The emitter's shape function produces the base local offset, which is then jittered
            // and shifted below.
            description.Function.Function(random, description, out position);

            // The raw random value is kept in positionVector because it is reused to pick the
            // colour-mask pixel, which ties the mask colour to the particle's jitter.
            positionVector.X = random.NextFloat();
            position.X += (positionVector.X * 2f - 1f) * description.PositionVariance.X;
            // The emitter's offset is taken relative to origin before the transform, and only the
            // 2x2 part A, B, C, D of the transform is applied, so the result is a local offset
            // from EmitPosition, not a world position.
            position.X += description.EmitterPosition.X - origin.X;
            positionVector.Y = random.NextFloat();
            position.Y += (positionVector.Y * 2f - 1f) * description.PositionVariance.Y;
            position.Y += description.EmitterPosition.Y - origin.Y;
            (*particle).Position.X = transform.A * position.X + transform.B * position.Y;
            (*particle).Position.Y = transform.C * position.X + transform.D * position.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            variance = 1f - random.NextFloat() * 2f;
            // The emission angle in degrees, jittered by AngleVariance, becomes a unit direction
            // that is rotated by the same 2x2 transform as the position.
            MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * variance), out float cos, out float sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            variance = 1f - random.NextFloat() * 2f;
            // Scaling the unit direction by speed turns Direction into a velocity, which
            // StepParticle integrates.
            float speed = description.Speed + description.SpeedVariance * variance;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // Radial and tangential acceleration are fixed per particle here and used every step
            // by StepParticle.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).RadialAccel = description.RadialAccel + description.RadialAccelVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            (*particle).TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * variance;

            (*particle).Direction.X += emitterContext.Direction.X * description.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * description.SpeedInheritance;

            // Maps the saved random values onto the mask pixel grid. With a width of 64 and
            // positionVector.X = 0.5, x = (int)(0.5 * 63) = 31. Using Width - 1 keeps x inside the
            // row when r is below 1.
            int x = (int)(positionVector.X * (description.ColorMaskImageSize.Width - 1));
            int y = (int)(positionVector.Y * (description.ColorMaskImageSize.Height - 1));
            // ColorMaskImage is read as 32-bit ARGB pixels, row-major, so pixel (x, y) sits at x +
            // y * Width.
            uint* colorMaskImage = (uint*)(void*)(IntPtr)description.ColorMaskImage;
            colorMaskImage = colorMaskImage + x + y * description.ColorMaskImageSize.Width;
            Color maskColor;
            maskColor.Argb = *colorMaskImage;
            ColorF maskColorf;
            // Each mask channel is divided by 255 so that it acts as a multiplier.
            maskColorf.R = maskColor.R * (1.0f / 255.0f);
            maskColorf.G = maskColor.G * (1.0f / 255.0f);
            maskColorf.B = maskColor.B * (1.0f / 255.0f);
            maskColorf.A = maskColor.A * (1.0f / 255.0f);

            // Each channel is keyframe 0's colour times the mask, then blended with the emitter
            // context colour by ColorInheritance, then jittered. With own 0.8, emitter 0.4 and
            // inheritance 0.25, the result is 0.6 + 0.1 = 0.7 before variance.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorR = description.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = maskColorf.R;
            (*particle).ColorR *= maskColorf.R;
            (*particle).ColorR = (*particle).ColorR * (1f - description.ColorInheritance) + emitterContext.Color.R * description.ColorInheritance;
            (*particle).ColorR += description.KeyFrames[0].ColorVariance.R * variance;

            // The mask factor is saved per channel so that NextKeyFrame can scale later target
            // colours by the same amount.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorG = description.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = maskColorf.G;
            (*particle).ColorG *= maskColorf.G;
            (*particle).ColorG = (*particle).ColorG * (1f - description.ColorInheritance) + emitterContext.Color.G * description.ColorInheritance;
            (*particle).ColorG += description.KeyFrames[0].ColorVariance.G * variance;

            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorB = description.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = maskColorf.B;
            (*particle).ColorB *= maskColorf.B;
            (*particle).ColorB = (*particle).ColorB * (1f - description.ColorInheritance) + emitterContext.Color.B * description.ColorInheritance;
            (*particle).ColorB += description.KeyFrames[0].ColorVariance.B * variance;

            variance = 1f - random.NextFloat() * 2f;
            (*particle).ColorA = description.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = maskColorf.A;
            (*particle).ColorA *= maskColorf.A;
            (*particle).ColorA = (*particle).ColorA * (1f - description.ColorInheritance) + emitterContext.Color.A * description.ColorInheritance;
            (*particle).ColorA += description.KeyFrames[0].ColorVariance.A * variance;

            // Size follows the colour recipe without a mask. RenderSizeX starts equal to SizeX and
            // is kept equal by StepParticle.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).SizeX = description.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1f - description.SizeInheritance) + emitterContext.Size.X * description.SizeInheritance;
            (*particle).SizeX += description.KeyFrames[0].SizeVariance.X * variance;
            (*particle).RenderSizeX = (*particle).SizeX;

            // Frame comes from keyframe 0, and FrameSpeed comes from the emitter. NextKeyFrame may
            // later overwrite FrameSpeed.
            variance = 1f - random.NextFloat() * 2f;
            (*particle).Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * variance;

            variance = 1f - random.NextFloat() * 2f;
            (*particle).FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// Pass order matters: existing particles are advanced before new ones are written, so
        /// newly emitted particles are aged only by their own leftover time and not by the whole
        /// frame step.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is scaled by 0.001 into the seconds that ProcessLifeTime and StepParticle
            // take. timeStepFreq is the inverse, used to turn leftover time into the fraction
            // InitParticle expects.
            float timeStepStep = frameTime * 0.001f;
            float timeStepFreq = 1f / timeStepStep;
            //Simulate particles lifetime
            fixed (byte* pinnedParticlesData = layer.ParticlesData)
            {
                // The pointer is valid only inside the fixed block, and every particle access
                // below must stay within it.
                Particle13877320* particle = (Particle13877320*)pinnedParticlesData;
                Layer deathLayer = layer.DeathLayer;
                Emitter Description = layer.Emitter;
                for (int idx = 0; idx < layer.ParticlesCount; idx++)
                {
                    // While the particle has not reached its current target keyframe's start time,
                    // it is simply stepped.
                    if (ProcessLifeTime(&particle[idx], Description.KeyFrames, timeStepStep))
                    {
                        StepParticle(Description, &particle[idx], timeStepStep);
                    }
                    else
                    {
                        // On reaching the keyframe time, the particle either moves on to the next
                        // keyframe or dies when no keyframe is left.
                        if (!NextKeyFrame(random, Description, &particle[idx]))
                        {
                            // A dying particle seeds a new emitter on the death layer from its
                            // position, velocity, colour, size and lifetime.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();

                            emitterContext.Position = particle[idx].RenderPosition;
                            // PrevPosition equals Position, so every particle the new emitter
                            // emits in its first frame starts at the same point.
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particle[idx].Direction;
                            emitterContext.Color.R = particle[idx].ColorR;
                            emitterContext.Color.G = particle[idx].ColorG;
                            emitterContext.Color.B = particle[idx].ColorB;
                            emitterContext.Color.A = particle[idx].ColorA;
                            emitterContext.Size.X = particle[idx].SizeX;
                            emitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particle[idx].LifeTime;
                            // An emitter that loses the EmitProbability roll starts at
                            // float.MinValue, so small time steps never bring it up to a
                            // non-negative startTime, and rate emission skips it.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0f : float.MinValue;

                            // Swap-remove: the last particle fills the freed slot, which keeps the
                            // live particles contiguous at the cost of their order. When idx is
                            // the last index, the slot copies onto itself and the loop ends.
                            layer.ParticlesCount--;
                            particle[idx] = particle[layer.ParticlesCount];//Move last particle to released index
                        }
                        else
                        {
                            // This undoes the time ProcessLifeTime just added, because the idx--
                            // below re-runs ProcessLifeTime on the same particle for its new
                            // keyframe, and without it the step would count twice.
                            particle[idx].ElapsedTime -= timeStepStep;
                        }
                        // The same index is visited again, holding either the swapped-in particle
                        // or the same particle with a new target keyframe.
                        idx--;//Iterate again
                    }
                }
                var emitterContexts = layer.EmitterContexts;
                // The limit is capped at layer.Capacity so that emission never writes beyond that
                // number of slots.
                uint particlesCountLimit = (uint)Description.ParticleLimit;
                if (particlesCountLimit > layer.Capacity)
                {
                    particlesCountLimit = (uint)layer.Capacity;
                }
                //Emit at start
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // EmitParticleCount is consumed here before rate emission. When the limit
                    // stops it, the remainder carries over to later frames.
                    ref var emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesCountLimit)
                    {
                        // A delta of 0 places the start-up particles at the context's current
                        // position. The NextKeyFrame result is ignored, so a single-keyframe
                        // particle still gets added.
                        InitParticle(random, Description, ref emitterContext, origin, transform, &particle[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, Description, &particle[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                //Emission
                float emitIterations = Description.EmissionRate;
                // EmissionRate is used as the accumulated seconds per emitted particle, and a
                // value of 0 or below disables rate emission.
                if (emitIterations > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        // timeWas is not used after it is read.
                        float timeWas = emitterContext.ElapsedTime;
                        float timeNow = emitterContext.ElapsedTime += timeStepStep;

                        // A Duration of -1 means the emitter runs without end. Otherwise it stops
                        // emitting once its elapsed time passes Duration.
                        if (Description.Duration == -1f || timeNow <= Description.Duration)
                        {
                            // The emission window is a fraction of this emitter context's
                            // LifeTime. For example, 0.2 and 0.8 of 5 s give emission from 1 s up
                            // to, but not including, 4 s.
                            float startTime = Description.StartEmitTimePercent * emitterContext.LifeTime, endTime = Description.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime >= startTime && emitterContext.ElapsedTime < endTime)
                            {
                                // With an interval of 0.01, a carried 0.005 and a step of 0.016,
                                // emitCount is 0.021, so two particles are emitted and 0.001
                                // carries over.
                                float emitCount = emitterContext.EmitCount + timeStepStep;
                                while (emitCount >= emitIterations && layer.ParticlesCount < particlesCountLimit)
                                {
                                    emitCount -= emitIterations;
                                    // For the first of those particles, the leftover 0.011 gives
                                    // delta 0.011 / 0.016 = 0.6875, which puts it nearer
                                    // PrevPosition. The particle emitted earlier in the frame lies
                                    // further back along the path.
                                    InitParticle(random, Description, ref emitterContext, origin, transform, &particle[layer.ParticlesCount], emitCount * timeStepFreq);
                                    NextKeyFrame(random, Description, &particle[layer.ParticlesCount]);
                                    // The new particle is aged by its leftover time. If that
                                    // already reaches its keyframe time, ParticlesCount is not
                                    // increased, so the slot is overwritten by the next emission.
                                    if (ProcessLifeTime(&particle[layer.ParticlesCount], Description.KeyFrames, emitCount))
                                    {
                                        StepParticle(Description, &particle[layer.ParticlesCount], emitCount);//Advance new particle by accumulation value                                   
                                        layer.ParticlesCount++;
                                    }
                                }
                                // When the particle limit ended the loop early, the whole
                                // intervals are dropped and only the fraction is kept, for example
                                // 0.035 % 0.01 = 0.005, so no backlog builds up.
                                if (emitCount >= emitIterations)
                                {
                                    emitCount %= emitIterations;
                                }
                                emitterContext.EmitCount = emitCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the elapsed time and reports whether the particle is still before the start of
        /// KeyFrameIndex, which points at the target keyframe that NextKeyFrame chose. With
        /// LifeTime 2 and StartTimePercent 0.5, this stays true until ElapsedTime reaches 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Linear interpolation uses the per-second deltas set by NextKeyFrame, then semi-implicit
        /// Euler integration updates the velocity first and then the position.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle13877320* particle, float timeInSeconds)
        {
            //LERP
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
            Vector2D acceleration = Vector2D.Zero;
            Vector2D directionNormal = default;
            // Radial acceleration points along the local offset from EmitPosition, and tangential
            // acceleration along its perpendicular (y, -x). Both are skipped at the zero offset,
            // where there is no direction to normalise.
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D.Normalize(in (*particle).Position, out directionNormal);
                Vector2D radialAcceleration;
                radialAcceleration = new Vector2D(directionNormal.Y, -directionNormal.X);
                directionNormal.X *= (*particle).RadialAccel;
                directionNormal.Y *= (*particle).RadialAccel;
                radialAcceleration.X *= (*particle).TangentialAccel;
                radialAcceleration.Y *= (*particle).TangentialAccel;
                acceleration.X = directionNormal.X + radialAcceleration.X;
                acceleration.Y = directionNormal.Y + radialAcceleration.Y;
            }
            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;
            Vector2D magneticForce;
            // The magnetic pull grows with the distance from the particle's world point,
            // EmitPosition + Position, to MagneticPoint.
            magneticForce.X = (description.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * description.MagneticForce;
            magneticForce.Y = (description.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * description.MagneticForce;
            Vector2D.Add(in acceleration, in magneticForce, out acceleration);//Step = Step + MagneticStep;
            Vector2D airResistance;
            // Air resistance opposes the current velocity in proportion to it.
            airResistance.X = -(*particle).Direction.X * description.AirResistance;
            airResistance.Y = -(*particle).Direction.Y * description.AirResistance;
            Vector2D.Add(in acceleration, in airResistance, out acceleration);//Step = Step + fAirResistanceStep;
                                                                                //Velocity = Velocity + STEP                
                                                                                //X=X+VELOCITIES
            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;
            // Viscosity is raised to the whole number of milliseconds in the step, so a step of
            // 0.016 s uses power 16.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            (*particle).Direction.X *= viscosity;
            (*particle).Direction.Y *= viscosity;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += description.Wind.X * timeInSeconds;
            (*particle).Position.Y += description.Wind.Y * timeInSeconds;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            // The factor grows from 0 at birth to BlendAlphaMultiplier at the end of the lifetime,
            // and it is passed to Vector2D.Mix with BlendPosition. Elapsed 1 of LifeTime 2 with a
            // multiplier of 0.5 gives 0.25. A loopback restart resets it to 0.
            float factor = ((*particle).ElapsedTime / (*particle).LifeTime) * description.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in description.BlendPosition, factor, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Advances the particle to its next keyframe and sets per-second deltas so that each
        /// flagged property reaches that keyframe's value at its start time. Returns false only
        /// when the particle is finished.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle13877320* particle)
        {
            // The last keyframe has no successor. With loopback the particle restarts from
            // keyframe 0 with elapsed time 0. Without it, or with no lifetime, the particle is
            // finished.
            if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                // Loopback needs at least two keyframes, because the restart at index 0 is
                // incremented straight to index 1 below.
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0f)
                {
                    return false;
                }
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0f;
            }
            ref KeyFrame2 prev = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            // The flags come from the keyframe being left, so they decide which properties change
            // over the coming segment.
            ParticlesFlags flags = prev.UpdateFlags;
            (*particle).KeyFrameIndex++;
            ref KeyFrame2 keyTarget = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            // invSeconds is one over the time left until the target's start. With LifeTime 2, a
            // target at 0.75 and ElapsedTime 0.5, the segment lasts 1 s.
            float invSeconds = 1f / (keyTarget.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                // The target colour is scaled by the mask saved in InitParticle, so masked
                // particles keep their tint through keyframes.
                float r = keyTarget.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = (r + keyTarget.ColorVariance.R * variance - (*particle).ColorR) * invSeconds;
            }
            else
            {
                (*particle).DeltaColorR = 0f;
            }
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float g = keyTarget.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = (g + keyTarget.ColorVariance.G * variance - (*particle).ColorG) * invSeconds;
            }
            else
            {
                (*particle).DeltaColorG = 0f;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float b = keyTarget.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = (b + keyTarget.ColorVariance.B * variance - (*particle).ColorB) * invSeconds;
            }
            else
            {
                (*particle).DeltaColorB = 0f;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float a = keyTarget.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = (a + keyTarget.ColorVariance.A * variance - (*particle).ColorA) * invSeconds;
            }
            else
            {
                (*particle).DeltaColorA = 0f;
            }
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeX = (keyTarget.Size.X + keyTarget.SizeVariance.X * variance - (*particle).SizeX) * invSeconds;
            }
            else
            {
                (*particle).DeltaSizeX = 0f;
            }
            // The frame variance is drawn whatever the flags, while each other property draws a
            // random number only when its flag is set.
            float frameVariance = 1f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (keyTarget.Frame + keyTarget.FrameVariance * frameVariance - (*particle).Frame) * invSeconds;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * frameVariance;
            }
            // Without the Frame flag, the frame speed is re-randomised from the emitter for each
            // segment.
            return true;
        }
    }
}
