/*
 * Runs a keyframed 2D particle simulation for one layer, working directly on raw unmanaged
 * particle memory. Update first ages each live particle. It steps the particle with StepParticle
 * while it is still before its target keyframe. Otherwise NextKeyFrame either sets up
 * interpolation toward the following keyframe or retires the particle, which spawns a context in
 * the death layer carrying its last state. Update then fills free slots from each emitter
 * context's pending burst count and from a time-accumulated emission rate, and InitParticle seeds
 * each new particle. NextKeyFrame writes per-second deltas that StepParticle adds every step, so
 * both depend on the particle's KeyFrameIndex and ElapsedTime staying in step.
 */
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1056425982 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets layer.ParticlesData as an array of Particle16236616, so this byte
        /// size is the stride of one particle slot.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Seeds one particle slot from the emitter description and one emitter context. delta is a
        /// fraction of the current frame that moves the spawn point back toward the context's
        /// previous position: 0 spawns at the current position. Every random draw uses the pattern
        /// 1 - 2r, so if r lies in [0,1] each variance is applied anywhere in [-variance,
        /// +variance].
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D emitPosition, position;

            float source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * source;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            Vector2D velocity = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. For example, with
            // Position (10,0), PrevPosition (0,0) and delta 0.375, the particle spawns at
            // (6.25,0). This spreads particles emitted within one frame along the path the context
            // moved.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out velocity);
            Vector2D.Multiply(in velocity, delta, out velocity);
            Vector2D.Add(in emitterContext.Position, in velocity, out (*particle).EmitPosition);
            
            // The emitter's shape function supplies the base offset. Jitter and the emitter's
            // offset from origin are added to it before the transform.
            emitter.Function.Function(random, emitter, out position);

            // These two random fractions do double duty: they set the position jitter here, and
            // they set the color-mask sample point further down.
            emitPosition.X = random.NextFloat();
            position.X += ((emitPosition.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            emitPosition.Y = random.NextFloat();
            position.Y += ((emitPosition.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * position.X + transform.B * position.Y;
            (*particle).Position.Y = transform.C * position.X + transform.D * position.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            source = 1.0f - (random.NextFloat() * 2.0f);
            // The angle is in degrees before conversion, and the resulting unit direction is
            // rotated by the same transform as the position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * source), out float x, out float y);
            (*particle).Direction.X = transform.A * x + transform.B * y;
            (*particle).Direction.Y = transform.C * x + transform.D * y;

            source = 1.0f - (random.NextFloat() * 2.0f);
            float speed = emitter.Speed + emitter.SpeedVariance * source;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * source;
            source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * source;

            // SpeedInheritance
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps the jitter fractions onto mask pixel coordinates. For example, width 64 and a
            // fraction of 0.5 give (int)(0.5 * 63) = 31. Scaling by size - 1 keeps a fraction
            // below 1 inside the row.
            int maskX = (int)(emitPosition.X * (emitter.ColorMaskImageSize.Width - 1));
            int maskY = (int)(emitPosition.Y * (emitter.ColorMaskImageSize.Height - 1));

            // The mask is read as packed 32-bit pixels in row-major order, indexed as x + y *
            // width.
            uint* imagePixels = (uint*)emitter.ColorMaskImage;
            imagePixels += maskX + maskY * emitter.ColorMaskImageSize.Width;

            Color imageColor;
            imageColor.Argb = *imagePixels;

            ColorF imageColorF;
            // Converts the 0..255 channels to 0..1 factors. The same factor is kept in ColorMask
            // so NextKeyFrame can scale later keyframe colors by it.
            imageColorF.R = imageColor.R * (1.0f / 255.0f);
            imageColorF.G = imageColor.G * (1.0f / 255.0f);
            imageColorF.B = imageColor.B * (1.0f / 255.0f);
            imageColorF.A = imageColor.A * (1.0f / 255.0f);

            source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorR = emitter.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = imageColorF.R;
            (*particle).ColorR *= imageColorF.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += emitter.KeyFrames[0].ColorVariance.R * source;

            source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorG = emitter.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = imageColorF.G;
            (*particle).ColorG *= imageColorF.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += emitter.KeyFrames[0].ColorVariance.G * source;

            source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorB = emitter.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = imageColorF.B;
            (*particle).ColorB *= imageColorF.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += emitter.KeyFrames[0].ColorVariance.B * source;

            source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).ColorA = emitter.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = imageColorF.A;
            (*particle).ColorA *= imageColorF.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += emitter.KeyFrames[0].ColorVariance.A * source;

            // Size follows the same inheritance blend as color but is not scaled by the mask.
            // RenderSize starts equal to Size.
            source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeX = emitter.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += emitter.KeyFrames[0].SizeVariance.X * source;
            (*particle).RenderSizeX = (*particle).SizeX;

            source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeY = emitter.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += emitter.KeyFrames[0].SizeVariance.Y * source;
            (*particle).RenderSizeY = (*particle).SizeY;

            source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * source;

            source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * source;

            // This FrameSpeed holds only until NextKeyFrame, which runs right after InitParticle
            // and may replace it.
            source = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * source;
        }

        /// <summary>
        /// frameTime is in milliseconds. Particle removal uses swap-with-last, so the order of
        /// particles in the buffer is not stable across frames.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            // The reciprocal turns leftover emission time into the delta fraction passed to
            // InitParticle.
            float timeInSecondsReverse = 1.0f / timeInSeconds;

            // Pins the managed byte buffer so it can be addressed as particle pointers for the
            // whole update.
            fixed (byte* pFist = layer.ParticlesData)
            {
                Particle16236616* particle = (Particle16236616*)pFist;
                Layer deathLayer = layer.DeathLayer;

                Emitter emitter = layer.Emitter;

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // While the particle is still before its target keyframe it is only stepped.
                    // Otherwise it has reached or passed that keyframe this frame.
                    if (ProcessLifeTime(&particle[i], emitter.KeyFrames, timeInSeconds))
                    {
                        StepParticle(emitter, &particle[i], timeInSeconds);
                    }
                    else
                    {
                        // Returning false means no further keyframe and no loop, so the particle
                        // dies here.
                        if (NextKeyFrame(random, emitter, &particle[i]) == false)
                        {
                            ref EmitterContext deathEmitterContext = ref deathLayer.AddEmitter();
                            // The death context starts at the particle's last rendered position.
                            // Setting PrevPosition equal to it makes the interpolation in
                            // InitParticle add no offset.
                            deathEmitterContext.Position = particle[i].RenderPosition;
                            deathEmitterContext.PrevPosition = deathEmitterContext.Position;
                            deathEmitterContext.Direction = particle[i].Direction;
                            deathEmitterContext.Color.R = particle[i].ColorR;
                            deathEmitterContext.Color.G = particle[i].ColorG;
                            deathEmitterContext.Color.B = particle[i].ColorB;
                            deathEmitterContext.Color.A = particle[i].ColorA;
                            deathEmitterContext.Size.X = particle[i].SizeX;
                            deathEmitterContext.Size.Y = particle[i].SizeY;
                            // Queues the death layer's initial burst. That layer's own Update
                            // emits it through EmitParticleCount.
                            deathEmitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            deathEmitterContext.EmitCount = 0.0f;
                            // Copying the particle's lifetime makes the death emitter's
                            // Start/EndEmitTimePercent window scale to it.
                            deathEmitterContext.LifeTime = particle[i].LifeTime;
                            // When the probability roll fails, the age is set to a huge negative
                            // value. The generator adds frame time to it and compares it with
                            // minTime, so the EmitTimes check does not pass for ordinary window
                            // starts. The initial burst still happens.
                            deathEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                            layer.ParticlesCount--;
                            // Swap-remove: the last live particle moves into slot i. The i-- below
                            // then processes that moved particle on the next pass.
                            particle[i] = particle[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime will add timeInSeconds again on the retry.
                            // Subtracting it first keeps the age correct. After a loopback this
                            // makes the age end at 0 rather than a full frame ahead.
                            particle[i].ElapsedTime -= timeInSeconds;
                        }
                        // Revisits index i in both branches: either the swapped-in particle or the
                        // same particle, now aimed at its next keyframe.
                        i--;
                    }
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit becomes a very large uint here and is then clamped to
                // Capacity, so the buffer bound always caps emission.
                uint particleLimit = (uint)emitter.ParticleLimit;

                // UnlimitedParticleCount
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Drains each context's burst count up to the limit. Any count left when the
                    // layer is full stays pending for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // A delta of 0 spawns the particle exactly at the context's current
                        // position. The burst particles are not aged this frame.
                        InitParticle(random, emitter, ref emitterContext, origin, transform, &particle[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, emitter, &particle[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate is used as the seconds between particles: emitCount accumulates
                // time and each particle uses up one interval.
                float emitRecipRate = emitter.EmissionRate;
                // Generator
                if (emitRecipRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // Each context keeps its own age. That age drives both the Duration cutoff
                        // and the emit window.
                        emitterContext.ElapsedTime += timeInSeconds;
                        float elapsedTime = emitterContext.ElapsedTime;

                        // NoDuration
                        if (emitter.Duration == -1.0f || elapsedTime <= emitter.Duration)
                        {
                            // The emit window is expressed as fractions of the context's LifeTime.
                            // For example, LifeTime 2 with 0.25..0.75 emits from 0.5 s up to, but
                            // not including, 1.5 s.
                            float minTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float maxTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                            // EmitTimes
                            if (emitterContext.ElapsedTime >= minTime && emitterContext.ElapsedTime < maxTime)
                            {
                                // Carries over the fractional time from earlier frames. For
                                // example, an interval of 0.01 with 0.004 left plus a 16 ms frame
                                // gives 0.020, which emits two particles and leaves 0.0.
                                float emitCount = emitterContext.EmitCount + timeInSeconds;

                                while (emitCount >= emitRecipRate && layer.ParticlesCount < particleLimit)
                                {
                                    emitCount -= emitRecipRate;

                                    // The leftover time after each interval is how long ago, in
                                    // seconds, the particle was emitted within this frame.
                                    // Dividing by the frame length gives the spawn fraction for
                                    // InitParticle.
                                    InitParticle(random, emitter, ref emitterContext, origin, transform, &particle[layer.ParticlesCount], emitCount * timeInSecondsReverse);
                                    NextKeyFrame(random, emitter, &particle[layer.ParticlesCount]);

                                    // Ages the new particle by that leftover time at once. If it
                                    // would already pass its first keyframe, ParticlesCount is not
                                    // incremented and the slot is simply overwritten later.
                                    if (ProcessLifeTime(&particle[layer.ParticlesCount], emitter.KeyFrames, emitCount))
                                    {
                                        StepParticle(emitter, &particle[layer.ParticlesCount], emitCount);
                                        layer.ParticlesCount++;
                                    }
                                }

                                // Reached only when the layer filled up. Reducing modulo the
                                // interval drops the backlog instead of releasing a burst once
                                // slots free up.
                                if (emitCount >= emitRecipRate)
                                {
                                    emitCount %= emitRecipRate;
                                }

                                emitterContext.EmitCount = emitCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the step to the particle's age. It returns true while the age is below the start
        /// time of the keyframe the particle is heading to. For example, LifeTime 2 and
        /// StartTimePercent 0.5 stay true until the age reaches 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Color, size, rotation and frame change linearly
        /// by the deltas from NextKeyFrame. Velocity gets radial and tangential acceleration about
        /// the emit point, plus gravity, a spring-like pull toward MagneticPoint and air
        /// resistance. Viscosity then damps the velocity, and wind moves the position directly.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle16236616* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            (*particle).Frame += (timeInSeconds * (*particle).FrameSpeed);

            Vector2D accel = Vector2D.Zero;
            Vector2D velocity;
            Vector2D normalized = default;

            // Skips radial and tangential acceleration at the emit point itself, where there is no
            // direction to normalize.
            if (((*particle).Position.X != 0) || ((*particle).Position.Y != 0))
            {
                Vector2D.Normalize(in (*particle).Position, out normalized);

                // The tangential direction is the radial unit vector turned a quarter turn,
                // perpendicular to the line from the emit point.
                Vector2D tangential = new Vector2D(normalized.Y, -normalized.X);

                normalized.X *= (*particle).RadialAccel;
                normalized.Y *= (*particle).RadialAccel;

                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;

                accel.X = normalized.X + tangential.X;
                accel.Y = normalized.Y + tangential.Y;
            }

            accel.X += description.Gravity.X;
            accel.Y += description.Gravity.Y;

            // The pull grows with distance from MagneticPoint, measured from the unblended
            // position, and is scaled by MagneticForce.
            velocity.X = (description.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * description.MagneticForce;
            velocity.Y = (description.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * description.MagneticForce;
            Vector2D.Add(in accel, in velocity, out accel);

            // A drag term proportional to the current velocity and opposing it.
            velocity.X = -(*particle).Direction.X * description.AirResistance;
            velocity.Y = -(*particle).Direction.Y * description.AirResistance;
            Vector2D.Add(in accel, in velocity, out accel);

            (*particle).Direction.X += accel.X * timeInSeconds;
            (*particle).Direction.Y += accel.Y * timeInSeconds;

            // Damping is raised to the whole number of milliseconds in the step. For example, 0.99
            // over a 16 ms step gives about 0.851. A 16.7 ms step also uses 16, and a step under 1
            // ms applies no damping.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            (*particle).Direction.X *= viscosity;
            (*particle).Direction.Y *= viscosity;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += description.Wind.X * timeInSeconds;
            (*particle).Position.Y += description.Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // BlendPosition
            float blendPercent = (*particle).ElapsedTime / (*particle).LifeTime * description.BlendAlphaMultiplier;
            // Pulls the drawn position toward BlendPosition more as the particle ages. For
            // example, half its lifetime with a multiplier of 1 gives a blend factor of 0.5.
            // Position itself is untouched, so the physics continues from the unblended point.
            Vector2D.Mix(in (*particle).RenderPosition, in description.BlendPosition, blendPercent, out (*particle).RenderPosition);
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle16236616* particle)
        {
            // On the last keyframe, a particle either restarts at keyframe 0 with its age reset,
            // or reports false so the caller removes it. A particle with no lifetime ends even
            // with Loopback.
            if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (emitter.Loopback == false || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0)
                {
                    return false;
                }

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            // The flags of the keyframe being left decide which properties change on the way to
            // the next one. A property whose flag is off gets a delta of 0 and holds its value.
            ref KeyFrame2 frame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];

            ParticlesFlags updateFlags = frame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float timeInSecondsReverse, source, rrResult, ggResult, bbResult, aaResult;

            ref KeyFrame2 nextFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            // The reciprocal of the seconds remaining until the next keyframe starts. For example,
            // LifeTime 2, StartTimePercent 0.5 and age 0.2 give 1 / 0.8 = 1.25. Each delta below
            // is then (target - current) * 1.25, which reaches the target in 0.8 s.
            timeInSecondsReverse = 1.0f / (nextFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            // ColorRVariance
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                source = 1.0f - (random.NextFloat() * 2.0f);
                // Target colors are scaled by the mask value sampled at spawn, so the mask tint
                // carries through every keyframe.
                rrResult = nextFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = ((rrResult + nextFrame.ColorVariance.R * source) - (*particle).ColorR) * timeInSecondsReverse;
            }
            else
            {
                (*particle).DeltaColorR = 0.0f;
            }

            // ColorGVariance
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                source = 1.0f - (random.NextFloat() * 2.0f);
                ggResult = nextFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = ((ggResult + nextFrame.ColorVariance.G * source) - (*particle).ColorG) * timeInSecondsReverse;
            }
            else
            {
                (*particle).DeltaColorG = 0.0f;
            }

            // ColorBVariance
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                source = 1.0f - (random.NextFloat() * 2.0f);
                bbResult = nextFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = ((bbResult + nextFrame.ColorVariance.B * source) - (*particle).ColorB) * timeInSecondsReverse;
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }

            // ColorAVariance
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                source = 1.0f - (random.NextFloat() * 2.0f);
                aaResult = nextFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = ((aaResult + nextFrame.ColorVariance.A * source) - (*particle).ColorA) * timeInSecondsReverse;
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }

            // SizeXVariance
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                // Size targets use the keyframe value plus variance, without mask scaling.
                source = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaSizeX = ((nextFrame.Size.X + nextFrame.SizeVariance.X * source) - (*particle).SizeX) * timeInSecondsReverse;
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }

            // SizeYVariance
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                source = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaSizeY = ((nextFrame.Size.Y + nextFrame.SizeVariance.Y * source) - (*particle).SizeY) * timeInSecondsReverse;
            }
            else
            {
                (*particle).DeltaSizeY = 0.0f;
            }

            // RotateVariance
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                source = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaRotate = ((nextFrame.Rotate + nextFrame.RotateVariance * source) - (*particle).Rotate) * timeInSecondsReverse;
            }
            else
            {
                (*particle).DeltaRotate = 0.0f;
            }

            // FlipFromKeyFrames
            source = 1.0f - (random.NextFloat() * 2.0f);
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = ((nextFrame.Frame + nextFrame.FrameVariance * source) - (*particle).Frame) * timeInSecondsReverse;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * source;
            }

            // True means the particle continues, with KeyFrameIndex now pointing at the keyframe
            // it is heading to.
            return true;
        }
    }
}
