/*
 * Emits, animates and retires particles for one layer, working on the layer's raw particle buffer
 * as an array of Particle16236616 structs. Update ages each live particle with ProcessLifeTime and
 * moves it with StepParticle, and calls NextKeyFrame when it reaches its keyframe target. A
 * particle with no keyframe left is removed and becomes an emitter context in the death layer.
 * Update then emits new particles through InitParticle: first the pending burst counts, then
 * particles spread over time at the environment's interval. InitParticle sets a particle's
 * starting state and NextKeyFrame then sets its per-second deltas toward the next keyframe.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2130167278 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads ParticlesData as a packed array of
        /// records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Fills one particle slot from the emitter settings, keyframe 0 and the emitting context;
        /// it leaves the per-second deltas unset, so callers follow it with NextKeyFrame. delta is
        /// the share of the frame to step back along the emitter's path, from 0 at its current
        /// position to 1 at its previous one.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D vector2D;
            Vector2D vector2D2;
            ref Emitter emitter = ref layer.Emitter;

            // srand maps a NextFloat value from 0..1 to 1..-1, so each variance is applied
            // symmetrically around its base value.
            float srand = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * srand;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D vector = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta; with Position (10,0),
            // PrevPosition (0,0) and delta 0.25 the particle starts at (7.5,0), so particles
            // emitted earlier in a frame trail behind a moving emitter.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vector);
            Vector2D.Multiply(in vector, delta, out vector);
            Vector2D.Add(in emitterContext.Position, in vector, out particle->EmitPosition);

            // The emitter function writes a local offset; variance and emitter offset are added to
            // it below before the transform is applied.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out vector2D);

            // The two random values in vector2D2 are kept, because they also choose the color mask
            // pixel below, so a particle's color follows where it landed inside the variance box.
            vector2D2.X = random.NextFloat();
            vector2D.X += (vector2D2.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            vector2D.X += emitter.EmitterPosition.X - origin.X;

            vector2D2.Y = random.NextFloat();
            vector2D.Y += (vector2D2.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            vector2D.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part (A,B,C,D) of the transform is applied, so Position is an offset
            // relative to EmitPosition and holds no translation.
            particle->Position.X = transform.A * vector2D.X + transform.B * vector2D.Y;
            particle->Position.Y = transform.C * vector2D.X + transform.D * vector2D.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The launch direction points from DirectionOrigin's negated offset through the
            // particle's spawn offset; the zero test keeps Normalize from dividing by a zero
            // length.
            vector2D.X += emitter.DirectionOrigin.X;
            vector2D.Y += emitter.DirectionOrigin.Y;
            if (vector2D.X != 0 || vector2D.Y != 0)
            {
                Vector2D.Normalize(in vector2D, out vector2D);
            }

            // Direction is transformed after normalizing, so any scale in the transform also
            // scales the launch speed.
            particle->Direction.X = transform.A * vector2D.X + transform.B * vector2D.Y;
            particle->Direction.Y = transform.C * vector2D.X + transform.D * vector2D.Y;

            srand = 1.0f - random.NextFloat() * 2.0f;
            // Speed is base speed plus or minus its variance; it multiplies the unit direction
            // into a velocity.
            float dirLenScale = emitter.Speed + emitter.SpeedVariance * srand;

            particle->Direction.X *= dirLenScale;
            particle->Direction.Y *= dirLenScale;

            srand = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * srand;

            srand = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * srand;

            // Inherited emitter velocity is added after the speed scaling, so SpeedInheritance is
            // not affected by Speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Pixel coordinates are truncated to integers; for a 4x3 mask with random values 0.5
            // and 1.0, x = (int)1.5 = 1 and y = 2, reading 32-bit pixel 1 + 2*4 = 9 in row-major
            // order.
            int colorMaskImageX = (int)(vector2D2.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorMaskImageY = (int)(vector2D2.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* pColorMaskImage = (uint*)emitter.ColorMaskImage;
            pColorMaskImage += colorMaskImageX + colorMaskImageY * emitter.ColorMaskImageSize.Width;
            Color srcColorMask = new Color { Argb = *pColorMaskImage };

            ColorF keyframeColorMask;
            // Mask channels are scaled from 0..255 to 0..1 and stored per particle so NextKeyFrame
            // can apply the same mask to later keyframe colors.
            keyframeColorMask.R = srcColorMask.R * (1.0f / 255);
            keyframeColorMask.G = srcColorMask.G * (1.0f / 255);
            keyframeColorMask.B = srcColorMask.B * (1.0f / 255);
            keyframeColorMask.A = srcColorMask.A * (1.0f / 255);

            srand = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = keyframeColorMask.R;
            particle->ColorR *= keyframeColorMask.R;
            // ColorInheritance blends the masked keyframe color with the context's color; color
            // 1.0, mask 0.5, inheritance 0.25 and context 0.8 give 0.5*0.75 + 0.8*0.25 = 0.575,
            // before the variance is added.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * srand;

            srand = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = keyframeColorMask.G;
            particle->ColorG *= keyframeColorMask.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * srand;

            srand = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = keyframeColorMask.B;
            particle->ColorB *= keyframeColorMask.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * srand;

            srand = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = keyframeColorMask.A;
            particle->ColorA *= keyframeColorMask.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * srand;

            srand = 1.0f - random.NextFloat() * 2.0f;
            // Size blends keyframe 0 with the context's size by SizeInheritance the same way,
            // without a mask, and the render size starts equal to it.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * srand;
            particle->RenderSizeX = particle->SizeX;

            srand = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * srand;
            particle->RenderSizeY = particle->SizeY;

            srand = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * srand;

            srand = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * srand;

            srand = 1.0f - random.NextFloat() * 2.0f;
            // In Update, NextKeyFrame runs right after this call and sets FrameSpeed again, either
            // toward the next keyframe's frame or from a new roll of the emitter's frame speed.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * srand;
        }

        /// <summary>
        /// Runs one frame for the layer in a fixed order: age, move or retire existing particles,
        /// then burst emission, then emission over time. Dead particles feed new emitter contexts
        /// into the death layer for that layer's own updates.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is taken in milliseconds; all particle timing below is in seconds, and
            // invTimeInSeconds converts leftover time into a share of the frame for InitParticle.
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1.0f / timeInSeconds;
            
            layer.ElapsedTime += timeInSeconds;

            // The buffer is pinned only for this block, so the particle pointers must not be kept
            // beyond it.
            fixed (byte* layerData = layer.ParticlesData)
            {
                var pParticles = (Particle16236616*)layerData;

                Layer deathLayer = layer.DeathLayer;
                // The scaled physics values are kept on the stack for this frame and shared by
                // every StepParticle call, including those for new particles.
                PhysicsEnvironmentContext* physicsEnvironment = stackalloc PhysicsEnvironmentContext[1];

                physicsEnvironment->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironment);

                // The loop index is moved back by hand when a slot must be checked again, either
                // after a keyframe change or after a swap removal.
                for (int particlesCount = 0; particlesCount < layer.ParticlesCount; particlesCount++)
                {
                    // A particle that is still before its keyframe target gets one physics step
                    // for the whole frame.
                    if (ProcessLifeTime(&pParticles[particlesCount], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironment, &pParticles[particlesCount], timeInSeconds);
                    }
                    else
                    {
                        // If another keyframe was entered, the same slot is checked again against
                        // the new keyframe target, with this frame's time taken back first so it is
                        // added once.
                        if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pParticles[particlesCount]))
                        {
                            pParticles[particlesCount].ElapsedTime -= timeInSeconds;
                            particlesCount--;
                            continue;
                        }
                        // The dead particle's render position, velocity, color, render size and
                        // life time seed a new death-layer emitter context.
                        ref EmitterContext deathEmitter = ref deathLayer.AddEmitter();
                        deathEmitter.Position = pParticles[particlesCount].RenderPosition;
                        // PrevPosition equals Position, so particles emitted from this context get
                        // no path interpolation.
                        deathEmitter.PrevPosition = deathEmitter.Position;
                        deathEmitter.Direction = pParticles[particlesCount].Direction;
                        deathEmitter.Color.R = pParticles[particlesCount].ColorR;
                        deathEmitter.Color.G = pParticles[particlesCount].ColorG;
                        deathEmitter.Color.B = pParticles[particlesCount].ColorB;
                        deathEmitter.Color.A = pParticles[particlesCount].ColorA;
                        deathEmitter.Size.X = pParticles[particlesCount].RenderSizeX;
                        deathEmitter.Size.Y = pParticles[particlesCount].RenderSizeY;
                        deathEmitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                        deathEmitter.EmitCount = 0.0f;
                        deathEmitter.LifeTime = pParticles[particlesCount].LifeTime;
                        // A failed roll sets ElapsedTime to float.MinValue, which stays negative
                        // however much time is added, so the context still gives its burst but
                        // never emits over time.
                        deathEmitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                        // Removal swaps the last particle into this slot; moving the index back
                        // makes the moved particle get its update this frame too.
                        layer.ParticlesCount--;
                        pParticles[particlesCount] = pParticles[layer.ParticlesCount];
                        particlesCount--;
                    }
                }

                // Prepare runs once, before any emission in this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;

                // A negative ParticleLimit turns into a very large uint in the cast and so ends up
                // clamped to Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Burst emission uses delta 0 and no aging; any count not emitted because the
                // limit was reached stays in EmitParticleCount for a later frame.
                for (int e = 0; e < layer.EmittersCount; e++)
                {
                    ref EmitterContext emitterContext = ref emitters[e];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &pParticles[layer.ParticlesCount], 0.0f);
                        // Burst particles start at KeyFrameIndex 0, so this sets their deltas
                        // toward keyframe 1.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the time between two emissions: time is accumulated in
                // EmitCount and one interval is taken off per particle.
                float invEmissionRate = environment.EmissionRate;

                if (invEmissionRate > 0)
                {
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref EmitterContext emitterContext = ref emitters[e];

                        // The context's time is advanced before the duration and window checks, so
                        // it counts time even while it is not emitting.
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means the context emits for as long as it lives.
                        if (environment.Duration == -1.0f || elapsedTime <= environment.Duration)
                        {
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                            {
                                // The emission window is a share of the context's own LifeTime;
                                // for the default 0..1 range this check is skipped.
                                float startTimeInSeconds = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endTimeInSeconds = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                // Leaving early skips the EmitCount update, so time outside the
                                // window does not build up.
                                if (emitterContext.ElapsedTime < startTimeInSeconds || emitterContext.ElapsedTime > endTimeInSeconds)
                                {
                                    continue;
                                }
                            }

                            // With an interval of 0.01, EmitCount 0.004 and a frame of 0.02 s,
                            // counter is 0.024: two particles are made with leftovers 0.014 and
                            // 0.004, and 0.004 carries over.
                            float counter = emitterContext.EmitCount + timeInSeconds;
                            float startRate = counter;
                            while (startRate >= invEmissionRate && layer.ParticlesCount < particleLimit)
                            {
                                startRate -= invEmissionRate;
                                // The leftover time sets both the path share and the age: with a
                                // frame of 0.02 s, leftover 0.014 gives delta 0.7 and the particle
                                // is aged 0.014 s, so earlier emissions are older and further
                                // back.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &pParticles[layer.ParticlesCount], startRate * invTimeInSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, startRate);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that is not kept is not counted, so the next emission
                                // overwrites its slot; it consumes its emission time but gives no
                                // death emitter.
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironment, &pParticles[layer.ParticlesCount], startRate);
                                    layer.ParticlesCount++;
                                }
                            }

                            // If the limit stopped emission, the backlog is cut to less than one
                            // interval; 0.035 with an interval of 0.01 becomes 0.005.
                            if (startRate >= invEmissionRate)
                            {
                                startRate %= invEmissionRate;
                            }

                            emitterContext.EmitCount = startRate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and returns true while the age is below the start time
        /// of its target keyframe (KeyFrameIndex, already moved on by NextKeyFrame); with LifeTime
        /// 2 and StartTimePercent 0.5 the boundary is 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Only gravity and wind are scaled by the layer scale; magnetic, resistance, blend and
        /// curve values are used unscaled in StepParticle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds: linear property deltas, then forces on
        /// velocity, then position, then render-only offsets that never feed back into Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            // Color, size and rotation change at the constant per-second rates set by
            // NextKeyFrame, so they reach the keyframe values at the keyframe time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D particleGravity = Vector2D.Zero;

            // Radial acceleration acts along the offset from the emit point, outward when
            // positive; a particle exactly at its emit point gets no radial or tangential push,
            // since its direction is undefined.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radialVec, tangentialVec;
                Vector2D.Normalize(in particle->Position, out radialVec);

                // The tangent is the radial unit vector turned by a quarter turn, (y, -x).
                tangentialVec = new Vector2D(radialVec.Y, -radialVec.X);

                radialVec.X *= particle->RadialAccel;
                radialVec.Y *= particle->RadialAccel;
                tangentialVec.X *= particle->TangentialAccel;
                tangentialVec.Y *= particle->TangentialAccel;

                particleGravity.X = radialVec.X + tangentialVec.X;
                particleGravity.Y = radialVec.Y + tangentialVec.Y;
            }

            particleGravity.X += context->Gravity.X;
            particleGravity.Y += context->Gravity.Y;

            Vector2D magneticVec, resistVec;
            // The magnetic pull grows with distance from MagneticPoint to the particle's physical
            // position, EmitPosition + Position, not to its render position.
            magneticVec.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticVec.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in particleGravity, in magneticVec, out particleGravity);

            // Air resistance is a drag proportional to the current velocity.
            resistVec.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistVec.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in particleGravity, in resistVec, out particleGravity);

            // Velocity is updated before position, so position moves with the new velocity of this
            // step.
            particle->Direction.X += particleGravity.X * timeInSeconds;
            particle->Direction.Y += particleGravity.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and adds nothing to velocity, so it carries no
            // momentum.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The render position is mixed toward BlendPosition by the life fraction times
            // BlendAlphaMultiplier, which grows from 0 as the particle ages.
            float tick = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, tick, out particle->RenderPosition);

            // A cubic Bezier offset sampled at the life fraction is added on top, so every
            // particle follows the same curve shape over its life.
            float factor = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, factor, out Vector2D offset);
            Vector2D.Add(in particle->RenderPosition, in offset, out particle->RenderPosition);  
        }

        /// <summary>
        /// Moves a particle on to its next keyframe and sets per-second deltas that bring each
        /// flagged property from its current value to the next keyframe's value plus variance.
        /// Returns false when the particle has no keyframe left, which Update treats as death.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // A particle at its last keyframe lives on only if looping is on, there are at
                // least two keyframes and its LifeTime is positive.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                // Looping restarts the age and index but keeps the current property values, so the
                // next interpolation starts from where the particle is now.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 fromKeyFrameInfo = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left choose which properties are animated;
            // properties without a flag get a zero delta and hold their value.
            ParticlesFlags flags = fromKeyFrameInfo.UpdateFlags;

            particle->KeyFrameIndex++;

            float duration, srand;
            float min;

            ref KeyFrame2 nextKeyFrameInfo = ref keyframes[particle->KeyFrameIndex];
            // duration is the reciprocal of the time left until the next keyframe starts; with 0.3
            // s left it is about 3.33 per second.
            duration = 1.0f / (nextKeyFrameInfo.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                srand = 1.0f - random.NextFloat() * 2.0f;
                // The target color is masked like the starting color; current 0.2, target 1.0 with
                // mask 0.5 and 0.3 s left give a delta of (0.5 - 0.2) / 0.3 = 1.0 per second,
                // before variance.
                min = nextKeyFrameInfo.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (min + nextKeyFrameInfo.ColorVariance.R * srand - particle->ColorR) * duration;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                srand = 1.0f - random.NextFloat() * 2.0f;
                min = nextKeyFrameInfo.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (min + nextKeyFrameInfo.ColorVariance.G * srand - particle->ColorG) * duration;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                srand = 1.0f - random.NextFloat() * 2.0f;
                min = nextKeyFrameInfo.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (min + nextKeyFrameInfo.ColorVariance.B * srand - particle->ColorB) * duration;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                srand = 1.0f - random.NextFloat() * 2.0f;
                min = nextKeyFrameInfo.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (min + nextKeyFrameInfo.ColorVariance.A * srand - particle->ColorA) * duration;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            // Size and rotation targets use the next keyframe values plus variance with no mask.
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                srand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyFrameInfo.Size.X + nextKeyFrameInfo.SizeVariance.X * srand - particle->SizeX) * duration;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                srand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (nextKeyFrameInfo.Size.Y + nextKeyFrameInfo.SizeVariance.Y * srand - particle->SizeY) * duration;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                srand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (nextKeyFrameInfo.Rotate + nextKeyFrameInfo.RotateVariance * srand - particle->Rotate) * duration;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This random value is drawn whether or not the Frame flag is set, so the number of
            // draws per call does not depend on that flag.
            srand = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrameInfo.Frame + nextKeyFrameInfo.FrameVariance * srand - particle->Frame) * duration;
            }
            else
            {
                // Without the Frame flag, the frame speed is rolled again from the emitter's
                // settings instead of being aimed at a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * srand;
            }

            return true;
        }
    }
}
