/*
 * Advances one particle layer by one frame and spawns its new particles, pairing particle i with
 * emitter context i of layer.BirthLayer. Update turns the millisecond frame time into seconds and
 * ages every particle with ProcessLifeTime. It then steps the particle's physics with
 * StepParticle, or moves it to its next keyframe with NextKeyFrame, or removes it. Each survivor's
 * position, velocity, color and size are copied into its birth-layer context. New particles come
 * from this layer's own contexts, first as pending bursts (EmitParticleCount) and then at a fixed
 * interval that carries leftover time in EmitCount. Each new particle is set up by InitParticle,
 * given keyframe deltas by NextKeyFrame and given a fresh birth-layer context.
 */
#pragma warning disable CS1591

using System.Runtime.CompilerServices;
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion;

/// <summary>
/// Particle updater whose records use the Particle16236616 layout; every method works on raw
/// pointers into the layer's byte buffer.
/// </summary>
public class LayerUpdater1073202669 : LayerUpdater
{
    /// <summary>
    /// Byte size of one record; Update reads layer.ParticlesData as a packed array of records of
    /// this size.
    /// </summary>
    public override unsafe int ParticleSize => sizeof(Particle16236616);

    /// <summary>
    /// Sets every starting field of a new particle from the emitter, keyframe 0 and the spawning
    /// context; delta places the spawn point between the context's current (0) and previous (1)
    /// position.
    /// </summary>
    unsafe protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
    {
        Vector2D pos = default;

        ref var emitter = ref layer.Emitter;

        // Each random2 maps NextFloat onto a symmetric spread, so a value reads as base plus or
        // minus variance; if NextFloat yields [0,1), random2 lies in (-1,1].
        var random2 = 1 - random.NextFloat() * 2;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random2;
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0;

        Vector2D pos4 = default;
        // EmitPosition = Position + (PrevPosition - Position) * delta, so earlier emissions in a
        // frame start nearer last frame's spot; e.g. delta 0.5 puts the particle midway.
        Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out pos4);
        Vector2D.Multiply(pos4, delta, out pos4);
        Vector2D.Add(emitterContext.Position, pos4, out particle->EmitPosition);

        var pos2 = default(Vector2D);
        // The shape offset from EmitterFunction is jittered by PositionVariance and shifted by
        // EmitterPosition minus origin. The raw random values stay in pos.X and pos.Y, because
        // they are reused below to pick the color-mask pixel.
        layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out pos2);
        pos.X = random.NextFloat();
        pos2.X += (pos.X * 2 - 1) * emitter.PositionVariance.X;
        pos2.X += emitter.EmitterPosition.X - origin.X;
        pos.Y = random.NextFloat();
        pos2.Y += (pos.Y * 2 - 1) * emitter.PositionVariance.Y;
        pos2.Y += emitter.EmitterPosition.Y - origin.Y;

        // Only the 2x2 part of transform is applied, with no translation; Position stays relative
        // to EmitPosition and RenderPosition is their sum.
        particle->Position.X = transform.A * pos2.X + transform.B * pos2.Y;
        particle->Position.Y = transform.C * pos2.X + transform.D * pos2.Y;
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        // The launch direction points from -DirectionOrigin through the local offset. The zero
        // check avoids normalizing a zero vector; in that case the direction stays zero and only
        // inherited velocity moves the particle.
        pos2.X += emitter.DirectionOrigin.X;
        pos2.Y += emitter.DirectionOrigin.Y;
        if (pos2.X != 0 || pos2.Y != 0)
        {
            Vector2D.Normalize(pos2, out pos2);
        }
        // The unit direction goes through the same matrix and is not renormalized, so a scaling
        // transform also scales the launch speed.
        particle->Direction.X = transform.A * pos2.X + transform.B * pos2.Y;
        particle->Direction.Y = transform.C * pos2.X + transform.D * pos2.Y;

        random2 = 1 - random.NextFloat() * 2;
        float speed = emitter.Speed + emitter.SpeedVariance * random2;
        particle->Direction.X *= speed;
        particle->Direction.Y *= speed;
        random2 = 1 - random.NextFloat() * 2;
        particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random2;
        random2 = 1 - random.NextFloat() * 2;
        particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random2;

        // SpeedInheritance adds a fraction of the spawning context's velocity, so 1 adds that
        // velocity in full and 0 ignores it.
        particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
        particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

        // The same random pair that jittered the position picks a pixel of the row-major 32-bit
        // mask; e.g. width 64 and pos.X 0.5 give column (int)(0.5*63) = 31.
        var maskX = (int)(pos.X * (emitter.ColorMaskImageSize.Width - 1));
        var maskY = (int)(pos.Y * (emitter.ColorMaskImageSize.Height - 1));
        var pColorMask = (uint*)emitter.ColorMaskImage;
        pColorMask += maskX + maskY * emitter.ColorMaskImageSize.Width;
        Color colorMask;
        colorMask.Argb = *pColorMask;
        ColorF colorMaskF;
        // Mask channels are scaled from 0..255 to 0..1 so that they can multiply keyframe colors.
        colorMaskF.R = colorMask.R * (1 / 255f);
        colorMaskF.G = colorMask.G * (1 / 255f);
        colorMaskF.B = colorMask.B * (1 / 255f);
        colorMaskF.A = colorMask.A * (1 / 255f);

        random2 = 1 - random.NextFloat() * 2;
        // Each channel is keyframe 0's color times the mask, blended toward the context color by
        // ColorInheritance, plus variance. For example, R 1.0, mask 0.5, inheritance 0.25 and
        // context R 0.8 give 0.5*0.75 + 0.8*0.25 = 0.575 before variance. The mask is stored so
        // that NextKeyFrame applies it to later targets.
        particle->ColorR = layer.KeyFrames[0].Color.R;
        particle->ColorMaskR = colorMaskF.R;
        particle->ColorR *= colorMaskF.R;
        particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random2;

        random2 = 1 - random.NextFloat() * 2;
        particle->ColorG = layer.KeyFrames[0].Color.G;
        particle->ColorMaskG = colorMaskF.G;
        particle->ColorG *= colorMaskF.G;
        particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random2;

        random2 = 1 - random.NextFloat() * 2;
        particle->ColorB = layer.KeyFrames[0].Color.B;
        particle->ColorMaskB = colorMaskF.B;
        particle->ColorB *= colorMaskF.B;
        particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random2;

        random2 = 1 - random.NextFloat() * 2;
        particle->ColorA = layer.KeyFrames[0].Color.A;
        particle->ColorMaskA = colorMaskF.A;
        particle->ColorA *= colorMaskF.A;
        particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
        particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random2;

        random2 = 1 - random.NextFloat() * 2;
        // Size follows the same blend with SizeInheritance; RenderSize starts equal to Size, and
        // StepParticle later rebuilds it from Size plus turbulence.
        particle->SizeX = layer.KeyFrames[0].Size.X;
        particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
        particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random2;
        particle->RenderSizeX = particle->SizeX;

        random2 = 1 - random.NextFloat() * 2;
        particle->SizeY = layer.KeyFrames[0].Size.Y;
        particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
        particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * random2;
        particle->RenderSizeY = particle->SizeY;

        random2 = 1 - random.NextFloat() * 2;
        particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * random2;

        random2 = 1 - random.NextFloat() * 2;
        particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random2;

        random2 = 1 - random.NextFloat() * 2;
        // NextKeyFrame overwrites FrameSpeed whenever it advances to a next keyframe.
        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random2;
    }

    /// <summary>
    /// frameTime is in milliseconds. fps is the reciprocal of the frame length in seconds, and it
    /// turns leftover emission time into the 0..1 delta that InitParticle expects.
    /// </summary>
    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
    {
        float timeInSeconds = frameTime * 1e-3f;
        var fps = 1.0f / timeInSeconds;
        // The layer's total running time feeds the turbulence drift in StepParticle.
        layer.ElapsedTime += timeInSeconds;

        // Pinning the byte array keeps the record pointers valid while this method runs.
        fixed (byte* ppData = layer.ParticlesData)
        {
            Particle16236616* pData = (Particle16236616*)ppData;
            Layer birthLayer = layer.BirthLayer;

            // A single context holds this frame's scaled gravity and wind plus the layer time, and
            // every StepParticle call shares it.
            var physicsContext = stackalloc PhysicsEnvironmentContext[1];
            physicsContext->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

            // The loop body always decrements i after a keyframe change or removal, so the same
            // slot is processed again.
            for (int i = 0; i < layer.ParticlesCount; i++)
            {
                // While a particle is still short of its target keyframe's start time, it simply
                // moves. Otherwise it either moves on to the next keyframe or ends.
                if (ProcessLifeTime(pData + i, layer.KeyFrames, timeInSeconds))
                {
                    StepParticle(layer.PhysicsEnvironment, physicsContext, pData + i, timeInSeconds);
                }
                else
                {
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pData + i))
                    {
                        // remove particle
                        birthLayer.RemoveEmitter(i);

                        // Removal swaps the last record into slot i. The decrement of i revisits
                        // that moved particle, and if i was the last slot the loop condition ends
                        // the loop.
                        layer.ParticlesCount--;
                        pData[i] = pData[layer.ParticlesCount];
                    }
                    else
                    {
                        // ProcessLifeTime adds the frame time again on the retry, so this
                        // subtraction keeps the particle aged only once per frame even when it
                        // crosses several keyframes.
                        pData[i].ElapsedTime -= timeInSeconds;
                    }
                    i--;
                    continue;
                }

                // PrevPosition is saved before Position changes, so InitParticle can interpolate
                // spawns along this frame's path of the parent particle.
                ref var emitterContext = ref birthLayer.EmitterContexts[i];
                emitterContext.PrevPosition = emitterContext.Position;
                emitterContext.Position = pData[i].RenderPosition;
                emitterContext.Direction = pData[i].Direction;
                emitterContext.Color.R = pData[i].ColorR;
                emitterContext.Color.G = pData[i].ColorG;
                emitterContext.Color.B = pData[i].ColorB;
                emitterContext.Color.A = pData[i].ColorA;
                emitterContext.Size.X = pData[i].RenderSizeX;
                emitterContext.Size.Y = pData[i].RenderSizeY;
            }
            // Prepare runs once, before any Emit call in this frame.
            layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
            var lpEmitterContext = layer.EmitterContexts;
            var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
            // The limit is clamped to layer.Capacity, so ParticlesCount, which indexes the next
            // free record, never exceeds either value.
            if (particleLimit > layer.Capacity) particleLimit = (uint)layer.Capacity;
            // Burst pass: each context emits its pending EmitParticleCount at delta 0, which is
            // its current position, without a physics step; emission stops early at the particle
            // limit.
            for (int i = 0; i < layer.EmittersCount; i++)
            {
                ref EmitterContext emiCtx = ref lpEmitterContext[i];
                while (emiCtx.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                {
                    InitParticle(random, layer, ref emiCtx, origin, transform, &pData[layer.ParticlesCount], 0);
                    NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pData[layer.ParticlesCount]);
                    // Every new particle gets its own birth-layer context seeded from its state;
                    // PrevPosition equals Position, so that context starts with no motion to
                    // interpolate.
                    ref EmitterContext newEmiCtx = ref birthLayer.AddEmitter();
                    newEmiCtx.Position = pData[layer.ParticlesCount].RenderPosition;
                    newEmiCtx.PrevPosition = newEmiCtx.Position;
                    newEmiCtx.Direction = pData[layer.ParticlesCount].Direction;
                    newEmiCtx.Color.R = pData[layer.ParticlesCount].ColorR;
                    newEmiCtx.Color.G = pData[layer.ParticlesCount].ColorG;
                    newEmiCtx.Color.B = pData[layer.ParticlesCount].ColorB;
                    newEmiCtx.Color.A = pData[layer.ParticlesCount].ColorA;
                    newEmiCtx.Size.X = pData[layer.ParticlesCount].RenderSizeX;
                    newEmiCtx.Size.Y = pData[layer.ParticlesCount].RenderSizeY;
                    // The birth layer's InitialParticleCount becomes the child context's own
                    // pending burst.
                    newEmiCtx.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                    newEmiCtx.EmitCount = 0;
                    newEmiCtx.LifeTime = pData[layer.ParticlesCount].LifeTime;
                    // If NextFloat is at most EmitProbability, the context starts timing at 0.
                    // Otherwise it starts at float.MinValue, which stays negative after any frame
                    // time is added.
                    newEmiCtx.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                    layer.ParticlesCount++;
                    --emiCtx.EmitParticleCount;
                }
            }
            ref var layerEmitter = ref layer.EmitterEnvironment;
            // EmissionRate is used as the interval in seconds between emissions. For example, an
            // interval of 0.01, a carried EmitCount of 0.004 and a 0.016 frame give 0.020, which
            // makes two emissions.
            var periodEmitCount = layerEmitter.EmissionRate;
            if (periodEmitCount > 0)
            {
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emiCtx = ref lpEmitterContext[i];
                    var ctimeInMiliseconds = emiCtx.ElapsedTime += timeInSeconds;
                    // A context that failed its probability roll never emits over time.
                    if (ctimeInMiliseconds < 0) continue;
                    // A Duration of -1 means no time limit on emission.
                    if (layerEmitter.Duration != -1 && ctimeInMiliseconds > layerEmitter.Duration) continue;
                    // The window is a fraction of the context's LifeTime; e.g. LifeTime 2 with
                    // 0.25..0.5 emits only between 0.5 s and 1 s. The full 0..1 window skips this
                    // check.
                    if (layerEmitter.StartEmitTimePercent != 0 || layerEmitter.EndEmitTimePercent != 1)
                    {
                        var startTime = layerEmitter.StartEmitTimePercent * emiCtx.LifeTime;
                        var endTime = layerEmitter.EndEmitTimePercent * emiCtx.LifeTime;
                        if (emiCtx.ElapsedTime < startTime || emiCtx.ElapsedTime > endTime) continue;
                    }

                    // EmitCount carries the seconds left over from earlier frames.
                    float timecEmit = emiCtx.EmitCount + timeInSeconds;
                    while (timecEmit >= periodEmitCount && layer.ParticlesCount < particleLimit)
                    {
                        timecEmit -= periodEmitCount;
                        // After the subtraction, timecEmit is how long before the frame's end this
                        // particle was born, and timecEmit*fps is that as a fraction of the frame.
                        // The first emission gets the largest fraction and so starts nearest
                        // PrevPosition.
                        InitParticle(random, layer, ref emiCtx, origin, transform, &pData[layer.ParticlesCount], timecEmit * fps);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pData[layer.ParticlesCount]);

                        // The new particle is aged by that remaining time at once, so particles
                        // emitted early in the frame are already moved. If that time passes a
                        // keyframe, the particle moves on to its next keyframe as a live particle
                        // does, and it is not counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(&pData[layer.ParticlesCount], layer.KeyFrames, timecEmit);
                        while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pData[layer.ParticlesCount]))
                            kept = ProcessLifeTime(&pData[layer.ParticlesCount], layer.KeyFrames, 0);
                        if (kept)
                        {
                            // PrevPosition is taken before stepping and Position after, so the
                            // child context's first interpolation covers the particle's partial
                            // first step.
                            ref EmitterContext newEmiCtx = ref birthLayer.AddEmitter();
                            newEmiCtx.PrevPosition = pData[layer.ParticlesCount].RenderPosition;
                            StepParticle(layer.PhysicsEnvironment, physicsContext, &pData[layer.ParticlesCount], timecEmit);
                            newEmiCtx.Position = pData[layer.ParticlesCount].RenderPosition;
                            newEmiCtx.Direction = pData[layer.ParticlesCount].Direction;
                            newEmiCtx.Color.R = pData[layer.ParticlesCount].ColorR;
                            newEmiCtx.Color.G = pData[layer.ParticlesCount].ColorG;
                            newEmiCtx.Color.B = pData[layer.ParticlesCount].ColorB;
                            newEmiCtx.Color.A = pData[layer.ParticlesCount].ColorA;
                            newEmiCtx.Size.X = pData[layer.ParticlesCount].RenderSizeX;
                            newEmiCtx.Size.Y = pData[layer.ParticlesCount].RenderSizeY;
                            newEmiCtx.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                            // The child's accumulator starts at timecEmit minus one frame, so
                            // adding one frame's time to it yields exactly the particle's age.
                            newEmiCtx.EmitCount = timecEmit - timeInSeconds;
                            newEmiCtx.LifeTime = pData[layer.ParticlesCount].LifeTime;
                            newEmiCtx.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                            layer.ParticlesCount++;
                        }
                    }
                    // When the particle limit stops the loop, the modulo drops whole periods so no
                    // backlog builds up; e.g. 0.035 with a period of 0.01 becomes 0.005.
                    if (timecEmit >= periodEmitCount)
                    {
                        timecEmit %= periodEmitCount;
                    }
                    emiCtx.EmitCount = timecEmit;
                }
            }
        }
    }

    /// <summary>
    /// Ages the particle and reports whether it is still before its target keyframe. KeyFrameIndex
    /// names the keyframe being approached; e.g. StartTimePercent 0.5 with LifeTime 2 ends the
    /// segment at 1.0 s.
    /// </summary>
    unsafe protected bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;
        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    unsafe protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
        // Gravity and wind are scaled componentwise by scale once per frame rather than once per
        // particle.
        Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
        Vector2D.Multiply(scale, environment.Wind, out context->Wind);
    }

    /// <summary>
    /// Moves one particle by timeInSeconds. Color, size, rotation and frame advance linearly by the
    /// rates set in NextKeyFrame. Forces change velocity before velocity changes position, and wind
    /// shifts position directly. RenderPosition and RenderSize are rebuilt from scratch, so
    /// blending and turbulence never build up in Position or Size.
    /// </summary>
    unsafe protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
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

        Vector2D accel = Vector2D.Zero;
        // radial and tangential acceleration
        Vector2D radialDir = default;
        // Radial force acts along the particle's offset from its emit point, and tangential force
        // acts along that offset turned to (y, -x). The check skips both at the exact emit point,
        // where there is no direction.
        if (particle->Position.X != 0 || particle->Position.Y != 0)
        {
            Vector2D.Normalize(particle->Position, out radialDir);
            Vector2D tangentialDir = new Vector2D(radialDir.Y, -radialDir.X);
            radialDir.X *= particle->RadialAccel;
            radialDir.Y *= particle->RadialAccel;
            tangentialDir.X *= particle->TangentialAccel;
            tangentialDir.Y *= particle->TangentialAccel;
            accel.X = radialDir.X + tangentialDir.X;
            accel.Y = radialDir.Y + tangentialDir.Y;
        }

        // gravity
        Vector2D.Add(accel, context->Gravity, out accel);

        // magnetic
        Vector2D pos;
        // The magnetic pull grows with the distance to MagneticPoint, measured from the unblended
        // simulated position.
        pos.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
        pos.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
        Vector2D.Add(accel, pos, out accel);

        // air resistance
        Vector2D pos2;
        // Air resistance is a drag proportional to the current velocity.
        pos2.X = -particle->Direction.X * physicsEnvironment.AirResistance;
        pos2.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
        Vector2D.Add(accel, pos2, out accel);

        particle->Direction.X += accel.X * timeInSeconds;
        particle->Direction.Y += accel.Y * timeInSeconds;
        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        // wind
        particle->Position.X += context->Wind.X * timeInSeconds;
        particle->Position.Y += context->Wind.Y * timeInSeconds;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        // t is the age fraction scaled by BlendAlphaMultiplier and is the weight given to
        // Vector2D.Mix with BlendPosition; e.g. age 1 of lifetime 4 with multiplier 2 gives 0.5.
        var t = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

        Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, t, out particle->RenderPosition);

        // The map coordinate is the render position drifted by TurbulenceEvolution over layer
        // time. Taking the absolute value mirrors negative coordinates.
        int tex_x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
        int tex_y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
        tex_x = tex_x < 0 ? -tex_x : tex_x;
        tex_y = tex_y < 0 ? -tex_y : tex_y;
        // Tiles alternate between normal and flipped, so the map repeats without seams. For
        // example, width 64 and x 70 give tile 1 with remainder 6, and the odd tile turns that
        // into 63 - 6 = 57.
        int srcPosX = tex_x / physicsEnvironment.TurbulenceMapImageSize.Width;
        int srcPosY = tex_y / physicsEnvironment.TurbulenceMapImageSize.Height;
        int tex_x_ = tex_x - srcPosX * physicsEnvironment.TurbulenceMapImageSize.Width;
        int tex_y_ = tex_y - srcPosY * physicsEnvironment.TurbulenceMapImageSize.Height;
        tex_x_ += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - tex_x_ * 2) * (srcPosX & 1);
        tex_y_ += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - tex_y_ * 2) * (srcPosY & 1);

        // Turbulence fades in linearly over TurbulenceFadeInTime and is capped at full strength.
        float turbulenceAffect = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
        if (turbulenceAffect > 1) turbulenceAffect = 1;
        var fixFormatImage = (byte*)physicsEnvironment.TurbulenceMapImage;
        // The map holds one byte per pixel. X reads row tex_y_ and Y reads the vertically flipped
        // row, so one channel supplies two different values.
        pos.X = fixFormatImage[tex_x_ + tex_y_ * physicsEnvironment.TurbulenceMapImageSize.Width];
        pos.Y = fixFormatImage[tex_x_ + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - tex_y_) * physicsEnvironment.TurbulenceMapImageSize.Width];
        // Bytes are mapped to about -1..1: 0 becomes -1, 128 becomes 0 and 255 becomes about 0.99.
        Vector2D.Multiply(pos, 1 / 128f, out pos);
        Vector2D.Subtract(pos, 1, out pos);
        Vector2D.Multiply(pos, physicsEnvironment.TurbulenceAffectPosition * turbulenceAffect, out pos2);
        Vector2D.Add(particle->RenderPosition, pos2, out particle->RenderPosition);

        // Turbulence also changes the rendered size, which is kept from going below zero.
        float _affect = physicsEnvironment.TurbulenceAffectSize * turbulenceAffect;
        particle->RenderSizeX += pos.X * _affect;
        if (particle->RenderSizeX < 0)
        {
            particle->RenderSizeX = 0;
        }

        particle->RenderSizeY += pos.Y * _affect;
        if (particle->RenderSizeY < 0)
        {
            particle->RenderSizeY = 0;
        }
    }

    /// <summary>
    /// Moves the particle to its next keyframe and sets per-second rates that reach the next
    /// keyframe's value, with its own variance, exactly at that keyframe's start time. Only
    /// properties flagged in the keyframe being left change; the others get a rate of zero. It
    /// returns false when the particle has no next keyframe.
    /// </summary>
    unsafe protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
    {
        // After the last key frame, Loopback restarts from key frame 0 and resets elapsed time, so
        // the particle repeats its life. A particle with no lifetime ends even with Loopback.
        if (particle->KeyFrameIndex >= keyframes.Length - 1)
        {
            // Fewer than two keyframes cannot form a segment to loop over.
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
            {
                return false;
            }

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
        }
        ref var firstKeyFrame = ref keyframes[particle->KeyFrameIndex];
        var updateFlags = firstKeyFrame.UpdateFlags;
        particle->KeyFrameIndex++;

        ref var secondKeyFrame = ref keyframes[particle->KeyFrameIndex];
        // The reciprocal of the time remaining to the next keyframe. For example, LifeTime 2 and
        // StartTimePercent 0.5 give 1.0 s; with 0.2 s elapsed, 0.8 s remain, so 1.25 is the
        // factor, and red going from 0.2 to 1.0 changes by 1.0 per second.
        var denominator = 1 / (secondKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
        if ((updateFlags & ParticlesFlags.ColorR) != 0)
        {
            var random2 = 1 - random.NextFloat() * 2;
            // The next keyframe's target color is multiplied by the mask stored at spawn, the same
            // way the starting color was.
            var changeColor = secondKeyFrame.Color.R * particle->ColorMaskR;
            particle->DeltaColorR = (changeColor + secondKeyFrame.ColorVariance.R * random2 - particle->ColorR) * denominator;
        }
        else
        {
            particle->DeltaColorR = 0;
        }

        if ((updateFlags & ParticlesFlags.ColorG) != 0)
        {
            var random2 = 1 - random.NextFloat() * 2;
            var changeColor = secondKeyFrame.Color.G * particle->ColorMaskG;
            particle->DeltaColorG = (changeColor + secondKeyFrame.ColorVariance.G * random2 - particle->ColorG) * denominator;
        }
        else
        {
            particle->DeltaColorG = 0;
        }

        if ((updateFlags & ParticlesFlags.ColorB) != 0)
        {
            var random2 = 1 - random.NextFloat() * 2;
            var changeColor = secondKeyFrame.Color.B * particle->ColorMaskB;
            particle->DeltaColorB = (changeColor + secondKeyFrame.ColorVariance.B * random2 - particle->ColorB) * denominator;
        }
        else
        {
            particle->DeltaColorB = 0;
        }

        if ((updateFlags & ParticlesFlags.ColorA) != 0)
        {
            var random2 = 1 - random.NextFloat() * 2;
            var changeColor = secondKeyFrame.Color.A * particle->ColorMaskA;
            particle->DeltaColorA = (changeColor + secondKeyFrame.ColorVariance.A * random2 - particle->ColorA) * denominator;
        }
        else
        {
            particle->DeltaColorA = 0;
        }

        if ((updateFlags & ParticlesFlags.SizeX) != 0)
        {
            var random2 = 1 - random.NextFloat() * 2;
            particle->DeltaSizeX = (secondKeyFrame.Size.X + secondKeyFrame.SizeVariance.X * random2 - particle->SizeX) * denominator;
        }
        else
        {
            particle->DeltaSizeX = 0;
        }

        if ((updateFlags & ParticlesFlags.SizeY) != 0)
        {
            var random2 = 1 - random.NextFloat() * 2;
            particle->DeltaSizeY = (secondKeyFrame.Size.Y + secondKeyFrame.SizeVariance.Y * random2 - particle->SizeY) * denominator;
        }
        else
        {
            particle->DeltaSizeY = 0;
        }

        if ((updateFlags & ParticlesFlags.Rotate) != 0)
        {
            var random2 = 1 - random.NextFloat() * 2;
            particle->DeltaRotate = (secondKeyFrame.Rotate + secondKeyFrame.RotateVariance * random2 - particle->Rotate) * denominator;
        }
        else
        {
            particle->DeltaRotate = 0;
        }

        // random3 is drawn whether or not Frame is flagged. A flagged Frame gets the speed needed
        // to reach the target frame; otherwise it gets a fresh random emitter speed.
        var random3 = 1 - random.NextFloat() * 2;
        if ((updateFlags & ParticlesFlags.Frame) != 0)
        {
            particle->FrameSpeed = (secondKeyFrame.Frame + secondKeyFrame.FrameVariance * random3 - particle->Frame) * denominator;
        }
        else
        {
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random3;
        }
        return true;
    }
}
