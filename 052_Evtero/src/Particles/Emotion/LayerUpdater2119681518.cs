/*
 * Advances one particle layer per frame. Live particles age through their keyframes and are moved
 * by a small force model. Particles that die pass their state to the death layer as a new emitter
 * context. Each emitter context then spawns particles, first as a one-time burst and then as a
 * timed stream. Particles are packed Particle5750856 structs in the layer's byte buffer, read
 * through a pinned pointer, and ParticlesCount marks the live prefix. A new particle always gets
 * InitParticle and then NextKeyFrame before it is stepped: InitParticle sets its start state,
 * NextKeyFrame turns the gap to the next keyframe into per-second rates, ProcessLifeTime decides
 * when that gap is used up, and StepParticle applies the rates and forces.
 */
using System;
using System.Numerics;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2119681518 : Evtero.Particles.Emotion.LayerUpdater
    {
        /// <summary>
        /// The byte size of one particle is the stride of the packed buffer, which Update indexes
        /// by casting it to a Particle5750856 pointer.
        /// </summary>
        public override unsafe int ParticleSize { get { return sizeof(Particle5750856); } }

        /// <summary>
        /// Fills a slot from scratch, except for the Delta rates, which keep whatever the slot held
        /// before, so NextKeyFrame must run next. The callers pass delta as 0 for bursts and as a
        /// fraction in [0,1) for timed emission.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D randomValue, tmp;
            ref Emitter emitter = ref layer.Emitter;

            // The value 1 - 2r turns each random draw into a signed factor, so r = 0.25 gives 0.5
            // and r = 0.75 gives -0.5, and variance spreads both ways around the base value. Each
            // attribute below uses its own draw, so the order of draws decides which attribute
            // gets which value for a given seed.
            float tmpScale = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * tmpScale;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            //Position
            Vector2D deltaPosition = Vector2D.Zero;

            // The emit point is moved from Position toward PrevPosition by delta. With Position
            // (10,0), PrevPosition (0,0) and delta 0.6 the particle is emitted at (4,0), which
            // places particles spawned earlier in the frame nearer to where the emitter was.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

            // The emitter function's shape offset is jittered by up to PositionVariance per axis
            // and shifted by EmitterPosition relative to origin, all before the transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out tmp);

            randomValue.X = random.NextFloat();
            tmp.X += (randomValue.X * 2f - 1f) * emitter.PositionVariance.X;
            tmp.X += emitter.EmitterPosition.X - origin.X;

            randomValue.Y = random.NextFloat();
            tmp.Y += (randomValue.Y * 2f - 1f) * emitter.PositionVariance.Y;
            tmp.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform applies, so Position is an offset from
            // EmitPosition with no translation, and the physics treats it as the distance from the
            // emit point.
            particle->Position.X = transform.A * tmp.X + transform.B * tmp.Y;
            particle->Position.Y = transform.C * tmp.X + transform.D * tmp.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Direction
            tmp.X += emitter.DirectionOrigin.X;
            tmp.Y += emitter.DirectionOrigin.Y;

            if (tmp.X != 0 || tmp.Y != 0)
            {
                Vector2D.Normalize(in tmp, out tmp);
            }

            //Transform
            particle->Direction.X = transform.A * tmp.X + transform.B * tmp.Y;
            particle->Direction.Y = transform.C * tmp.X + transform.D * tmp.Y;

            tmpScale = 1f - random.NextFloat() * 2f;
            float tmpSpeed = emitter.Speed + emitter.SpeedVariance * tmpScale;

            particle->Direction.X *= tmpSpeed;
            particle->Direction.Y *= tmpSpeed;

            //Speed
            tmpScale = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * tmpScale;

            tmpScale = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * tmpScale;

            // Part of the context's velocity is added. For a death-layer context that velocity is
            // the dead particle's Direction.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            //Color
            tmpScale = 1f - random.NextFloat() * 2f;
            // Each channel blends keyframe 0 with the context colour by ColorInheritance. With a
            // key value of 1, a context value of 0 and an inheritance of 0.25 the channel starts
            // at 0.75 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * tmpScale;

            tmpScale = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * tmpScale;

            tmpScale = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * tmpScale;

            tmpScale = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * tmpScale;

            //Size
            tmpScale = 1f - random.NextFloat() * 2f;
            // Only the X size is kept. RenderSizeX mirrors SizeX.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * tmpScale;
            particle->RenderSizeX = particle->SizeX;

            //Rotate
            tmpScale = 1f - random.NextFloat() * 2f;
            // The starting rotation and frame come from keyframe 0, and the frame speed comes from
            // the emitter. NextKeyFrame may replace FrameSpeed right after.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * tmpScale;

            //Frame
            tmpScale = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * tmpScale;

            //FrameSpeed
            tmpScale = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * tmpScale;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 16 gives 0.016 s. The reciprocal turns the leftover
            // emission time into InitParticle's delta fraction.
            float timeInSeconds = frameTime * 0.001f;
            float timeInSeconds__1 = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            //context
            fixed (byte* particlesPtrMemory = layer.ParticlesData)
            {
                // The buffer stays pinned only inside this block, so the pointer must not outlive
                // it.
                Particle5750856* particles = (Particle5750856*)particlesPtrMemory;
                Layer deathLayer = layer.DeathLayer;

                // One stack context per frame holds the layer time and the scaled gravity and
                // wind, and every StepParticle call below shares it.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                //Step V.2
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime returns false once the particle's elapsed time reaches the
                    // start of its next keyframe; the particle then either advances a keyframe or
                    // dies, and i-- revisits the same slot, with the frame time taken back first so
                    // it is not added twice.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            //to eventfulldead
                            ref EmitterContext v = ref deathLayer.AddEmitter();
                            // The death context starts at the particle's rendered position, and
                            // PrevPosition equals Position, so its first emissions are not smeared
                            // along a path.
                            v.Position = particles[i].RenderPosition;
                            v.PrevPosition = v.Position;
                            v.Direction = particles[i].Direction;
                            v.Color.R = particles[i].ColorR;
                            v.Color.G = particles[i].ColorG;
                            v.Color.B = particles[i].ColorB;
                            v.Color.A = particles[i].ColorA;
                            v.Size.X = particles[i].RenderSizeX;
                            // The death layer will emit InitialParticleCount particles as a burst
                            // in its own Step VI.
                            v.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            v.EmitCount = 0;
                            v.LifeTime = particles[i].LifeTime;
                            v.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            // This is a swap-remove: the last live particle is copied into slot i,
                            // so particle order is not kept. When i is the last slot it copies
                            // onto itself and the loop ends.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Re-examines slot i: after a keyframe advance the same particle is
                        // checked again (this frame's time is taken back above, so it is added once),
                        // and after a death the slot holds the particle swapped in from the end.
                        i--;
                    }
                }
                #region Emitter Mode
                //Step VI
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // A negative ParticleLimit becomes a huge uint and is then clamped to Capacity, so
                // the limit is never above Capacity.
                uint emitterParticleCount = (uint)layer.EmitterEnvironment.ParticleLimit;
                
                if (emitterParticleCount > layer.Capacity)
                {
                    emitterParticleCount = layer.Capacity;
                }

                // Each context emits its pending burst at its current position (delta 0). A burst
                // cut short by the limit keeps its remaining count in EmitParticleCount, so it
                // continues next frame. These particles are not stepped until the next frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitterContexts[i];
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < emitterParticleCount)
                    {
                        InitParticle(random, layer, ref emitter, origin, transform, particles + layer.ParticlesCount, 0);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }


                //Step VII
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;


                // EmissionRate acts as seconds per particle, because accumulated seconds are spent
                // in steps of it. A value of 0 or less turns timed emission off.
                float timeRate = emitterEnvironment.EmissionRate;
                if (timeRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitterContexts[i];

                        emitter.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitter.ElapsedTime < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 means the context emits without a time limit.
                        if (emitterEnvironment.Duration != -1 && emitter.ElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The emission window is a fraction of the context's LifeTime. With a
                        // LifeTime of 2 and percents of 0.25 and 0.5, emission runs only between
                        // 0.5 s and 1 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            {
                                float minPercent = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
                                float maxPercent = emitterEnvironment.EndEmitTimePercent * emitter.LifeTime;
                                if (emitter.ElapsedTime < minPercent || emitter.ElapsedTime > maxPercent)
                                {
                                    continue;
                                }
                            }
                        }

                        // The time left over from earlier frames is added to this frame's time.
                        // With a rate of 0.01, EmitCount 0 and a frame of 0.025, tmp goes to 0.015
                        // and then 0.005, which emits two particles and keeps 0.005.
                        float tmp = emitter.EmitCount + timeInSeconds;
                        while (tmp >= timeRate && layer.ParticlesCount < emitterParticleCount)
                        {
                            tmp -= timeRate;

                            // The leftover time places and ages each new particle. A leftover of
                            // 0.015 in a 0.025 frame gives delta 0.6, the earlier-emitted
                            // particle, which is then stepped by 0.015 s.
                            InitParticle(random, layer, ref emitter, origin, transform, particles + layer.ParticlesCount, tmp * timeInSeconds__1);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, tmp);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, tmp);
                                layer.ParticlesCount++;
                            }
                        }

                        // The only way to get here is that the particle limit stopped the loop.
                        // Whole intervals are then dropped, so 0.037 with a rate of 0.01 keeps
                        // 0.007 instead of bursting later.
                        if (tmp >= timeRate)
                        {
                            tmp %= timeRate;
                        }

                        // When timeRate is greater than 0, the stored remainder is always below
                        // timeRate.
                        emitter.EmitCount = tmp;
                    }
                }
                #endregion

            }
        }

        /// <summary>
        /// The particle's time is advanced, and the method reports whether it is still before the
        /// start of the keyframe at KeyFrameIndex, which is the keyframe being approached. With a
        /// LifeTime of 2 and a StartTimePercent of 0.5 the boundary is at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by the layer scale once per frame, so StepParticle reads
        /// the scaled values from the context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds. Colour, size and rotation change linearly
        /// at their Delta rates, and the frame advances at FrameSpeed. Velocity is updated before
        /// position (semi-implicit Euler). RenderPosition adds a blend and a curve offset on top of
        /// the physical position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D resultantForce = Vector2D.Zero;

            float tmpT;
            Vector2D tmp, tmp2;

            //0001 LocalTangentRadiationPhysics
            if(particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(particle->Position, out tmp2);

                Vector2D tmpTangential = new Vector2D(tmp2.Y, -tmp2.X);
                tmp2.X *= particle->RadialAccel;
                tmp2.Y *= particle->RadialAccel;
                tmpTangential.X *= particle->TangentialAccel;
                tmpTangential.Y *= particle->TangentialAccel;

                resultantForce.X = tmp2.X + tmpTangential.X;
                resultantForce.Y = tmp2.Y + tmpTangential.Y;
            }

            resultantForce.X += context->Gravity.X;
            resultantForce.Y += context->Gravity.Y;

            //0002 MagneticPull Physics
            tmp.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            tmp.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(resultantForce, tmp, out resultantForce);

            //0003 AirResistance Physics
            tmp2.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            tmp2.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(resultantForce, tmp2, out resultantForce);


            particle->Direction.X += resultantForce.X * timeInSeconds;
            particle->Direction.Y += resultantForce.Y * timeInSeconds;

            // Position uses the velocity that was just updated.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly rather than the velocity, so it is neither
            // accumulated nor damped by air resistance.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            //0004 TargetOrbitalPhysics
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with the fraction of life used, times BlendAlphaMultiplier.
            // At half its life with a multiplier of 1 the particle is mixed halfway toward
            // BlendPosition.
            tmpT = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, tmpT, out particle->RenderPosition);

            //0005 CurveInterpolationOffsetPhysics
            tmpT = particle->ElapsedTime / particle->LifeTime;

            // The Bezier offset is sampled at the fraction of life used and added to the rendered
            // position.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, tmpT, out tmp);
            Vector2D.Add(particle->RenderPosition, tmp, out particle->RenderPosition);
        }

        /// <summary>
        /// Steps the particle onto its next keyframe and sets rates so that each flagged attribute
        /// reaches its target, including variance, exactly when that keyframe starts. It returns
        /// false only when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // On the last keyframe the particle dies unless Loopback restarts it from keyframe 0
            // with time reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                //To Death
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                // After a loopback only the index and time are reset. Colour, size and the other
                // values stay where they are, so the next segment blends from the current values
                // toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            // The flags come from the keyframe being left, not the one being entered.
            ref KeyFrame2 curKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = curKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float tmpDest;
            float scale, t;
            float r, g, b;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // tmpDest is one over the time left until the next keyframe. With a LifeTime of 2, a
            // StartTimePercent of 0.5 and 0.2 s elapsed it is 1.25, so alpha going from 1 to 0
            // gets DeltaColorA = -1.25 per second.
            tmpDest = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            //R
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                // A random value is drawn only for flagged attributes, so the flags change which
                // draws later attributes receive. An unflagged attribute gets a rate of 0 and
                // holds its value.
                scale = 1f - random.NextFloat() * 2f;
                t = nextKeyFrame.Color.R;
                particle->DeltaColorR = ((t + nextKeyFrame.ColorVariance.R * scale) - particle->ColorR) * tmpDest;
            }
            else particle->DeltaColorR = 0f;

            //G
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                scale = 1f - random.NextFloat() * 2f;
                r = nextKeyFrame.Color.G;
                particle->DeltaColorG = ((r + nextKeyFrame.ColorVariance.G * scale) - particle->ColorG) * tmpDest;
            }
            else particle->DeltaColorG = 0f;

            //B
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                scale = 1f - random.NextFloat() * 2f;
                g = nextKeyFrame.Color.B;
                particle->DeltaColorB = ((g + nextKeyFrame.ColorVariance.B * scale) - particle->ColorB) * tmpDest;
            }
            else particle->DeltaColorB = 0f;

            //A
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                scale = 1f - random.NextFloat() * 2f;
                b = nextKeyFrame.Color.A;
                particle->DeltaColorA = ((b + nextKeyFrame.ColorVariance.A * scale) - particle->ColorA) * tmpDest;
            }
            else particle->DeltaColorA = 0f;

            //SizeX
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                scale = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * scale) - particle->SizeX) * tmpDest;
            }
            else particle->DeltaSizeX = 0f;

            //Rotate
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                scale = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * scale) - particle->Rotate) * tmpDest;
            }
            else particle->DeltaRotate = 0f;

            // This draw happens whether or not the Frame flag is set. If the flag is set,
            // FrameSpeed is chosen to reach the target frame at the boundary. Otherwise FrameSpeed
            // is rerolled from the emitter.
            scale = 1f - random.NextFloat() * 2f;
            //Frame
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * scale) - particle->Frame) * tmpDest;
            }
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * scale; //初始化动画速度

            return true;
        }
    }
}
