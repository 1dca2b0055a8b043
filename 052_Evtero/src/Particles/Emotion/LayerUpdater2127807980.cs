/*
 * Advances one layer of 2D particles per frame and spawns new ones, working in place on a packed
 * byte buffer of particle records. Update first ages each live particle. ProcessLifeTime adds
 * elapsed time and tests whether the particle is still before its next keyframe, StepParticle
 * integrates color, size, frame and motion, and NextKeyFrame either sets new per-second rates or
 * ends the particle. Update then emits each emitter context's pending burst count and any
 * time-based emission. InitParticle builds a new record from emitter settings, random variance, a
 * color-mask image and inherited context values, and NextKeyFrame must follow it before the
 * particle is stepped.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Particle updater for one particle record layout. It relies on layer.ParticlesData holding
    /// layer.ParticlesCount records of type Particle13877320 back to back.
    /// </summary>
    public class LayerUpdater2127807980 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record; Update casts layer.ParticlesData to an array of records with
        /// this stride.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);
        
        /// <summary>
        /// Fills a fresh record in place. The delta parameter is a fraction of the current frame,
        /// not seconds: 0 places the particle at the context's current position and larger values
        /// move it back toward PrevPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D a;
            Vector2D b;

            ref Emitter emitter = ref layer.Emitter;

            // 1 - 2 * NextFloat maps a 0..1 draw to 1..-1, so each variance spreads a value
            // symmetrically around its base; the same pattern repeats for every randomized
            // property below.
            float v1 = 1 - (random.NextFloat() * 2);
            (*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * v1);

            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;
            
            Vector2D emitterPosDelta = new Vector2D();
            // The spawn point is interpolated along the emitter's movement in this frame. With
            // fraction 0.25, EmitPosition = Position + 0.25 * (PrevPosition - Position), a quarter
            // of the way back to where the emitter was.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterPosDelta);
            Vector2D.Multiply(in emitterPosDelta, delta, out emitterPosDelta);

            Vector2D.Add(in emitterContext.Position, in emitterPosDelta, out (*particle).EmitPosition);
            
            // The emitter function's shape offset is the starting value of b, which the following
            // lines add to.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out b);
            
            // a.X and a.Y are kept after jittering the position because they are reused below to
            // pick the color-mask pixel. The mask therefore maps onto the position-variance
            // rectangle.
            a.X = random.NextFloat();
            b.X += ((a.X * 2) - 1) * (emitter.PositionVariance).X;
            // Emitter position is made relative to origin before the 2x2 transform (A B / C D) is
            // applied, so it is rotated and scaled about origin. Position stays relative to
            // EmitPosition.
            b.X += (emitter.EmitterPosition).X - origin.X;
            
            a.Y = random.NextFloat();
            b.Y += ((a.Y * 2) - 1) * (emitter.PositionVariance).Y;
            b.Y += (emitter.EmitterPosition).Y - origin.Y;
            
            (*particle).Position.X = (transform.A * b.X) + (transform.B * b.Y);
            (*particle).Position.Y = (transform.C * b.X) + (transform.D * b.Y);

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Direction is the offset from the emitter plus DirectionOrigin, so particles fly
            // radially away from that shifted point.
            b.X += (emitter.DirectionOrigin).X;
            b.Y += (emitter.DirectionOrigin).Y;

            // Normalizing is skipped for a zero vector, which leaves the direction zero and the
            // particle starting with only inherited speed.
            if (b.X != 0 || b.Y != 0)
                Vector2D.Normalize(in b, out b);

            (*particle).Direction.X = (transform.A * b.X) + (transform.B * b.Y);
            (*particle).Direction.Y = (transform.C * b.X) + (transform.D * b.Y);

            v1 = 1 - (random.NextFloat() * 2);
            float speed = (emitter.Speed) + ((emitter.SpeedVariance) * v1);
            
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            v1 = 1 - (random.NextFloat() * 2);
            (*particle).RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * v1);
            
            v1 = 1 - (random.NextFloat() * 2);
            (*particle).TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * v1);
            
            (*particle).Direction.X += emitterContext.Direction.X * (emitter.SpeedInheritance);
            (*particle).Direction.Y += emitterContext.Direction.Y * (emitter.SpeedInheritance);

            // Example: a.X = 0.5 with a 64-pixel-wide mask gives (int)(0.5 * 63) = 31. Subtracting
            // 1 keeps the column within 0..Width-1 for draws below 1.
            int colorMaskImageX = (int) (a.X * ((int) (emitter.ColorMaskImageSize).Width - 1));
            int colorMaskImageY = (int) (a.Y * ((int) (emitter.ColorMaskImageSize).Height - 1));
            
            // ColorMaskImage is read as 32-bit ARGB pixels stored row by row.
            uint* pRGB = (uint*)(IntPtr) emitter.ColorMaskImage;
            
            // Row-major index: column plus row times Width.
            pRGB += colorMaskImageX + (colorMaskImageY * ((int) (emitter.ColorMaskImageSize).Width));

            Color pixel;
            pixel.Argb = *pRGB;

            ColorF m;
            // Multiplying by 1/255 turns each 0..255 channel into 0..1.
            m.R = (pixel.R * 0.003921569f);
            m.G = (pixel.G * 0.003921569f);
            m.B = (pixel.B * 0.003921569f);
            m.A = (pixel.A * 0.003921569f);

            // For each channel, the keyframe-0 color is tinted by the mask, then blended with the
            // context color by ColorInheritance (0 keeps the keyframe color, 1 takes the context
            // color), then varied. The mask factor is stored so NextKeyFrame can tint later
            // targets the same way.
            v1 = 1 - (random.NextFloat() * 2);

            (*particle).ColorR = (layer.KeyFrames[0].Color).R;
            (*particle).ColorMaskR = m.R;
            (*particle).ColorR *= m.R;
            (*particle).ColorR = ((*particle).ColorR * (1 - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
            (*particle).ColorR += (layer.KeyFrames[0].ColorVariance).R * v1;

            v1 = 1 - (random.NextFloat() * 2);
            (*particle).ColorG = (layer.KeyFrames[0].Color).G;
            (*particle).ColorMaskG = m.G;
            (*particle).ColorG *= m.G;
            (*particle).ColorG = ((*particle).ColorG * (1 - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
            (*particle).ColorG += (layer.KeyFrames[0].ColorVariance).G * v1;

            v1 = 1 - (random.NextFloat() * 2);
            (*particle).ColorB = (layer.KeyFrames[0].Color).B;
            (*particle).ColorMaskB = m.B;
            (*particle).ColorB *= m.B;
            (*particle).ColorB = ((*particle).ColorB * (1 - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
            (*particle).ColorB += (layer.KeyFrames[0].ColorVariance).B * v1;

            v1 = 1 - (random.NextFloat() * 2);
            (*particle).ColorA = (layer.KeyFrames[0].Color).A;
            (*particle).ColorMaskA = m.A;
            (*particle).ColorA *= m.A;
            (*particle).ColorA = ((*particle).ColorA * (1 - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
            (*particle).ColorA += (layer.KeyFrames[0].ColorVariance).A * v1;

            // Size follows the color recipe without the mask. RenderSizeX starts equal to SizeX.
            v1 = 1 - (random.NextFloat() * 2);
            (*particle).SizeX = (layer.KeyFrames[0].Size).X;
            (*particle).SizeX = ((*particle).SizeX * (1 - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
            (*particle).SizeX += (layer.KeyFrames[0].SizeVariance).X * v1;
            (*particle).RenderSizeX = (*particle).SizeX;

            // Both the starting frame and the frame speed get their own random draw.
            v1 = 1 - (random.NextFloat() * 2);
            (*particle).Frame = (layer.KeyFrames[0].Frame) + (layer.KeyFrames[0].FrameVariance * v1);

            v1 = 1 - (random.NextFloat() * 2);
            (*particle).FrameSpeed = (emitter.FrameSpeed) + ((emitter.FrameSpeedVariance) * v1);
        }

        /// <summary>
        /// Runs removal and stepping first, then burst emission, then rate emission. Newly emitted
        /// particles are therefore not stepped by the first loop in the same call.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds. For example, 20 ms gives delta 0.02 s, and rev = 50
            // converts a particle age in seconds into a fraction of this frame.
            float delta = frameTime * 0.001f;
            float rev = 1.0f / delta;
            
            layer.ElapsedTime += delta;

            // The buffer stays pinned for the whole update because every particle access below
            // goes through raw pointers.
            fixed(byte* pParticlesData = layer.ParticlesData)
            {
                var pParticles = (Particle13877320*) pParticlesData;
                
                // The scaled physics values live on the stack and last only for this call.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                (*context).ElapsedTime = layer.ElapsedTime;
                
                // Gravity and wind are scaled by scale once per call rather than once per
                // particle.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // The index is not advanced after a keyframe change or a removal, so the same slot
                // is examined again.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Returns true while the particle has not yet reached the start of the
                    // keyframe it is heading to.
                    if (ProcessLifeTime(&pParticles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &pParticles[i], delta);
                    }
                    else
                    {
                        // NextKeyFrame returning false means the particle has ended.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[i]))
                        {
                            // Swap-remove: the last record is copied into slot i, so particle
                            // order is not preserved. The moved record has not yet been processed
                            // this frame, and it is handled when slot i is revisited.
                            layer.ParticlesCount--;
                            pParticles[i] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime will add delta again on the revisit, so it is taken
                            // back here to avoid counting it twice.
                            pParticles[i].ElapsedTime -= delta;
                        }
                        
                        i--;
                    }
                }

                // Prepare runs before any Emit call made through InitParticle in this frame.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                
                uint particleLimit = (uint) layer.EmitterEnvironment.ParticleLimit;
                
                // The limit is capped at Capacity, so the slot written at
                // pParticles[layer.ParticlesCount] never goes past Capacity.
                if (particleLimit > (layer.Capacity))
                    particleLimit = (layer.Capacity);

                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref EmitterContext emitter = ref emitterContexts[ emitterIndex ];
                    // Pending burst particles that hit the limit stay in EmitParticleCount and are
                    // tried again on a later call.
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // Fraction 0 spawns exactly at the context's current position. The new
                        // particle is not aged or stepped this frame.
                        InitParticle(random, layer, ref emitter, origin, transform, &pParticles[layer.ParticlesCount], 0);
                        // NextKeyFrame moves the particle toward keyframe 1 and sets its rates.
                        // Its result is ignored here, so the particle is counted even if it could
                        // not advance.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }
                
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds between particles, since v is compared with it and
                // reduced by it. Zero or a negative value turns off rate emission.
                float emitTime = emitterEnvironment.EmissionRate;
                
                if (emitTime > 0.0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitter = ref emitterContexts[emitterIndex];
                        // Each context keeps its own clock, and it advances even while outside the
                        // duration or time window.
                        float elapsedTime = (emitter.ElapsedTime) = (emitter.ElapsedTime) + (delta);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Duration -1 means emission never stops.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window check is skipped only for the full range 0 to 1.
                            // Otherwise emission is limited to that share of the context's
                            // LifeTime.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float start = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
                                float end = emitterEnvironment.EndEmitTimePercent * emitter.LifeTime;
                                if (emitter.ElapsedTime < start || emitter.ElapsedTime > end)
                                    continue;
                            }

                            // EmitCount carries over the time left from earlier frames that was
                            // not enough for a whole particle.
                            float v = emitter.EmitCount + delta;

                            // Example: delta 0.02, EmissionRate 0.005 and carry 0. The loop spawns
                            // four particles with remaining times 0.015, 0.01, 0.005 and 0, which
                            // is 75%, 50%, 25% and 0% of the way back toward PrevPosition.
                            while (v >= emitTime && layer.ParticlesCount < particleLimit)
                            {
                                v -= emitTime;
                                
                                // v * rev is the particle's age as a fraction of this frame, so
                                // older particles spawn nearer to where the emitter was.
                                InitParticle(random, layer, ref emitter, origin, transform, &pParticles[layer.ParticlesCount], v * rev);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);
                                
                                // The new particle is advanced by its own age v so that particles
                                // spawned within one frame are staggered rather than bunched
                                // together. If that time passes a keyframe, the particle moves on
                                // to its next keyframe as a live particle does, and it is not
                                // counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, v);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that is not kept leaves ParticlesCount unchanged, so
                                // the next spawn overwrites its slot.
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, context, &pParticles[layer.ParticlesCount], v);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This is reached only when the particle limit stopped the loop. Whole
                            // intervals that could not be spent are dropped so no backlog builds
                            // up. For example, 0.012 with rate 0.005 becomes 0.002.
                            if (v >= emitTime)
                                v %= emitTime;

                            // The remainder is stored for the next frame.
                            emitter.EmitCount = v;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and tests it against the start of the keyframe at
        /// KeyFrameIndex, which after NextKeyFrame is the target keyframe. Example: LifeTime 2 and
        /// StartTimePercent 0.5 make the boundary 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < ((keyFrames[(*particle).KeyFrameIndex]).StartTimePercent * (*particle).LifeTime);
        }
        
        /// <summary>
        /// Writes gravity and wind, each combined with scale, into the per-call context that
        /// StepParticle reads.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(scale, environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// One explicit integration step of length timeInSeconds. Color, size and frame change by
        /// their per-second rates, acceleration updates Direction (used as velocity), and velocity
        /// then moves Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;

            (*particle).RenderSizeX = (*particle).SizeX;
            
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Radial and tangential acceleration are measured from the spawn point, because
            // Position is relative to EmitPosition.
            Vector2D vAccel = Vector2D.Zero;

            // They are skipped at the spawn point itself, where the direction cannot be
            // normalized.
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D radialAccel = new Vector2D();
                Vector2D.Normalize(in (*particle).Position, out radialAccel);
                
                // (y, -x) is the radial unit vector turned a quarter turn, so tangential
                // acceleration makes the particle circle its spawn point.
                Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);
                
                radialAccel.X *= (*particle).RadialAccel;
                radialAccel.Y *= (*particle).RadialAccel;
                
                tangentialAccel.X *= (*particle).TangentialAccel;
                tangentialAccel.Y *= (*particle).TangentialAccel;
                
                vAccel.X = radialAccel.X + tangentialAccel.X;
                vAccel.Y = radialAccel.Y + tangentialAccel.Y;
            }

            // Gravity changes velocity, while wind below is added straight to position.
            vAccel.X += (*context).Gravity.X;
            vAccel.Y += (*context).Gravity.Y;

            Vector2D magneticAccel = new Vector2D();
            
            // The pull toward MagneticPoint grows with distance from the particle's absolute
            // position, like a spring scaled by MagneticForce.
            magneticAccel.X = ((physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce);
            magneticAccel.Y = ((physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce);
            
            Vector2D.Add(in vAccel, in magneticAccel, out vAccel);

            Vector2D dragForce = new Vector2D();
            // Drag is proportional to velocity and opposes it.
            dragForce.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            dragForce.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in vAccel, in dragForce, out vAccel);

            (*particle).Direction.X += vAccel.X * timeInSeconds;
            (*particle).Direction.Y += vAccel.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // The blend toward BlendPosition and the Bezier offset below change only
            // RenderPosition. RenderPosition is rebuilt from EmitPosition + Position each step, so
            // these offsets never build up in the simulated motion. Blend weight grows from 0 with
            // age as a share of LifeTime times BlendAlphaMultiplier.
            float blendAlpha = ((*particle).ElapsedTime / (*particle).LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out (*particle).RenderPosition);

            // The curve is sampled at the particle's age as a share of LifeTime, and that point is
            // added as an offset.
            float bezierTime = (*particle).ElapsedTime / (*particle).LifeTime;
            Vector2D cbBezier = new Vector2D();
            
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2,
                physicsEnvironment.EndPoint, bezierTime, out cbBezier);
            
            Vector2D.Add((*particle).RenderPosition, cbBezier, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Advances KeyFrameIndex by one and sets per-second rates that take each flagged property
        /// from its current value to the next keyframe's value exactly when that keyframe starts.
        /// It returns false when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // On the last keyframe, looping restarts the particle at keyframe 0 with its elapsed
            // time reset, so the loop lasts one full lifetime again. A particle with no lifetime
            // ends even with Loopback.
            if ((*particle).KeyFrameIndex >= (keyframes.Length - 1))
            {
                // The particle ends without Loopback, with fewer than two keyframes, or with a
                // lifetime of zero or less.
                if (!(emitter.Loopback) || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                    return false;
                
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }

            // The flags of the keyframe being left decide which properties change on the way to
            // the next one.
            ref KeyFrame2 currentFrame = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags flags = currentFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float timeDelta, v, v2, r, g, b, a;

            ref KeyFrame2 nextFrame = ref keyframes[(*particle).KeyFrameIndex];
            // timeDelta is one over the time left until the next keyframe starts. Example:
            // LifeTime 2, next start 0.75 and elapsed 1.0 leave 0.5 s, so timeDelta is 2.
            timeDelta = 1f / ((nextFrame.StartTimePercent * ((*particle).LifeTime)) - ((*particle).ElapsedTime));

            // Example: ColorR 0.2 moving to a target of 0.8 over 0.5 s gives DeltaColorR = 0.6 * 2
            // = 1.2 per second. If the flag is unset, the rate is 0 and the channel stays where it
            // is.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                v = 1 - (random.NextFloat() * 2);
                // The target is tinted by the mask stored at spawn, so the mask color stays in
                // effect across keyframes.
                r = nextFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = ((r + ((nextFrame.ColorVariance.R) * v)) - (*particle).ColorR) * timeDelta;
            }
            else
            {
                (*particle).DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                v = 1 - (random.NextFloat() * 2);
                g = nextFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = ((g + ((nextFrame.ColorVariance.G) * v)) - (*particle).ColorG) * timeDelta;
            }
            else
            {
                (*particle).DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                v = 1 - (random.NextFloat() * 2);
                b = nextFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = ((b + ((nextFrame.ColorVariance.B) * v)) - (*particle).ColorB) * timeDelta;
            }
            else
            {
                (*particle).DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                v = 1 - (random.NextFloat() * 2);
                a = nextFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = ((a + ((nextFrame.ColorVariance.A) * v)) - (*particle).ColorA) * timeDelta;
            }
            else
            {
                (*particle).DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                v = 1 - (random.NextFloat() * 2);
                (*particle).DeltaSizeX = (((nextFrame.Size.X) + ((nextFrame.SizeVariance.X) * v)) - (*particle).SizeX) * timeDelta;
            }
            else
            {
                (*particle).DeltaSizeX = 0;
            }
            
            // This draw happens whether or not the Frame flag is set, so the number of random
            // values used here does not depend on that flag.
            v2 = 1 - (random.NextFloat() * 2);
            // With the flag set, FrameSpeed is chosen to reach the target frame at the keyframe
            // boundary. Otherwise a fresh speed is drawn from the emitter settings.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = ((nextFrame.Frame) + ((nextFrame.FrameVariance) * v2) - (*particle).Frame) * timeDelta;
            }
            else
            {
                (*particle).FrameSpeed = (emitter.FrameSpeed) + ((emitter.FrameSpeedVariance) * v2);
            }

            return true;
        }
        
#pragma warning disable 649

        /// <summary>
        /// Per-call physics values shared by all particles in one Update. Gravity and wind are
        /// already scaled, and ElapsedTime is copied from the layer.
        /// </summary>
        protected struct PhysicsEnvironmentContext
        {
            public Vector2D Gravity;
            public Vector2D Wind;
            
            public float ElapsedTime;
        }

#pragma warning restore 649
    }
}
