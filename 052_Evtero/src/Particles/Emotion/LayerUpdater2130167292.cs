/*
 * Advances and spawns particles for one layer each frame, storing them as fixed-size records
 * packed in the layer's byte buffer. Update first ages every live particle. It steps the
 * particle's physics, or, once the particle reaches its current keyframe's start time, hands it to
 * NextKeyFrame, which either retargets it toward the following keyframe or lets Update remove it.
 * Update then emits burst particles from each emitter context and, when an emission rate is set,
 * time-based particles whose leftover time is used to age them and place them along the emitter's
 * path. InitParticle rolls a new particle's state from the emitter and first keyframe, and
 * StepParticle integrates motion and the per-second deltas. Layer.ParticlesCount is shared by
 * every phase and is never raised past the smaller of the particle limit and the layer's capacity.
 */
using System;
using Evtero.Utils;
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2130167292 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets layer.ParticlesData as a
        /// contiguous array of records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);
        /// <summary>
        /// delta is the fraction of the frame by which the birth point is moved back from the
        /// context's current position toward its previous one: 0 for bursts, and for rate emission
        /// the leftover time divided by the frame time. Each r maps NextFloat to a signed roll
        /// between -1 and 1 that scales a variance.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D tempPos = default, pos;
            ref Emitter emitter = ref layer.Emitter;
            float r = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            Vector2D delta1 = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta; for example, delta 0.25
            // places the birth point a quarter of the way back along last frame's motion.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta1);
            Vector2D.Multiply(in delta1, delta, out delta1);
            Vector2D.Add(in emitterContext.Position, in delta1, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out pos);
            // The two rolls kept in tempPos both spread the position within plus or minus
            // PositionVariance and later pick the color mask pixel, so the mask color matches
            // where the particle landed inside the variance box.
            tempPos.X = random.NextFloat();
            pos.X += (tempPos.X * 2f - 1f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;
            tempPos.Y = random.NextFloat();
            pos.Y += (tempPos.Y * 2f - 1f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform is applied, so Position stays an offset from
            // EmitPosition; RenderPosition is the sum of the two.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            r = 1f - random.NextFloat() * 2f;
            // The two CosSin outputs go through the same matrix and are then scaled by a rolled
            // speed, giving the velocity held in Direction.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out float sin, out float cos);
            particle->Direction.X = transform.A * sin + transform.B * cos;
            particle->Direction.Y = transform.C * sin + transform.D * cos;
            r = 1f - random.NextFloat() * 2f;
            float num = emitter.Speed + emitter.SpeedVariance * r;
            particle->Direction.X *= num;
            particle->Direction.Y *= num;
            r = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;
            r = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;
            // The context's own motion is added after the speed scaling, so SpeedInheritance adds
            // to the rolled velocity rather than replacing it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Maps the rolls to a pixel: with a 64-pixel-wide mask and tempPos.X 0.5 the column is
            // (int)(0.5 * 63) = 31; the row is multiplied by Width because the pixels are laid out
            // row by row.
            int num2 = (int)(tempPos.X * (emitter.ColorMaskImageSize.Width - 1));
            int num3 = (int)(tempPos.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* ptr = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
            ptr += num2 + num3 * emitter.ColorMaskImageSize.Width;
            Color argb = default;
            argb.Argb = *ptr;
            ColorF colorMask = default;
            // Each channel of the 32-bit ARGB pixel is divided by 255, giving mask factors from 0
            // to 1.
            colorMask.R = argb.R * 0.003921569f;
            colorMask.G = argb.G * 0.003921569f;
            colorMask.B = argb.B * 0.003921569f;
            colorMask.A = argb.A * 0.003921569f;
            r = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is stored per particle because NextKeyFrame multiplies every later
            // keyframe's color target by it.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            // ColorInheritance 0 keeps the masked keyframe color and 1 takes the context color;
            // the variance roll is added after the blend. G, B and A repeat this pattern.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * r;
            r = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * r;
            r = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * r;
            r = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r;
            r = 1f - random.NextFloat() * 2f;
            // Size follows the color pattern without a mask, and RenderSizeX is kept equal to
            // SizeX here and in StepParticle.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r;
            particle->RenderSizeX = particle->SizeX;
            r = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * r;
            particle->RenderSizeY = particle->SizeY;
            r = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * r;
            r = 1f - random.NextFloat() * 2f;
            // These are starting values; NextKeyFrame may replace FrameSpeed with a rate aimed at
            // the next keyframe's frame.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * r;
            r = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
        }
        /// <summary>
        /// frameTime is scaled by 0.001 into num, the step handed on as timeInSeconds, and delta is
        /// its reciprocal, used to turn leftover emission time into a fraction of the frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float num = frameTime * 0.001f;
            float delta = 1f / num;
            layer.ElapsedTime += num;
            fixed (byte* ptr = layer.ParticlesData)
            {
                Particle16236616* ptr2 = (Particle16236616*)ptr;
                // Gravity and wind are scaled once per frame into a stack context shared by every
                // StepParticle call below.
                PhysicsEnvironmentContext* ptr3 = stackalloc PhysicsEnvironmentContext[1];
                ptr3->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, ptr3);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds this frame's time; while the particle is still short of
                    // its current keyframe's start time it only moves.
                    if (ProcessLifeTime(&ptr2[i], layer.KeyFrames, num))
                    {
                        StepParticle(in layer.PhysicsEnvironment, ptr3, &ptr2[i], num);
                        continue;
                    }
                    // With no further keyframe the last record is copied into slot i, so particle
                    // order is not preserved.
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr2[i]))
                    {
                        layer.ParticlesCount--;
                        ptr2[i] = ptr2[layer.ParticlesCount];
                    }
                    else
                    {
                        // The frame's time is taken back so the retry below adds it once more and
                        // steps with the new deltas. After a loopback ElapsedTime is 0, becomes
                        // -num, and returns to 0, so any overshoot past the end is dropped.
                        ptr2[i].ElapsedTime -= num;
                    }
                    // Reprocesses slot i, which holds either the same particle with its new
                    // keyframe or the moved-in last particle, which has not been aged this frame.
                    i--;
                }
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // The cap is the smaller of the emitter's particle limit and the buffer capacity.
                uint num2 = (uint)emitterEnvironment.ParticleLimit;
                if (num2 > layer.Capacity)
                {
                    num2 = layer.Capacity;
                }
                for (int j = 0; j < layer.EmittersCount; j++)
                {
                    ref EmitterContext reference = ref emitterContexts[j];
                    // Burst particles start at the context's current position with no aging, and
                    // NextKeyFrame moves them from keyframe 0 toward keyframe 1. When the cap is
                    // reached, the unspent EmitParticleCount stays on the context for later
                    // frames.
                    while (reference.EmitParticleCount > 0 && layer.ParticlesCount < num2)
                    {
                        InitParticle(random, layer, ref reference, in origin, in transform, &ptr2[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr2[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        reference.EmitParticleCount--;
                    }
                }
                // EmissionRate is compared with accumulated seconds, so it acts as the interval
                // between particles rather than a count per second.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int k = 0; k < layer.EmittersCount; k++)
                    {
                        ref EmitterContext reference2 = ref emitterContexts[k];
                        float num3 = reference2.ElapsedTime += num;
                        // A context that failed its probability roll never emits over time.
                        if (num3 < 0) continue;
                        // A Duration of -1 means no time limit; past the duration the context
                        // stops emitting and its EmitCount is left unchanged.
                        if (!(emitterEnvironment.Duration != -1f && num3 > emitterEnvironment.Duration))
                        {
                            // The window is a fraction of the context's LifeTime; with the values
                            // 0 and 1 the check is skipped. With LifeTime 4 and percents 0.25 and
                            // 0.5, particles are emitted only while ElapsedTime is between 1 and
                            // 2.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float num4 = emitterEnvironment.StartEmitTimePercent * reference2.LifeTime;
                                float num5 = emitterEnvironment.EndEmitTimePercent * reference2.LifeTime;
                                if (reference2.ElapsedTime < num4 || reference2.ElapsedTime > num5)
                                {
                                    continue;
                                }
                            }
                            // num6 is the time carried in EmitCount plus this frame; each particle
                            // uses up one interval, and the remainder is that particle's age. With
                            // EmitCount 0.01, a 0.016 s frame and rate 0.01, num6 starts at 0.026.
                            // The first particle is aged 0.016 at fraction 1 (fully back at
                            // PrevPosition), the second is aged 0.006 at fraction 0.375, and 0.006
                            // is saved.
                            float num6 = reference2.EmitCount + num;
                            while (num6 >= emissionRate && layer.ParticlesCount < num2)
                            {
                                num6 -= emissionRate;
                                InitParticle(random, layer, ref reference2, in origin, in transform, &ptr2[layer.ParticlesCount], num6 * delta);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr2[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&ptr2[layer.ParticlesCount], layer.KeyFrames, num6);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr2[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&ptr2[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that is not kept is not counted, so the next
                                // iteration overwrites its slot.
                                if (kept)
                                {
                                    // The particle's whole leftover age is applied as a single
                                    // physics step.
                                    StepParticle(in layer.PhysicsEnvironment, ptr3, &ptr2[layer.ParticlesCount], num6);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Reached only when the cap stopped emission; whole intervals are
                            // dropped so the backlog does not burst out later. For example, 0.035
                            // with rate 0.01 keeps 0.005.
                            if (num6 >= emissionRate)
                            {
                                num6 %= emissionRate;
                            }
                            reference2.EmitCount = num6;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The start time is a fraction of the whole lifetime, not of one keyframe's span:
        /// StartTimePercent 0.5 with LifeTime 2 ends the segment at 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Multiplies the environment's gravity and wind by scale and writes them into the
        /// per-frame context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Properties change linearly by the deltas NextKeyFrame set. The velocity is updated first
        /// and the position then moves with the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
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
            Vector2D vector = Vector2D.Zero;
            Vector2D acceleration = default;
            // Radial and tangential pushes are measured from the emit point, since Position is the
            // offset from it; at exactly the emit point there is no direction and both are
            // skipped.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out acceleration);
                // (y, -x) is the unit radial direction turned by a right angle, which gives the
                // tangential direction.
                Vector2D vector2 = new Vector2D(acceleration.Y, 0f - acceleration.X);
                acceleration.X *= particle->RadialAccel;
                acceleration.Y *= particle->RadialAccel;
                vector2.X *= particle->TangentialAccel;
                vector2.Y *= particle->TangentialAccel;
                vector.X = acceleration.X + vector2.X;
                vector.Y = acceleration.Y + vector2.Y;
            }
            vector.X += context->Gravity.X;
            vector.Y += context->Gravity.Y;
            Vector2D right = default;
            // The magnetic pull grows linearly with the distance from the particle's world
            // position (EmitPosition + Position) to MagneticPoint.
            right.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            right.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in vector, in right, out vector);
            // Air resistance opposes the current velocity in proportion to it.
            right.X = (0f - particle->Direction.X) * physicsEnvironment.AirResistance;
            right.Y = (0f - particle->Direction.Y) * physicsEnvironment.AirResistance;
            Vector2D.Add(in vector, in right, out vector);
            particle->Direction.X += vector.X * timeInSeconds;
            particle->Direction.Y += vector.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly instead of accelerating it, so it never builds up
            // in Direction.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            // RenderPosition is rebuilt from Position each step, so the blend and curve offsets
            // below affect only RenderPosition and never feed back into the physics.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The life fraction drives both a pull toward BlendPosition, scaled by
            // BlendAlphaMultiplier, and a cubic Bezier offset. ElapsedTime restarts at 0 on
            // loopback, so both start over on each loop.
            float percent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, percent, out particle->RenderPosition);
            float percent2 = particle->ElapsedTime / particle->LifeTime;
            Vector2D value = default;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, percent2, out value);
            Vector2D.Add(in particle->RenderPosition, in value, out particle->RenderPosition);
        }
        /// <summary>
        /// Advances the particle one keyframe and sets per-second rates that reach that keyframe's
        /// values at its start time. It returns false only when the last keyframe is done and the
        /// particle cannot loop because Loopback is off, there are fewer than two keyframes, or the
        /// lifetime is not positive. A loop restarts at keyframe 0 with ElapsedTime 0.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            ref KeyFrame2 reference = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left choose which properties animate toward the next
            // one; a cleared flag sets that delta to 0.
            ParticlesFlags updateFlags = reference.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 reference2 = ref keyframes[particle->KeyFrameIndex];
            // With LifeTime 2, StartTimePercent 0.5 and ElapsedTime 0.2, num is 1 / 0.8 = 1.25.
            // Red going from 0.2 to a target of 1.0 then gets DeltaColorR (1.0 - 0.2) * 1.25 = 1.0
            // per second.
            float num = 1f / (reference2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float num2 = 1f - random.NextFloat() * 2f;
                // The target is scaled by the mask saved at birth, while the variance roll is
                // added unmasked.
                float num3 = reference2.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (num3 + reference2.ColorVariance.R * num2 - particle->ColorR) * num;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                float num4 = 1f - random.NextFloat() * 2f;
                float num5 = reference2.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (num5 + reference2.ColorVariance.G * num4 - particle->ColorG) * num;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float num6 = 1f - random.NextFloat() * 2f;
                float num7 = reference2.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (num7 + reference2.ColorVariance.B * num6 - particle->ColorB) * num;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float num8 = 1f - random.NextFloat() * 2f;
                float num9 = reference2.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (num9 + reference2.ColorVariance.A * num8 - particle->ColorA) * num;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float num10 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (reference2.Size.X + reference2.SizeVariance.X * num10 - particle->SizeX) * num;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                float num11 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (reference2.Size.Y + reference2.SizeVariance.Y * num11 - particle->SizeY) * num;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                float num12 = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (reference2.Rotate + reference2.RotateVariance * num12 - particle->Rotate) * num;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }
            // This roll is drawn whether or not the Frame flag is set: it either varies the target
            // frame or rolls a new FrameSpeed from the emitter.
            float num13 = 1f - random.NextFloat() * 2f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (reference2.Frame + reference2.FrameVariance * num13 - particle->Frame) * num;
            }
            else
            {
                // Without the flag the frame has no target and advances at a freshly rolled
                // emitter speed.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * num13;
            }
            return true;
        }
    }
}
