/*
 * Advances one particle layer per frame and spawns new particles into its raw particle buffer.
 * Update ages and steps every live particle, moves it to its next keyframe when its current
 * segment ends, and removes it when no keyframe is left. It then emits queued burst particles and
 * time-rate particles from each emitter context, up to the layer's particle limit. InitParticle
 * sets a new particle's lifetime, position, velocity and keyframe-0 attributes, and NextKeyFrame
 * computes per-second deltas toward the following keyframe. ProcessLifeTime adds age and tests it
 * against that keyframe's start, and StepParticle applies the deltas and forces. NextKeyFrame must
 * follow InitParticle, because only it fills the deltas that StepParticle reads.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2119681516 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; the layer's ParticlesData byte buffer is addressed as
        /// an array of these.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Fills a new particle record from the emitter settings, keyframe 0 and the emitter
        /// context. delta says how far back along this frame's emitter movement the particle was
        /// born: 0 puts EmitPosition at the context's Position, 1 at PrevPosition, 0.5 halfway.
        /// Position holds only the offset from EmitPosition, and the keyframe deltas are left for
        /// NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856 * particle, float delta)
        {
            Vector2D r;
            Vector2D pos;

            ref Emitter emitter = ref layer.Emitter;

            // Signed variance factor: a draw from 0 to 1 becomes 1 down to -1, so each Variance
            // field spreads its base value both ways, e.g. LifeTime 2 with LifeTimeVariance 0.5
            // gives 1.5 to 2.5.
            float t = 1 - (random.NextFloat() * 2);

            //Fetch Particle LiftTime
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;
            // Age and keyframe index start at zero; the NextKeyFrame call after this method moves
            // the index to 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            //Fetch Particle Position
            Vector2D prevPosOffset;
            // Example: Position (10,0), PrevPosition (0,0) and delta 0.25 give offset (-2.5,0) and
            // EmitPosition (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevPosOffset);
            Vector2D.Multiply(in prevPosOffset, delta, out prevPosOffset);
            Vector2D.Add(in emitterContext.Position, in prevPosOffset, out particle->EmitPosition);

            // Emit supplies the shape offset; Update calls Prepare before any emission so these
            // parameters are ready.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out pos);

            r.X = random.NextFloat();
            // Each axis is jittered by up to plus or minus PositionVariance, then shifted by the
            // emitter position relative to origin.
            pos.X += ((r.X * 2) - 1) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;

            r.Y = random.NextFloat();
            pos.Y += ((r.Y * 2) - 1) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, so the offset is rotated or scaled but
            // not translated; placement comes from EmitPosition.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

            //Fetch Prealculate next Particle Render Poistioon
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Fetch Particle Direction
            pos.X += emitter.DirectionOrigin.X;
            pos.Y += emitter.DirectionOrigin.Y;

            // A zero vector is left at zero, so such a particle gets no velocity from Speed and
            // moves only by inherited velocity and forces.
            if (pos.X != 0f || pos.Y != 0f)
            {
                Vector2D.Normalize(in pos, out pos);
            }

            // The transform runs after normalizing, so a scaling transform also changes the final
            // speed.
            particle->Direction.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Direction.Y = transform.C * pos.X + transform.D * pos.Y;

            t = 1 - (random.NextFloat() * 2);
            float spd = emitter.Speed + emitter.SpeedVariance * t;
            particle->Direction.X *= spd;
            particle->Direction.Y *= spd;


            t = 1 - (random.NextFloat() * 2);
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;

            t = 1 - (random.NextFloat() * 2);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;

            // Added after the speed scaling, so SpeedInheritance 1 adds the context's full
            // Direction unchanged.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            //Fetch Particle Colour
            t = 1 - (random.NextFloat() * 2);
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Lerp between keyframe and context color, then variance: keyframe R 1, context R 0
            // and ColorInheritance 0.25 give 0.75 before the variance is added.
            particle->ColorR = (particle->ColorR * (1f - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t;
            t = 1 - (random.NextFloat() * 2);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = (particle->ColorG * (1f - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;
            t = 1 - (random.NextFloat() * 2);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = (particle->ColorB * (1f - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t;
            t = 1 - (random.NextFloat() * 2);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = (particle->ColorA * (1f - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * t;

            //Fetch Particle Size
            t = 1 - (random.NextFloat() * 2);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = (particle->SizeX * (1f - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
            // Only the X size is tracked, and RenderSizeX mirrors it as the drawn value.
            particle->RenderSizeX = particle->SizeX;

            //Fetch Particle Rotation
            t = 1 - (random.NextFloat() * 2);
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * t;

            //Fetch Particle Frame
            t = 1 - (random.NextFloat() * 2);
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t;

            //Fetch Particle FrameSpeed
            t = 1 - (random.NextFloat() * 2);
            // This value is replaced by NextKeyFrame, which both emission paths call right after
            // this method.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
        }

        /// <summary>
        /// frameTime is in milliseconds. Order matters: existing particles are aged before emission
        /// so new ones are not stepped twice, the emitter function is prepared before Emit runs,
        /// and bursts go before timed emission, both bounded by the same limit.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            // Turns leftover emission time into the 0..1 delta that InitParticle takes.
            float timeInSecondsInv = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // The byte buffer is pinned so it can be addressed as particle records; every pointer
            // below is valid only inside this block.
            fixed (byte * pData = layer.ParticlesData)
            {
                Particle5750856 * pParticles = (Particle5750856 *)pData;

                //Transform
                PhysicsEnvironmentContext physicsEnvContext = new PhysicsEnvironmentContext();
                physicsEnvContext.ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are scaled once per update into the context shared by every
                // StepParticle call.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, &physicsEnvContext);

                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // True means the particle is still before its target keyframe and is just
                    // stepped; false means its segment ended during this frame.
                    if (ProcessLifeTime(&pParticles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, &physicsEnvContext, &pParticles[i], timeInSeconds);
                    }
                    else
                    {
                        //Tring to find a keyframe
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pParticles[i]))
                        {
                            //Destroying Particle
                            layer.ParticlesCount--;
                            // Swap-remove: the last live particle is copied into slot i, so
                            // particle order is not kept.
                            pParticles[i] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the time just added, because the revisit through --i runs
                            // ProcessLifeTime again against the new keyframe; this way a particle
                            // can pass several keyframes in one frame.
                            pParticles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Revisits slot i, which now holds either the same particle with a new
                        // keyframe or the particle moved from the end.
                        --i;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] contextList = layer.EmitterContexts;
                int emitterscount = layer.EmittersCount;

                // The limit is the smaller of ParticleLimit and Capacity; a negative ParticleLimit
                // wraps to a large unsigned value and so ends up at Capacity.
                uint limit2 = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit2 > layer.Capacity)
                    limit2 = (uint)layer.Capacity;

                for (int i = 0; i < emitterscount; ++i)
                {
                    ref EmitterContext emitterContext = ref contextList[i];

                    // EmitParticleCount is a queued burst emitted all at once.
                    while (emitterContext.EmitParticleCount > 0)
                    {
                        // Breaking here keeps the remaining EmitParticleCount, so the rest of the
                        // burst comes out in later updates once slots are free.
                        if (layer.ParticlesCount >= limit2)
                            break;

                        // Burst particles start at the context's current position (delta 0) and
                        // are not stepped until the next update.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &pParticles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);
                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment sharedContext = ref layer.EmitterEnvironment;

                //Fetching Emit Rate
                float emitRate = sharedContext.EmissionRate;

                // Ignore a zero or negative.
                if (emitRate > 0f)
                {
                    // EmissionRate acts as seconds per particle: EmitCount accumulates time, and
                    // one particle is emitted each time it reaches emitRate.
                    for (int i = 0; i < emitterscount; ++i)
                    {
                        ref EmitterContext emitterContext = ref contextList[i];

                        // Context time advances before the checks, so a context waiting out a
                        // negative time still counts toward zero.
                        emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;

                        // Duration check.
                        if ((sharedContext.Duration == -1.0f) || (emitterContext.ElapsedTime <= sharedContext.Duration))
                        {
                            //Determine emit bounds
                            if (sharedContext.StartEmitTimePercent != 0f || sharedContext.EndEmitTimePercent != 1f)
                            {
                                // Emission is limited to a window of the context's lifetime:
                                // StartEmitTimePercent 0.2, EndEmitTimePercent 0.5 and LifeTime 10
                                // allow it only from 2 to 5 seconds.
                                float begin = sharedContext.StartEmitTimePercent * emitterContext.LifeTime;
                                float end = sharedContext.EndEmitTimePercent * emitterContext.LifeTime;

                                //Out of bounds
                                if (emitterContext.ElapsedTime < begin || emitterContext.ElapsedTime > end)
                                {
                                    continue;
                                }
                            }

                            // Emit if the emit count is exceeded.
                            float emitCount = emitterContext.EmitCount + timeInSeconds;
                            // Example: EmitCount 0.01, a 0.016 s frame and emitRate 0.01 give
                            // 0.026. Two particles are emitted, with leftovers 0.016 and 0.006, so
                            // deltaTime is 1 and 0.375. The earlier particle is placed nearer
                            // PrevPosition, and 0.006 is carried over.
                            while ((emitCount >= emitRate) && (layer.ParticlesCount < limit2))
                            {
                                emitCount -= emitRate;

                                //Calc time pass while emitting a particle
                                float deltaTime = emitCount * timeInSecondsInv;

                                //Initialize Particle
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &pParticles[layer.ParticlesCount], deltaTime);

                                // Sets deltas toward keyframe 1 before the particle is aged, as in
                                // the burst path.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);

                                //Add particle to particle list, if born time is not over.
                                bool kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // If the leftover time already carries the particle past its
                                // target keyframe, it keeps advancing with no extra time until a
                                // keyframe lies ahead. If none does, ParticlesCount is not raised
                                // and the next emission reuses the slot.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Steps the kept particle by the time it has existed this
                                    // frame, so particles born earlier in the frame are further
                                    // along.
                                    StepParticle(in layer.PhysicsEnvironment, &physicsEnvContext, &pParticles[layer.ParticlesCount], emitCount);

                                    layer.ParticlesCount++;
                                }
                            }

                            // The loop can only stop at or above emitRate when the limit is
                            // reached; the modulo cuts that backlog to under one interval so it is
                            // not all emitted later.
                            if(emitCount >= emitRate)
                                emitCount %= emitRate;

                            // The carried remainder is stored per context, so contexts keep
                            // independent emission timing.
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Adds age and reports whether the particle is still before its target keyframe's start;
        /// LifeTime 2 and StartTimePercent 0.5 return true while ElapsedTime is under 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856 * particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent *  particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer scale into the per-update context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext * context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Applies the current keyframe deltas, then integrates velocity and position over
        /// timeInSeconds. Forces build one acceleration: radial and tangential terms relative to
        /// the emit point, gravity, a pull toward MagneticPoint and air drag.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext * context, Particle5750856 * particle, float timeInSeconds)
        {
            //Update Colour
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            //Update Size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSizeX is refreshed after every step so it follows the interpolated size.
            particle->RenderSizeX = particle->SizeX;

            //Update Rotation
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            //Update Frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            //Update Position
            Vector2D accel = Vector2D.Zero;

            //Radial and Tangential accel
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D distVector;
                // Radial and tangential acceleration need a direction from the emit point, so they
                // are skipped when the particle sits exactly on it.
                Vector2D.Normalize(in particle->Position, out distVector);

                // The radial direction turned a quarter turn: (1,0) gives (0,-1).
                Vector2D tangDir = new Vector2D(distVector.Y, -distVector.X);

                distVector.X *= particle->RadialAccel;
                distVector.Y *= particle->RadialAccel;

                tangDir.X *= particle->TangentialAccel;
                tangDir.Y *= particle->TangentialAccel;

                accel.X = distVector.X + tangDir.X;
                accel.Y = distVector.Y + tangDir.Y;
            }

            //Other accel
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            Vector2D magneticDir;
            // Spring-like pull: the force grows with the distance from the particle's absolute
            // position (EmitPosition plus Position) to MagneticPoint.
            magneticDir.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticDir.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in magneticDir, out accel);

            Vector2D airResistic;
            // Drag opposes the current velocity in proportion to its size.
            airResistic.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistic.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in airResistic, out accel);

            //apply acceleration
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            // Velocity is updated before position, so this step's acceleration already affects
            // this step's movement.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            //apply wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind moves the position directly without changing Direction, so air resistance does
            // not damp it.
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            //Update RenderPosition
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Blend
            float blendAlpha = particle->ElapsedTime / particle->LifeTime;
            // The weight for Mix grows with the age fraction scaled by BlendAlphaMultiplier,
            // pulling the stepped position toward BlendPosition as the particle ages.
            blendAlpha = blendAlpha * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            Vector2D curve;
            float bezierAlpha = particle->ElapsedTime / particle->LifeTime;
            // The Bezier point at the age fraction is added as an offset on top of the position,
            // not used in its place.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, bezierAlpha, out curve);
            Vector2D.Add(in particle->RenderPosition, in curve, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to the next keyframe and sets each attribute's per-second delta so it
        /// reaches the target values when that keyframe starts. Returns false when the last
        /// keyframe is reached and it cannot loop, which makes Update remove the particle.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856 * particle)
        {
            //IF it's the last keyframe
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes to interpolate between and a
                // positive lifetime. Otherwise the particle ends.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // Next KeyFrame.
            ref KeyFrame2 thisKeyframe = ref keyframes[particle->KeyFrameIndex];
            // Update flags come from the keyframe being left and choose which attributes change
            // over the coming segment; a cleared flag sets the delta to zero so that value holds.
            ParticlesFlags updateFlags = thisKeyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            float timeToKeyframe, rand, tempColor, cR, cG, cB, cA;
            // timeToKeyframe is the inverse of the time left until the target keyframe starts, so
            // each delta is a rate: ColorA going from 1 to 0 with 0.5 s left gives timeToKeyframe
            // 2 and DeltaColorA -2.
            ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];

            //Calculating least time to the keyframe
            timeToKeyframe = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            //Calculate new Delta_
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1 - (random.NextFloat() * 2);
                tempColor = nextKeyframe.Color.R;
                // The variance is drawn once per segment, so each particle aims at its own target
                // value.
                particle->DeltaColorR = (tempColor + (nextKeyframe.ColorVariance.R * rand) - particle->ColorR) * timeToKeyframe;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1 - (random.NextFloat() * 2);
                cG = nextKeyframe.Color.G;
                particle->DeltaColorG = (cG + (nextKeyframe.ColorVariance.G * rand) - particle->ColorG) * timeToKeyframe;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1 - (random.NextFloat() * 2);
                cB = nextKeyframe.Color.B;
                particle->DeltaColorB = (cB + (nextKeyframe.ColorVariance.B * rand) - particle->ColorB) * timeToKeyframe;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1 - (random.NextFloat() * 2);
                cA = nextKeyframe.Color.A;
                particle->DeltaColorA = (cA + (nextKeyframe.ColorVariance.A * rand) - particle->ColorA) * timeToKeyframe;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1 - (random.NextFloat() * 2);
                particle->DeltaSizeX = (nextKeyframe.Size.X + (nextKeyframe.SizeVariance.X * rand) - particle->SizeX) * timeToKeyframe;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                rand = 1 - (random.NextFloat() * 2);
                particle->DeltaRotate = (nextKeyframe.Rotate + (nextKeyframe.RotateVariance * rand) - particle->Rotate) * timeToKeyframe;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }
            // Drawn before the flag test so one draw serves either branch.
            rand = 1 - (random.NextFloat() * 2);
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed is set to reach the target frame at the
                // keyframe; without it, a new emitter frame speed is drawn.
                particle->FrameSpeed = (nextKeyframe.Frame + (nextKeyframe.FrameVariance * rand) - particle->Frame) * timeToKeyframe;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }
            return true;
        }
    }
}
