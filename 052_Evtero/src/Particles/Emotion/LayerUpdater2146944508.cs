/*
 * Runs a keyframed 2D particle layer whose particles are fixed-size structs packed into the
 * layer's byte buffer. Each Update converts the millisecond frame time to seconds, ages and moves
 * the live particles, and removes those whose keyframes run out. It then adds burst particles and
 * rate-driven particles from each emitter context. InitParticle sets a new particle's starting
 * values, NextKeyFrame turns the gap to the next keyframe into per-second rates, and
 * ProcessLifeTime tells when a keyframe boundary is crossed. StepParticle applies those rates plus
 * forces, blending, a Bezier offset and turbulence, reading wind and gravity that are scaled once
 * per Update into a shared per-frame context.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Every method reads and writes Particle16236616 records through raw pointers into
    /// Layer.ParticlesData, so that buffer must hold Capacity records of ParticleSize bytes.
    /// </summary>
    public class LayerUpdater2146944508 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Layer.ParticlesData is treated as an array of these.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Fills a fresh particle from the emitter, the layer's first keyframe and the emitter
        /// context; delta is the fraction of the frame used to place the spawn point between the
        /// context's current and previous positions. Each randomized field uses 1 - NextFloat()*2,
        /// which lies in (-1, 1] when NextFloat returns values in [0, 1), so a variance can go
        /// either way. It does not set the Delta rates; both callers follow it with NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random, 
            Layer layer, 
            ref EmitterContext emitterContext, 
            in Vector2D origin, 
            in Matrix2D transform, 
            Particle16236616* particle, 
            float delta)
        {
            // tempVec holds the two position jitter draws and is reused below to pick the
            // color-mask pixel, so a particle's mask color matches how far it was jittered across
            // the variance box.
            Vector2D tempVec;
            ref Emitter emitter = ref layer.Emitter;

            // LifeTime
            float tempNum = 1.0F - random.NextFloat() * 2;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * tempNum;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            // Position
            Vector2D lVelocity = Vector2D.Zero;
            // EmitPosition = Position + (PrevPosition - Position) * delta, moving the spawn point
            // back along the context's motion. Example: delta 0.25 puts it a quarter of the way
            // from Position toward PrevPosition; burst emission passes 0 and spawns exactly at
            // Position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out lVelocity);
            Vector2D.Multiply(in lVelocity, delta, out lVelocity);
            Vector2D.Add(in emitterContext.Position, in lVelocity, out particle->EmitPosition);
            // Shape offset from the emitter function, then jitter of up to PositionVariance per
            // axis and the emitter's position relative to origin, all in untransformed local
            // space.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D tempPos);
            tempVec.X = random.NextFloat();
            tempPos.X += (tempVec.X * 2.0F - 1.0F) * emitter.PositionVariance.X;
            tempPos.X += (emitter.EmitterPosition.X - origin.X);
            tempVec.Y = random.NextFloat();
            tempPos.Y += (tempVec.Y * 2.0F - 1.0F) * emitter.PositionVariance.Y;
            tempPos.Y += (emitter.EmitterPosition.Y - origin.Y);
            // Only the 2x2 linear part of transform is applied, so Position is an offset from
            // EmitPosition and RenderPosition is their sum.
            particle->Position.X = transform.A * tempPos.X + transform.B * tempPos.Y;
            particle->Position.Y = transform.C * tempPos.X + transform.D * tempPos.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            // Direction
            tempNum = 1.0F - random.NextFloat() * 2;
            // The angle in degrees gets up to AngleVariance added either way and becomes a unit
            // vector, which then goes through the same 2x2 matrix as the position offset.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * tempNum), out float sinValue, out float cosValue);
            particle->Direction.X = transform.A * sinValue + transform.B * cosValue;
            particle->Direction.Y = transform.C * sinValue + transform.D * cosValue;

            // Speed
            tempNum = 1.0F - random.NextFloat() * 2;
            // Direction is a velocity from here on: the direction vector times the randomized
            // speed, in units per second.
            float tempSpeed = emitter.Speed + emitter.SpeedVariance * tempNum;
            particle->Direction.X *= tempSpeed;
            particle->Direction.Y *= tempSpeed;

            // RadialAccel
            tempNum = 1.0F - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * tempNum;
            // TangentialAccel
            tempNum = 1.0F - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * tempNum;

            // Inheritance
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            // SpeedInheritance adds a share of the emitter context's own direction, so a moving
            // emitter can carry its particles along.
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;


            // ColorMask get
            int colorMaskPositionX = (int)(tempVec.X * (emitter.ColorMaskImageSize.Width - 1));
            // Truncating the [0,1) draws times Width-1 and Height-1 picks a pixel inside the mask.
            // Example: a draw of 0.5 on a 101-pixel-wide mask picks column 50.
            int colorMaskPositionY = (int)(tempVec.Y * (emitter.ColorMaskImageSize.Height - 1));

            // The mask is read as 32-bit ARGB pixels in rows of Width pixels.
            uint* pColorMaskImage = (uint*)emitter.ColorMaskImage;
            pColorMaskImage += colorMaskPositionX + colorMaskPositionY * emitter.ColorMaskImageSize.Width;

            Color colorMask;
            colorMask.Argb = *pColorMaskImage;
            ColorF colorMaskF;
            // Multiplying by 0.003921569 (1/255) maps each byte channel to 0..1.
            colorMaskF.R = colorMask.R * 0.003921569F;
            colorMaskF.G = colorMask.G * 0.003921569F;
            colorMaskF.B = colorMask.B * 0.003921569F;
            colorMaskF.A = colorMask.A * 0.003921569F;


            // Color.r
            tempNum = 1.0F - random.NextFloat() * 2;
            // Base color is keyframe 0 times the mask, mixed with the context color by
            // ColorInheritance, then randomized. Example: color 1.0, mask 0.5, inheritance 0.25
            // and context 0.8 give 0.5*0.75 + 0.8*0.25 = 0.575 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask factor is stored so NextKeyFrame can scale each later keyframe's target
            // color by it too.
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            particle->ColorR = particle->ColorR * (1.0F - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * tempNum;
            // Color.g
            tempNum = 1.0F - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1.0F - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * tempNum;
            // Color.b
            tempNum = 1.0F - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1.0F - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * tempNum;
            // Color.a
            tempNum = 1.0F - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1.0F - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * tempNum;

            // Size.x
            tempNum = 1.0F - random.NextFloat() * 2;
            // Size follows the color recipe without a mask; RenderSize starts equal to Size and
            // only the turbulence in StepParticle later moves it away.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0F - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * tempNum;
            particle->RenderSizeX = particle->SizeX;
            // Size.y
            tempNum = 1.0F - random.NextFloat() * 2;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0F - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * tempNum;
            particle->RenderSizeY = particle->SizeY;

            // Rotate
            tempNum = 1.0F - random.NextFloat() * 2;
            // Rotate and Frame start from keyframe 0 with variance; FrameSpeed here is
            // provisional, since NextKeyFrame recomputes it right after.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * tempNum;

            // Frame
            tempNum = 1.0F - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * tempNum;
            // FrameSpeed
            tempNum = 1.0F - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * tempNum;
        }

        /// <summary>
        /// Advances one frame; frameTime is in milliseconds. Existing particles are stepped before
        /// new ones are added, so newly emitted particles are not aged by the full frame.
        /// </summary>
        public override unsafe void Update(
            Layer layer, 
            XorshiftRandom random, 
            in Vector2D origin, 
            in Matrix2D transform, 
            in Vector2D scale, 
            float frameTime)
        {
            // Example: frameTime 16 gives delta 0.016 s and inverseFrameTime 62.5, which turns a
            // leftover time in seconds into a fraction of this frame.
            float delta = frameTime * 0.001F;
            float inverseFrameTime = 1F / delta;
            

            // layer.ElapsedTime is the layer clock that drives turbulence evolution in
            // StepParticle.
            layer.ElapsedTime += delta;
            // The buffer stays pinned for the whole update because particle pointers are passed
            // into every helper.
            fixed (byte* p = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)p;

                // wind and gravity calcs
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                // One context per frame holds gravity and wind already multiplied by scale, so
                // StepParticle does not redo that per particle.
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                // ParticlesCount can shrink inside the loop; the condition re-reads it on every
                // pass.
                for (int index = 0; index < layer.ParticlesCount; index++)
                {
                    // True while the particle is still short of its target keyframe's start time;
                    // then it only moves.
                    if (ProcessLifeTime(&particles[index], layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[index], delta);
                    }
                    else
                    {
                        // A keyframe was crossed: either the particle gets new rates toward the
                        // following keyframe, or it has no keyframe left and is removed.
                        if (!NextKeyFrame(random, layer.Emitter,  layer.KeyFrames, &particles[index]))
                        {
                            // Swap-remove: the last particle overwrites this slot and the count
                            // drops, so order is not kept; index-- below makes the moved particle
                            // get processed this frame.
                            layer.ParticlesCount--;
                            particles[index] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Subtracting delta cancels the delta that ProcessLifeTime adds again
                            // when this slot is retried, so one frame can cross several keyframes
                            // without aging the particle twice.
                            particles[index].ElapsedTime -= delta;
                        }
                        // Retries this slot, either with the moved-in particle or with the same
                        // particle under its new keyframe.
                        index--;
                    }
                }


                // Emitter
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit wraps to a huge value in this uint cast and is then
                // clamped to Capacity, so the cap never exceeds the buffer size.
                uint maxParticleCount = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticleCount > layer.Capacity)
                {
                    maxParticleCount = layer.Capacity;
                }
                // Burst emission: each context's pending EmitParticleCount is spent now at the
                // context's current position (delta 0); whatever the cap blocks stays pending for
                // a later frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var em = ref emitterContexts[i];
                    while (em.EmitParticleCount > 0 && layer.ParticlesCount < maxParticleCount)
                    {
                        InitParticle(random, layer, ref em, origin, transform, &particles[layer.ParticlesCount], 0);
                        // NextKeyFrame sets the first rates, toward keyframe 1, before the
                        // particle is counted.
                        NextKeyFrame(random, layer.Emitter,  layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        em.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate acts as an interval in seconds between particles, not a count; zero
                // or less turns rate emission off.
                float emitterParameter = emitterEnvironment.EmissionRate;
                if (emitterParameter > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];
                        // The context's own clock advances even when the checks below skip it.
                        float emitTime = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (emitTime < 0)
                            continue;
                        // A Duration of -1 means no time limit.
                        if ((emitterEnvironment.Duration != -1 && emitTime > emitterEnvironment.Duration))
                            continue;

                        // The window check is skipped for the default 0..1 range. Example:
                        // percents 0.2 and 0.8 with a context LifeTime of 5 emit only while its
                        // ElapsedTime lies within 1..4 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                            emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startTime = emitterEnvironment.StartEmitTimePercent *
                                              emitterContext.LifeTime;
                            float endTime = emitterEnvironment.EndEmitTimePercent *
                                            emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime) // out of emit range
                                continue;
                        }

                        // EmitCount carries time left over since the last emission. Example: rate
                        // 0.005, carry 0.002 and delta 0.016 give 0.018, so three particles come
                        // out with leftovers 0.013, 0.008 and 0.003, and 0.003 is carried on.
                        float tempTime = emitterContext.EmitCount + delta;
                        while (tempTime >= emitterParameter && layer.ParticlesCount < maxParticleCount)
                        {
                            tempTime -= emitterParameter;
                            // The leftover times inverseFrameTime is the share of the frame since
                            // that particle's emission moment, so earlier particles spawn closer
                            // to PrevPosition and, below, are aged and moved further.
                            InitParticle(random, layer, ref emitterContext, origin,
                                transform, &particles[layer.ParticlesCount],
                                tempTime * inverseFrameTime);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, tempTime);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // When kept stays false the count is not raised, so the next iteration
                            // overwrites the same slot.
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, physicsContext,
                                    &particles[layer.ParticlesCount], tempTime);
                                layer.ParticlesCount++;
                            }
                        }

                        // When the cap stopped emission, whole unused intervals are dropped so a
                        // backlog does not pour out later. Example: rate 0.005 with 0.018 left
                        // gives 0.003.
                        if (tempTime >= emitterParameter)
                        {
                            tempTime %= emitterParameter;
                        }

                        emitterContext.EmitCount = tempTime;
                    }
                }
            }
        }


        /// <summary>
        /// Adds the time to the particle's age and reports whether it is still before the start of
        /// the keyframe at KeyFrameIndex, which after NextKeyFrame is the target keyframe. Example:
        /// LifeTime 2 s and StartTimePercent 0.5 keep it true until the age reaches 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer scale into the frame context; Update calls it once
        /// per frame.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(scale, environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. Attributes move linearly by the rates
        /// NextKeyFrame set; the velocity is updated from the summed acceleration before the
        /// position uses it, and wind shifts the position directly rather than the velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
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
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;


            Vector2D tempVec1 = Vector2D.Zero;
            // Radial and tangential acceleration need a direction from EmitPosition; at a zero
            // offset there is none, so they are left out.
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D radialOffset = default;
                Vector2D.Normalize((*particle).Position, out radialOffset);
                // (y, -x) is the radial unit vector turned a quarter turn, so tangential
                // acceleration curls the particle around its emit point.
                Vector2D tangentialOffset = new Vector2D(radialOffset.Y, -radialOffset.X);
                radialOffset.X *= (*particle).RadialAccel;
                radialOffset.Y *= (*particle).RadialAccel;

                tangentialOffset.X *= (*particle).TangentialAccel;
                tangentialOffset.Y *= (*particle).TangentialAccel;

                tempVec1.X = radialOffset.X + tangentialOffset.X;
                tempVec1.Y = radialOffset.Y + tangentialOffset.Y;
            }

            tempVec1.X += (*context).Gravity.X;
            tempVec1.Y += (*context).Gravity.Y;


            Vector2D tempVec2;
            // The magnet pull grows linearly with the distance between MagneticPoint and the
            // particle's world position.
            tempVec2.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) *
                         physicsEnvironment.MagneticForce;
            tempVec2.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) *
                         physicsEnvironment.MagneticForce;
            Vector2D.Add(tempVec1, tempVec2, out tempVec1);


            // Air resistance is a drag proportional to the current velocity and opposite to it.
            tempVec2.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            tempVec2.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(tempVec1, tempVec2, out tempVec1);


            (*particle).Direction.X += tempVec1.X * timeInSeconds;
            (*particle).Direction.Y += tempVec1.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;


            // ratioDelta is age over lifetime, 0 at birth and 1 at the end.
            float ratioDelta = (*particle).ElapsedTime / (*particle).LifeTime;

            // Blending
            float blendAlpha = ratioDelta * physicsEnvironment.BlendAlphaMultiplier;
            // The render position is pulled toward BlendPosition by the ratio times
            // BlendAlphaMultiplier; Position is left alone, so the pull does not feed back into
            // the physics.
            Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out (*particle).RenderPosition);

            // Bezier
            ratioDelta = (*particle).ElapsedTime / (*particle).LifeTime;
            Vector2D bezierOut = default;
            // The Bezier point for the same ratio is added as an offset, again only to
            // RenderPosition.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, ratioDelta, out bezierOut);
            Vector2D.Add(in (*particle).RenderPosition, bezierOut, out (*particle).RenderPosition);

            // Turbulence
            int colorX = (int)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * (*context).ElapsedTime);
            int colorY = (int)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * (*context).ElapsedTime);
            // Turbulence samples a map that shifts over time by TurbulenceEvolution times the
            // layer clock; negative coordinates are mirrored around zero first.
            colorX = colorX < 0 ? -colorX : colorX;
            colorY = colorY < 0 ? -colorY : colorY;

            // The map tiles with every odd tile flipped so edges meet without seams. Example:
            // Width 100 and x 250 give tile 2, column 50; x 150 gives tile 1, remainder 50,
            // flipped to 49.
            int offsetX = colorX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int offsetY = colorY / physicsEnvironment.TurbulenceMapImageSize.Height;
            colorX -= offsetX * physicsEnvironment.TurbulenceMapImageSize.Width;
            colorY -= offsetY * physicsEnvironment.TurbulenceMapImageSize.Height;

            // (offsetX & 1) is 1 only on odd tiles, where x becomes Width - 1 - x.
            colorX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (colorX << 1)) * (offsetX & 0x1);
            colorY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (colorY << 1)) * (offsetY & 0x1);

            // The turbulence effect fades in linearly over TurbulenceFadeInTime seconds of the
            // particle's age, capped at full strength.
            float tempNum = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (tempNum > 1.0f)
            {
                tempNum = 1.0f;
            }
            // The map is one byte per pixel; the X sample reads row y and the Y sample reads the
            // vertically flipped row, giving two values from one map.
            byte* pColorMap = (byte*)physicsEnvironment.TurbulenceMapImage;
            Vector2D tempVector;
            tempVector.X = pColorMap[colorY * physicsEnvironment.TurbulenceMapImageSize.Width + colorX];
            tempVector.Y = pColorMap[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - colorY) * physicsEnvironment.TurbulenceMapImageSize.Width + colorX];
            // Bytes 0..255 become -1..1: 0 maps to -1 and 255 to +1.
            Vector2D.Multiply(tempVector, 2.0F / 255.0F, out tempVector);
            Vector2D.Subtract(tempVector, 1.0F, out tempVector);
            Vector2D tempVector1 = default;
            Vector2D.Multiply(tempVector, physicsEnvironment.TurbulenceAffectPosition * tempNum, out tempVector1);
            Vector2D.Add(in (*particle).RenderPosition, tempVector1, out (*particle).RenderPosition);

            // Turbulence also grows or shrinks the drawn size; RenderSize is clamped at zero,
            // while SizeX and SizeY keep their unclamped values.
            float tempAffectSizeRatio = physicsEnvironment.TurbulenceAffectSize * tempNum;
            (*particle).RenderSizeX += tempVector.X * tempAffectSizeRatio;
            if ((*particle).RenderSizeX < 0)
            {
                (*particle).RenderSizeX = 0;
            }
            (*particle).RenderSizeY += tempVector.Y * tempAffectSizeRatio;
            if ((*particle).RenderSizeY < 0)
            {
                (*particle).RenderSizeY = 0;
            }
        }


        /// <summary>
        /// Moves the particle to the next keyframe and sets per-second rates so each flagged
        /// attribute reaches the new keyframe's value, with its own variance, exactly at that
        /// keyframe's start time. Returns false only when the particle is on its last keyframe and
        /// cannot loop; the live-particle loop then removes it.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // KeyFrame
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive LifeTime; it
                // restarts the age at 0 and heads from keyframe 0 toward keyframe 1, starting from
                // the particle's current values.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
                {
                    return false;
                }

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }
            ref KeyFrame2 frame = ref keyframes[(*particle).KeyFrameIndex];
            // Flags come from the keyframe being left and decide which attributes change on the
            // way to the next one.
            ParticlesFlags updateFlags = frame.UpdateFlags;
            (*particle).KeyFrameIndex++;


            float denominator;
            float tempNum;
            ref KeyFrame2 nextFrame = ref keyframes[(*particle).KeyFrameIndex];
            // denominator is 1 over the time left until the next keyframe. Example: LifeTime 2,
            // next StartTimePercent 0.5 and age 0.4 give 1/0.6; ColorR going from 0.2 to 0.8 then
            // gets a rate of 1.0 per second.
            denominator = 1.0F / (nextFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            // ColorR
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                tempNum = 1.0F - random.NextFloat() * 2;
                // The target color is scaled by the stored mask, but its variance is not.
                float tempVal = nextFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = ((tempVal + nextFrame.ColorVariance.R * tempNum) - (*particle).ColorR) * denominator;
            }
            else
            {
                (*particle).DeltaColorR = 0;
            }
            
            // ColorG
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                tempNum = 1.0F - random.NextFloat() * 2;
                float tempVal = nextFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = ((tempVal + nextFrame.ColorVariance.G * tempNum) - (*particle).ColorG) * denominator;
            }
            else
            {
                (*particle).DeltaColorG = 0;
            }
            
            // ColorB
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                tempNum = 1.0F - random.NextFloat() * 2;
                float tempVal = nextFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = ((tempVal + nextFrame.ColorVariance.B * tempNum) - (*particle).ColorB) * denominator;
            }
            else
            {
                (*particle).DeltaColorB = 0;
            }
            
            // ColorA
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                tempNum = 1.0F - random.NextFloat() * 2;
                float tempVal = nextFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = ((tempVal + nextFrame.ColorVariance.A * tempNum) - (*particle).ColorA) * denominator;
            }
            else
            {
                (*particle).DeltaColorA = 0;
            }
            
            // SizeX
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                tempNum = 1.0F - random.NextFloat() * 2;
                (*particle).DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * tempNum - (*particle).SizeX) * denominator;
            }
            else
            {
                (*particle).DeltaSizeX = 0;
            }
            
            // SizeY
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                tempNum = 1.0F - random.NextFloat() * 2;
                (*particle).DeltaSizeY = (nextFrame.Size.Y + nextFrame.SizeVariance.Y * tempNum - (*particle).SizeY) * denominator;
            }
            else
            {
                (*particle).DeltaSizeY = 0;
            }
            
            // Rotate
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                tempNum = 1.0F - random.NextFloat() * 2;
                (*particle).DeltaRotate = (nextFrame.Rotate + nextFrame.RotateVariance * tempNum - (*particle).Rotate) * denominator;
            }
            else
            {
                (*particle).DeltaRotate = 0;
            }
            
            // This draw is taken even when the Frame flag is off, since both branches use it.
            tempNum = 1.0F - random.NextFloat() * 2;
            // Frame
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = ((nextFrame.Frame + nextFrame.FrameVariance * tempNum) - (*particle).Frame) * denominator;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * tempNum;
            }

            return true;
        }
        
    }
}
