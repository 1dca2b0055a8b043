/*
 * Runs one layer of a 2D particle system over fixed-size particle records stored in the layer's
 * byte buffer. Update first ages each live particle. Particles still short of their next keyframe
 * are stepped by StepParticle, and the rest are either moved on by NextKeyFrame or dropped. It
 * then emits pending burst counts and timed emission, all capped by one particle limit.
 * InitParticle sets a new particle's start state from the emitter, its context, the transform and
 * keyframe 0, and NextKeyFrame must then give it per-second rates before StepParticle can animate
 * it. TransformPhysicsParameters fills the stack-allocated physics context that every StepParticle
 * call in the frame shares.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater that treats the layer's ParticlesData as an array of Particle7848008 records
    /// and the layer's keyframes as KeyFrame2 entries.
    /// </summary>
    public class LayerUpdater2121778684: LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the same type Update uses when it casts the
        /// ParticlesData buffer.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle7848008);
            }
        }

        /// <summary>
        /// Sets every field of a freshly claimed particle slot, except the keyframe rates that
        /// NextKeyFrame fills next. delta is the part of the frame, from 0 to 1, that has passed
        /// since the particle should have spawned. It places the emit point between the context's
        /// current and previous positions.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Vector2D tempVector2D;
            Vector2D tempVector2D2;
            
            ref Emitter emitter = ref layer.Emitter;

            // Turns a random value between 0 and 1 into one between -1 and 1, so each variance
            // spreads both ways: LifeTime 2 with variance 0.5 gives 1.5 to 2.5. The same mapping
            // is repeated before every randomised field below.
            float value = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // EmitPosition = Position + (PrevPosition - Position) * delta. A delta of 0, as burst
            // emission passes, puts the particle at the current position, and 0.5 puts it halfway
            // back to the previous one.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tempVector2D);
            Vector2D.Multiply(in tempVector2D, delta, out tempVector2D);
            Vector2D.Add(in emitterContext.Position, in tempVector2D, out particle->EmitPosition);

            // The emitter function's shape offset is then widened by a symmetric position variance
            // and shifted by the emitter position relative to origin. The transform is applied
            // only after that.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out tempVector2D2);

            tempVector2D.X = random.NextFloat();
            tempVector2D2.X += (tempVector2D.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            tempVector2D2.X += emitter.EmitterPosition.X - origin.X;

            tempVector2D.Y = random.NextFloat();
            tempVector2D2.Y += (tempVector2D.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            tempVector2D2.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is kept as an offset from EmitPosition after the 2x2 transform (x' = A x +
            // B y, y' = C x + D y). StepParticle uses this offset for radial and tangential
            // acceleration, so it must stay relative.
            particle->Position.X = transform.A * tempVector2D2.X + transform.B * tempVector2D2.Y;
            particle->Position.Y = transform.C * tempVector2D2.X + transform.D * tempVector2D2.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            value = 1.0f - random.NextFloat() * 2.0f;
            float xValue, yValue;
            // The angle is in degrees with symmetric variance. The unit direction goes through the
            // same transform as the position and is then scaled by speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * value), out xValue, out yValue);

            particle->Direction.X = transform.A * xValue + transform.B * yValue;
            particle->Direction.Y = transform.C * xValue + transform.D * yValue;

            value = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * value;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;

            // Inherited emitter velocity is added after scaling by speed, so it is not multiplied
            // by the particle's own speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            value = 1.0f - random.NextFloat() * 2.0f;
            // Each channel lerps keyframe 0's value toward the emitter context's value by
            // ColorInheritance and then adds variance. For example, R 1.0 with context R 0 and
            // inheritance 0.25 gives 0.75 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;
            // The render size starts equal to the size. StepParticle keeps copying it each step.
            particle->RenderSizeX = particle->SizeX;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * value;
            particle->RenderSizeY = particle->SizeY;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are processed first, so slots freed by dead
        /// particles can be reused by the emission passes in the same call.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // A single context, valid only during this call, that holds the frame's scaled gravity
            // and wind for every StepParticle call.
            PhysicsEnvironmentContext* physicsEnvironment = stackalloc PhysicsEnvironmentContext[1];

            // For example, 16 ms gives 0.016 s and delta 62.5. Multiplying leftover seconds by
            // delta turns them into a fraction of the frame for InitParticle.
            float timeInSeconds = frameTime * 0.001f;
            float delta = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // Pinning keeps the particle pointers valid while the loops below write through them.
            fixed(byte *particlesData = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008*)particlesData;
                physicsEnvironment->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironment);
                for(int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // Both outcomes decrement i, so the same slot is looked at again. That slot
                    // holds either the particle moved in from the end, which has not been
                    // processed yet, or the same particle aimed at its new keyframe.
                    if(ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironment, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if(!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Swap-remove keeps the live particles packed in slots 0 to
                            // ParticlesCount-1, though their order is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This undoes the time ProcessLifeTime just added, because
                            // re-examining the slot adds it again, so the frame is counted once. A
                            // looped particle, reset to age 0 by NextKeyFrame, ends up back at 0
                            // after the re-add.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                // The emitter function is prepared once per frame, before any InitParticle call
                // uses it.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The limit is clamped to Capacity so that the writes to particles[ParticlesCount]
                // stay inside the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if(particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                for(int i = 0; i < layer.EmittersCount; ++i)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Burst emission places particles at the context's current position with no
                    // catch-up time. Any count left over when the limit is reached stays in
                    // EmitParticleCount for a later frame.
                    while(emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);
                        // InitParticle leaves KeyFrameIndex at 0, and this call aims the particle
                        // at keyframe 1 with its rates.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is used as seconds per particle, because leftover time is compared
                // against it. Zero or below turns timed emission off.
                float emissionRate = emitterEnvironment.EmissionRate;
                if(emissionRate > 0)
                {
                    for(int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        float emitterElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if(emitterElapsedTime < 0) continue;

                        // A Duration of -1 means the context emits without a time limit.
                        if(emitterEnvironment.Duration == -1 || emitterElapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window check runs only when the window is not the full 0 to 1.
                            // For example, start 0.2 and end 0.8 with a context LifeTime of 5
                            // allow emission only between 1 and 4 seconds.
                            if(emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float minEmitterElapsedTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float maxEmitterElapsedTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if(emitterContext.ElapsedTime < minEmitterElapsedTime || emitterContext.ElapsedTime > maxEmitterElapsedTime)
                                    continue;
                            }

                            // EmitCount holds leftover seconds carried over from earlier frames.
                            // For example, 0 carried, a 0.016 s frame and a rate of 0.005 leave
                            // 0.011, 0.006 and 0.001 in turn. Those are frame fractions 0.6875,
                            // 0.375 and 0.0625, so the first particle spawns nearest the previous
                            // position, and 0.001 is stored.
                            float timeLeft = emitterContext.EmitCount + timeInSeconds;
                            while(timeLeft >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                timeLeft -= emissionRate;
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], timeLeft * delta);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, timeLeft);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if(kept)
                                {
                                    // The new particle is advanced by its own leftover time, so
                                    // particles that spawned earlier in the frame have already
                                    // moved further.
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironment, &particles[layer.ParticlesCount], timeLeft);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This runs only when the particle limit stopped the loop. The modulo
                            // drops whole intervals of backlog: 0.012 with a rate of 0.005 keeps
                            // 0.002.
                            if(timeLeft >= emissionRate)
                                timeLeft %= emissionRate;
                            emitterContext.EmitCount = timeLeft;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the frame time to the particle's age and returns true while the age is still before
        /// its target keyframe, StartTimePercent * LifeTime. For example, LifeTime 2 and start 0.5
        /// return true while the age is below 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Only gravity and wind are scaled by scale. The magnetic, resistance, blend and curve
        /// values are read unscaled from the environment in StepParticle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Applies the per-second rates set by NextKeyFrame to colour, size, rotation and frame,
        /// then integrates forces and builds the render position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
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

            Vector2D tempVector2D;
            Vector2D vector2D = Vector2D.Zero;

            // Radial and tangential acceleration are skipped when the offset from EmitPosition is
            // zero, since the offset then has no direction. Radial acts along the offset and
            // tangential along its perpendicular (y, -x).
            if(particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out tempVector2D);
                Vector2D perpTempVector2D = new Vector2D(tempVector2D.Y, -tempVector2D.X);
                tempVector2D.X *= particle->RadialAccel;
                tempVector2D.Y *= particle->RadialAccel;
                perpTempVector2D.X *= particle->TangentialAccel;
                perpTempVector2D.Y *= particle->TangentialAccel;
                vector2D.X = tempVector2D.X + perpTempVector2D.X;
                vector2D.Y = tempVector2D.Y + perpTempVector2D.Y;
            }

            vector2D.X += context->Gravity.X;
            vector2D.Y += context->Gravity.Y;

            // The magnetic pull grows with the distance from the particle's world position
            // (EmitPosition + Position) to MagneticPoint.
            tempVector2D.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            tempVector2D.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in vector2D, in tempVector2D, out vector2D);

            // Air resistance is a drag in proportion to the current velocity, pointing the other
            // way.
            tempVector2D.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            tempVector2D.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in vector2D, in tempVector2D, out vector2D);

            // The velocity is updated before the position, so the position moves with this step's
            // new velocity.
            particle->Direction.X += vector2D.X * timeInSeconds;
            particle->Direction.Y += vector2D.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts the position directly and does not build up in Direction.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The render position is mixed toward BlendPosition by the age fraction times the
            // multiplier. For example, age 1 of LifeTime 2 with a multiplier of 0.5 gives 0.25.
            float percent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, percent, out particle->RenderPosition);

            // ElapsedTime is reset only on loopback, so t follows the particle's age across its
            // whole lifetime when it offsets the render position along the Bezier curve.
            float t = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out tempVector2D);
            Vector2D.Add(in particle->RenderPosition, in tempVector2D, out particle->RenderPosition);
        }

        /// <summary>
        /// Advances the particle to its next keyframe and sets each rate so the property reaches
        /// the new keyframe's value, plus variance, exactly at that keyframe's time. It returns
        /// false when the particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // At the last keyframe the particle dies unless the emitter loops and it has a
            // lifetime. Looping restarts both the age and the index at zero.
            if(particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The keyframe being left decides which properties animate over the coming interval.
            // After a loop this is keyframe 0, and values carry on from where they are without
            // snapping back.
            ParticlesFlags updateFlags = prevKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float invInterval;
            float value;
            float r, g, b, a;
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // This is the inverse of the time left until the target keyframe. For example, with
            // ColorA at 1, a target of 0, start 0.5, LifeTime 2 and age 0, the interval is 1 s, so
            // DeltaColorA is -1 per second.
            invInterval = 1.0f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            // Each property whose flag is clear gets a rate of 0 and holds its value until a later
            // keyframe changes it.
            if((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                r = keyFrame.Color.R;
                particle->DeltaColorR = (r + keyFrame.ColorVariance.R * value - particle->ColorR) * invInterval;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                g = keyFrame.Color.G;
                particle->DeltaColorG = (g + keyFrame.ColorVariance.G * value - particle->ColorG) * invInterval;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                b = keyFrame.Color.B;
                particle->DeltaColorB = (b + keyFrame.ColorVariance.B * value - particle->ColorB) * invInterval;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                a = keyFrame.Color.A;
                particle->DeltaColorA = (a + keyFrame.ColorVariance.A * value - particle->ColorA) * invInterval;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * value - particle->SizeX) * invInterval;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (keyFrame.Size.Y + keyFrame.SizeVariance.Y * value - particle->SizeY) * invInterval;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (keyFrame.Rotate + keyFrame.RotateVariance * value - particle->Rotate) * invInterval;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This random draw happens whether or not the Frame flag is set, unlike the draws for
            // the other properties.
            value = 1.0f - random.NextFloat() * 2.0f;
            if((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * value - particle->Frame) * invInterval;
            }
            else
            {
                // Without the Frame flag, the frame speed is drawn again from the emitter's speed
                // and variance instead of aiming at a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
            }

            return true;
        }
    }
}
