/*
 * Runs one particle layer's simulation for one frame, using particle records packed in the layer's
 * byte buffer. Update first ages every live particle: ProcessLifeTime adds the frame time and
 * tests whether the particle is still inside its current keyframe segment. If it is, StepParticle
 * moves it; if not, NextKeyFrame moves it to the next segment or expires it. Update then spawns
 * pending burst particles and rate-driven continuous particles for each emitter context. Each new
 * particle is set up by InitParticle and then NextKeyFrame, which sets per-second rates of change
 * toward keyframe 1. Spawning stops at the emitter's particle limit or the layer capacity,
 * whichever is smaller.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// An template updater
    /// </summary>
    public class LayerUpdater1062717436 : LayerUpdater
    {
        #region Static Members
        /// <summary>
        /// Structure size in bytes
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);
        #endregion

        #region Routines

        /// <summary>
        /// Initializes a new particle instance
        /// </summary>
        /// <param name="random">Task assiged with updater</param>
        /// <param name="emitter">Emitter description</param>
        /// <param name="emitterContext">Emitter context</param>
        /// <param name="origin">The emitter position</param>
        /// <param name="transform">The transform applied for emitter</param>
        /// <param name="particle">Particle pointer</param>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter,
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            // emitPosition only holds the two random samples used for the position jitter below.
            Vector2D emitPosition, position;

            // Maps a random sample to a signed factor that scales each variance, so a value can
            // move either way from its base. For samples in [0, 1) the factor lies in (-1, 1]. The
            // same expression is redrawn before every randomized field.
            float f = 1 - random.NextFloat() * 2;

            (*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * f);
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            // Initializing emission position

            Vector2D emitPositionDelta;
            // Places the emission point on the segment the emitter moved along this frame:
            // EmitPosition = Position + (PrevPosition - Position) * delta. For example, Position
            // (10,0), PrevPosition (0,0) and delta 0.25 give (7.5,0). A delta of 0 gives the
            // current position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPositionDelta);
            Vector2D.Multiply(in emitPositionDelta, delta, out emitPositionDelta);
            Vector2D.Add(in emitterContext.Position, in emitPositionDelta, out (*particle).EmitPosition);
            // The emitter's shape function writes the starting offset, which the jitter and
            // emitter offset below then adjust.
            emitter.Function.Function(random, emitter, out position);

            emitPosition.X = random.NextFloat();
            // Adds jitter in about [-PositionVariance.X, PositionVariance.X], then shifts by the
            // emitter position relative to origin.
            position.X += (emitPosition.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            emitPosition.Y = random.NextFloat();
            position.Y += (emitPosition.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * position.X + transform.B * position.Y;
            (*particle).Position.Y = transform.C * position.X + transform.D * position.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Initializing direction and velocity

            f = 1.0f - random.NextFloat() * 2;
            // Angle and AngleVariance are in degrees. The cosine and sine give a unit heading,
            // which is rotated by the transform and then scaled to the randomized speed, so
            // Direction holds a velocity.
            MathHelper.CosSin(
                MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * f),
                out float x, out float y);

            (*particle).Direction.X = transform.A * x + transform.B * y;
            (*particle).Direction.Y = transform.C * x + transform.D * y;

            // If the transform scales, the direction was scaled with it before this magnitude is
            // applied, so the final speed includes that scale.
            f = 1.0f - random.NextFloat() * 2;
            float magnitude = emitter.Speed + emitter.SpeedVariance * f;
            (*particle).Direction.X *= magnitude;
            (*particle).Direction.Y *= magnitude;

            // Init accelerations

            f = 1.0f - random.NextFloat() * 2;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * f;

            // Radial and tangential accelerations are fixed per particle. StepParticle applies
            // them along and across the particle's offset from the emission point.
            f = 1.0f - random.NextFloat() * 2;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * f;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            #region Color, Size and Transform Keyframe
            // Each colour channel blends keyframe 0 with the context colour by ColorInheritance,
            // then adds its own random variance. For example, inheritance 0.25, keyframe R 1 and
            // context R 0 give 0.75 before variance.
            f = 1.0f - random.NextFloat() * 2;

            (*particle).ColorR = emitter.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += emitter.KeyFrames[0].ColorVariance.R * f;

            f = 1.0f - random.NextFloat() * 2;

            (*particle).ColorG = emitter.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += emitter.KeyFrames[0].ColorVariance.G * f;

            f = 1.0f - random.NextFloat() * 2;

            (*particle).ColorB = emitter.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += emitter.KeyFrames[0].ColorVariance.B * f;

            f = 1.0f - random.NextFloat() * 2;

            (*particle).ColorA = emitter.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += emitter.KeyFrames[0].ColorVariance.A * f;

            // Only the X size is tracked. RenderSizeX starts equal to SizeX because turbulence
            // later changes only the rendered copy.
            f = 1.0f - random.NextFloat() * 2;

            (*particle).SizeX = emitter.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += emitter.KeyFrames[0].SizeVariance.X * f;
            (*particle).RenderSizeX = (*particle).SizeX;

            // Rotation, frame and frame speed each get an independent random factor, drawn in the
            // same fixed order as the fields above.
            f = 1.0f - random.NextFloat() * 2;

            (*particle).Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * f;

            f = 1.0f - random.NextFloat() * 2;

            (*particle).Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * f;

            f = 1.0f - random.NextFloat() * 2;

            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * f;
            #endregion
        }

        /// <summary>
        /// Updates layer by itself. Please, don't forget to manually mark parent <see cref="Group"/> as dirty,
        /// because emitter doesn't touch him
        /// </summary>
        /// <param name="layer">Layer with emitter instance</param>
        /// <param name="random">Task assiged with updater</param>
        /// <param name="origin">The emitter position</param>
        /// <param name="transform">The transform applied for emitter</param>
        /// <param name="frameTime">The frame time delta in milliseconds</param>
        public override unsafe void Update(Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // Milliseconds to seconds; 16 ms becomes 0.016.
            float deltaInSeconds = frameTime * 0.001f;
            // Reciprocal of the frame time. It turns leftover emission time into a fraction of the
            // frame for InitParticle's emit-position interpolation.
            float deltaInSecondsRev = 1.0f / deltaInSeconds;

            // Pins the byte buffer so particle pointers stay valid for the whole update. The
            // buffer is read as an array of particle structs.
            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle5750856*)data;

                var emitter = layer.Emitter;

                // ParticlesCount is re-read on every pass because expired particles shrink it
                // inside the loop.
                for (int j = 0; j < layer.ParticlesCount; j++)
                {
                    // Still before the next keyframe's start time, so the particle only moves and
                    // interpolates.
                    if (ProcessLifeTime(&particles[j], emitter.KeyFrames, deltaInSeconds))
                    {
                        StepParticle(emitter, &particles[j], deltaInSeconds);
                    }
                    else
                    {
                        // The segment ended, so NextKeyFrame tries to advance. A false result
                        // means the particle expired.
                        if (!NextKeyFrame(random, emitter, &particles[j]))
                        {
                            // Removal swaps the last live particle into slot j. Particle order is
                            // therefore not kept.
                            layer.ParticlesCount--;
                            particles[j] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the time ProcessLifeTime just added, because slot j is
                            // processed again by the j-- below. Net age is unchanged, and a
                            // particle can pass several short segments in one frame.
                            particles[j].ElapsedTime -= deltaInSeconds;
                        }

                        // Reprocesses slot j, which now holds either the same particle in its new
                        // segment or the particle swapped in from the end, which has not been
                        // updated this frame.
                        j--;
                    }
                }

                var emitterContexts = layer.EmitterContexts;

                // The limit is the smaller of ParticleLimit and the layer capacity, so writes at
                // index ParticlesCount stay inside the buffer.
                uint maxParticles = (uint)emitter.ParticleLimit;
                if (maxParticles > layer.Capacity)
                    maxParticles = layer.Capacity;

                // Process 'bursting' particles
                for (int e = 0; e < layer.EmittersCount; e++)
                {
                    // Taken by reference so counter changes persist in the contexts array.
                    ref var emitterContext = ref emitterContexts[e];

                    // Pending bursts left over when the limit is hit stay in EmitParticleCount for
                    // a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
                    {
                        // Burst particles use delta 0, so they start at the context's current
                        // position. They are not stepped this frame.
                        InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);
                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Process 'continuous' particles
                float emissionRate = emitter.EmissionRate;
                // EmissionRate acts as seconds between particles, since it is compared against
                // accumulated seconds. A value of zero or less turns continuous emission off.
                if (emissionRate > 0)
                {
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref var emitterContext = ref emitterContexts[e];

                        // A Duration of -1 means the context emits with no time limit.
                        float deltaTime = (emitterContext.ElapsedTime += deltaInSeconds);

                        if (emitter.Duration == -1 || deltaTime <= emitter.Duration)
                        {
                            // The emission window is given as fractions of the context's lifetime.
                            float startTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime >= startTime && emitterContext.ElapsedTime < endTime)
                            {
                                // EmitCount carries leftover seconds from the previous frame. For
                                // example, carry 0.005, frame 0.016 and rate 0.01 give 0.021, so
                                // two particles spawn and 0.001 is carried forward.
                                float rate = emitterContext.EmitCount + deltaInSeconds;

                                while (rate >= emissionRate && layer.ParticlesCount < maxParticles)
                                {
                                    // After subtraction, rate is how long ago in this frame this
                                    // particle was born.
                                    rate -= emissionRate;

                                    // rate * deltaInSecondsRev places older particles nearer
                                    // PrevPosition. For example, 0.011 s in a 0.016 s frame gives
                                    // 0.6875.
                                    InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], rate * deltaInSecondsRev);
                                    NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
                                    // Ages the new particle by its birth offset. If that already
                                    // ends its first segment, the slot is not counted and is
                                    // overwritten by the next spawn.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, rate))
                                    {
                                        StepParticle(emitter, &particles[layer.ParticlesCount], rate);
                                        layer.ParticlesCount++;
                                    }
                                }

                                // When the limit stopped the loop, whole intervals are dropped so
                                // missed emissions don't pile up. For example, 0.035 with rate
                                // 0.01 becomes 0.005.
                                if (rate >= emissionRate)
                                    rate %= emissionRate;

                                // Outside the emission window EmitCount is left unchanged.
                                emitterContext.EmitCount = rate;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Processes particle lifetime
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            // The target is the start time of the keyframe at KeyFrameIndex, which NextKeyFrame
            // has already advanced. For example, LifeTime 2 and StartTimePercent 0.5 give true
            // until the age reaches 1.0. The age is increased even when this returns false.
            return (*particle).ElapsedTime < (keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime);
        }

        /// <summary>
        /// Step to new particle position if has lifetime
        /// </summary>
        /// <param name="description">Emitter description</param>
        /// <param name="particle">Pointer to particle</param>
        /// <param name="timeInSeconds">Time step in seconds</param>
        protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
        {
            #region Color, Size and Transform Keyframe
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;

            (*particle).RenderSizeX = (*particle).SizeX;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
            #endregion

            // Acceleration starts at zero so a particle sitting on its emission point gets no
            // radial or tangential push, because a zero vector has no direction to normalize.
            Vector2D acceleration = Vector2D.Zero;

            if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
            {

                // Unit vector pointing outward from the emission point. (y, -x) is perpendicular
                // to it; for example, (1,0) gives (0,-1).
                Vector2D.Normalize(in (*particle).Position, out var posAngle);
                Vector2D tangential = new Vector2D(posAngle.Y, -posAngle.X);

                posAngle.X *= (*particle).RadialAccel;
                posAngle.Y *= (*particle).RadialAccel;

                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;

                acceleration.X = posAngle.X + tangential.X;
                acceleration.Y = posAngle.Y + tangential.Y;
            }

            // Gravity is added for every particle, whether or not the radial and tangential terms
            // applied.
            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;

            Vector2D force;
            // The pull grows with the distance from the particle's world position (EmitPosition +
            // Position) to MagneticPoint, like a spring.
            force.X = (description.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * description.MagneticForce;
            force.Y = (description.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * description.MagneticForce;

            Vector2D.Add(in acceleration, in force, out acceleration);

            Vector2D airResistance;
            // Drag opposes the current velocity in proportion to it.
            airResistance.X = -(*particle).Direction.X * description.AirResistance;
            airResistance.Y = -(*particle).Direction.Y * description.AirResistance;

            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;

            // Damping uses Viscosity with an exponent in whole milliseconds. The int cast
            // truncates, so 16.9 ms counts as 16.
            float distance = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));

            (*particle).Direction.X *= distance; // Slow down
            (*particle).Direction.Y *= distance; // Slow down

            // Wind influence

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += description.Wind.X * timeInSeconds;
            (*particle).Position.Y += description.Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // RenderPosition was just rebuilt from EmitPosition + Position, so this blend doesn't
            // build up across frames. For example, with multiplier 1 the weight t is 0.5 at half
            // life.
            float t = ((*particle).ElapsedTime / (*particle).LifeTime) * description.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in description.BlendPosition, t, out (*particle).RenderPosition);

            // Calculate position in texture

            Vector2D texPos;
            // Maps the render position into the turbulence area, so values in [0, 1) fall inside
            // it.
            texPos.X = ((*particle).RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            texPos.Y = ((*particle).RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            // Check texture bounds

            if (texPos.X >= 0 && texPos.Y >= 0 && texPos.X < 1.0f && texPos.Y < 1.0f)
            {
                // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age,
                // then stays at full strength.
                float strength = (*particle).ElapsedTime / description.TurbulenceFadeInTime;
                if (strength > 1.0f)
                    strength = 1.0f;

                // The map is read as one byte per pixel in rows of TurbulenceMapImageSize.Width
                // bytes.
                byte* imgData = (byte*)(void*)(IntPtr)description.TurbulenceMapImage;

                // The first sample is read at (x, y).
                float pixelR = imgData[(int)(texPos.X * description.TurbulenceMapImageSize.Width) + (int)(texPos.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                // The second sample is read with x and y swapped, which gives a second offset from
                // the same map.
                float pixelG = imgData[(int)(texPos.Y * description.TurbulenceMapImageSize.Width) + (int)(texPos.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];

                // Bytes become [0, 1], then [-1, 1]; for example, 191 becomes about 0.498.
                pixelR *= (1 / 255.0f);
                pixelG *= (1 / 255.0f);

                texPos.X = pixelR * 2.0f - 1.0f;
                texPos.Y = pixelG * 2.0f - 1.0f;

                // Position turbulence changes only RenderPosition, so it doesn't feed back into
                // the simulated Position.
                Vector2D.Multiply(in texPos, description.TurbulenceAffectPosition * strength, out texPos);
                Vector2D.Add(in (*particle).RenderPosition, in texPos, out (*particle).RenderPosition);

                float sizeForce = description.TurbulenceAffectSize * strength;

                // Size turbulence uses only the first sample. The result is clamped so the
                // rendered size never goes negative.
                pixelR = pixelR * 2.0f - 1.0f;
                pixelR *= sizeForce;

                (*particle).RenderSizeX += pixelR;

                if ((*particle).RenderSizeX < 0.0f)
                    (*particle).RenderSizeX = 0.0f;
            }
        }

        /// <summary>
        /// Makes a keyframe iterating
        /// </summary>
        /// <param name="random">Task assiged with updater</param>
        /// <param name="emitter">Emitter description</param>
        /// <param name="particle">Pointer to particle</param>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5750856* particle)
        {
            // On the last keyframe the particle either restarts from keyframe 0 with its age
            // reset, when Loopback is set, or reports that it has expired. A particle with no
            // lifetime expires even with Loopback.
            if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0)
                    return false;

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            // Flags come from the keyframe being left, which decides which channels animate toward
            // the next one.
            ref var next = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            var flags = next.UpdateFlags;

            (*particle).KeyFrameIndex++;

            // Reciprocal of the seconds left until the next keyframe starts. Each delta = (target
            // - current) * lifeTimeRev makes the value reach its target just as ProcessLifeTime
            // ends the segment. For example, LifeTime 2, next start 0.5 and age 0.2 give 0.8 s
            // left, so rev is 1.25, and a colour going from 0 to 1 changes at 1.25 per second.
            float lifeTimeRev = 1.0f / (emitter.KeyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            float f;

            // A random factor is drawn only for flagged channels, so which flags are set changes
            // the order of later random values.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                f = 1.0f - random.NextFloat() * 2;
                float teR = emitter.KeyFrames[(*particle).KeyFrameIndex].Color.R;

                (*particle).DeltaColorR = ((teR + emitter.KeyFrames[(*particle).KeyFrameIndex].ColorVariance.R * f) - (*particle).ColorR) * lifeTimeRev;
            }
            else
                (*particle).DeltaColorR = 0.0f;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                f = 1.0f - random.NextFloat() * 2;
                float teG = emitter.KeyFrames[(*particle).KeyFrameIndex].Color.G;

                (*particle).DeltaColorG = ((teG + emitter.KeyFrames[(*particle).KeyFrameIndex].ColorVariance.G * f) - (*particle).ColorG) * lifeTimeRev;
            }
            else
                (*particle).DeltaColorG = 0.0f;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                f = 1.0f - random.NextFloat() * 2;
                float teB = emitter.KeyFrames[(*particle).KeyFrameIndex].Color.B;

                (*particle).DeltaColorB = ((teB + emitter.KeyFrames[(*particle).KeyFrameIndex].ColorVariance.B * f) - (*particle).ColorB) * lifeTimeRev;
            }
            else
                (*particle).DeltaColorB = 0.0f;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                f = 1.0f - random.NextFloat() * 2;
                float teA = emitter.KeyFrames[(*particle).KeyFrameIndex].Color.A;

                (*particle).DeltaColorA = ((teA + emitter.KeyFrames[(*particle).KeyFrameIndex].ColorVariance.A * f) - (*particle).ColorA) * lifeTimeRev;
            }
            else
                (*particle).DeltaColorA = 0.0f;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                f = 1.0f - random.NextFloat() * 2;

                (*particle).DeltaSizeX = (emitter.KeyFrames[(*particle).KeyFrameIndex].Size.X + emitter.KeyFrames[(*particle).KeyFrameIndex].SizeVariance.X * f - (*particle).SizeX) * lifeTimeRev;
            }
            else
                (*particle).DeltaSizeX = 0.0f;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                f = 1.0f - random.NextFloat() * 2;

                (*particle).DeltaRotate = (emitter.KeyFrames[(*particle).KeyFrameIndex].Rotate + emitter.KeyFrames[(*particle).KeyFrameIndex].RotateVariance * f - (*particle).Rotate) * lifeTimeRev;
            }
            else
                (*particle).DeltaRotate = 0.0f;

            // This factor is always drawn. It either aims the frame at the next keyframe's
            // randomized frame or rerolls the emitter's base frame speed.
            f = 1.0f - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != 0)
                (*particle).FrameSpeed = (emitter.KeyFrames[(*particle).KeyFrameIndex].Frame + emitter.KeyFrames[(*particle).KeyFrameIndex].FrameVariance * f - (*particle).Frame) * lifeTimeRev;
            else
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * f;

            // The particle has a new segment to run.
            return true;
        }
        #endregion
    }
}
