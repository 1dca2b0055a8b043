/*
 * Advances one particle layer per frame over a raw buffer of Particle13877320 records, tinting
 * each particle from a colour mask image. Update ages live particles, steps those still short of
 * their target keyframe, and retargets or removes the rest, keeping live records packed at the
 * front. It then spawns burst and rate-driven particles up to the smaller of the particle limit
 * and the capacity. InitParticle samples a mask pixel at the particle's own position jitter and
 * stores it in the record, and NextKeyFrame multiplies each keyframe colour target by that stored
 * mask, so the tint lasts across keyframes. Only the X size is given a rate and stepped.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
 public class LayerUpdater1054066172 : LayerUpdater
 {
  /// <summary>
  /// Update casts ParticlesData to records of this size, so particle counts are counted in these
  /// records.
  /// </summary>
  public override unsafe Int32 ParticleSize => sizeof(Particle13877320);

  /// <summary>
  /// Builds a new record from emitter values with random variance, keyframe 0 and a colour mask
  /// pixel. delta runs from the context's current position (0) to its previous one (1), placing
  /// particles emitted within one frame along the emitter's path. NextKeyFrame, called right after
  /// by both spawn loops, supplies the rates.
  /// </summary>
  protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, Single delta)
  {
   Vector2D emitPositionOffset, position;
   ref Emitter emitter = ref layer.Emitter;
   // Variance draws run from 1 when NextFloat gives 0 down to -1 when it gives 1, so each Variance
   // field spreads a value both ways around its base.
   var variance = 1.0f - random.NextFloat() * 2.0f;
   particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
   particle->KeyFrameIndex = 0;
   particle->ElapsedTime = 0.0f;
   // The spawn point is Position + (PrevPosition - Position) * delta; delta 0.5 lands halfway
   // between the two positions.
   Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D emitPositionDelta);
   Vector2D.Multiply(in emitPositionDelta, delta, out emitPositionDelta);
   Vector2D.Add(in emitterContext.Position, in emitPositionDelta, out particle->EmitPosition);
   // The offset from EmitPosition combines the emitter function's sample, up to ±PositionVariance
   // per axis and the emitter's offset from origin, and then goes through the 2x2 transform.
   layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
   emitPositionOffset.X = random.NextFloat();
   position.X += (emitPositionOffset.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
   position.X += emitter.EmitterPosition.X - origin.X;
   emitPositionOffset.Y = random.NextFloat();
   position.Y += (emitPositionOffset.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
   position.Y += emitter.EmitterPosition.Y - origin.Y;
   particle->Position.X = transform.A * position.X + transform.B * position.Y;
   particle->Position.Y = transform.C * position.X + transform.D * position.Y;
   particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
   particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
   variance = 1.0f - random.NextFloat() * 2.0f;
   // Angle is in degrees; the direction is turned by the same transform as the position, then
   // scaled by the rolled speed.
   MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out var cos, out var sin);
   particle->Direction.X = transform.A * cos + transform.B * sin;
   particle->Direction.Y = transform.C * cos + transform.D * sin;
   variance = 1.0f - random.NextFloat() * 2.0f;
   var speed = emitter.Speed + emitter.SpeedVariance * variance;
   particle->Direction.X *= speed;
   particle->Direction.Y *= speed;
   variance = 1.0f - random.NextFloat() * 2.0f;
   particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
   variance = 1.0f - random.NextFloat() * 2.0f;
   particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
   // The inherited context motion is added after the speed scaling and is not multiplied by it.
   particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
   particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
   {
    // The same 0..1 draws that jitter the position pick the mask pixel: the low end of each jitter
    // maps to the first column or row and the high end to the last. Offset X 0.5 on a 64-wide mask
    // gives column (int)31.5 = 31.
    var widthIndex = (Int32)(emitPositionOffset.X * (emitter.ColorMaskImageSize.Width - 1));
    var heightIndex = (Int32)(emitPositionOffset.Y * (emitter.ColorMaskImageSize.Height - 1));
    var texturePointer = (UInt32*)(void*)(IntPtr)emitter.ColorMaskImage;
    // Pixels are read as 32-bit values in rows of Width pixels, so the index is column + row *
    // Width.
    texturePointer += widthIndex + heightIndex * emitter.ColorMaskImageSize.Width;
    Color pixel;
    pixel.Argb = *texturePointer;
    ColorF colorMask;
    // Each 8-bit channel is scaled to 0..1 by 1/255.
    colorMask.R = pixel.R * (1.0f / 0xff);
    colorMask.G = pixel.G * (1.0f / 0xff);
    colorMask.B = pixel.B * (1.0f / 0xff);
    colorMask.A = pixel.A * (1.0f / 0xff);
    variance = 1.0f - random.NextFloat() * 2.0f;
    particle->ColorR = layer.KeyFrames[0].Color.R;
    // The mask is kept in the record so NextKeyFrame can apply it to every later colour target.
    particle->ColorMaskR = colorMask.R;
    // The mask scales only the keyframe colour, before inheritance and variance: keyframe R 1.0,
    // mask 0.5, context R 1.0 and inheritance 0.5 give 0.5 * 0.5 + 1.0 * 0.5 = 0.75.
    particle->ColorR *= colorMask.R;
    particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
    particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
    variance = 1.0f - random.NextFloat() * 2.0f;
    particle->ColorG = layer.KeyFrames[0].Color.G;
    particle->ColorMaskG = colorMask.G;
    particle->ColorG *= colorMask.G;
    particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
    particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
    variance = 1.0f - random.NextFloat() * 2.0f;
    particle->ColorB = layer.KeyFrames[0].Color.B;
    particle->ColorMaskB = colorMask.B;
    particle->ColorB *= colorMask.B;
    particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
    particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
    variance = 1.0f - random.NextFloat() * 2.0f;
    particle->ColorA = layer.KeyFrames[0].Color.A;
    particle->ColorMaskA = colorMask.A;
    particle->ColorA *= colorMask.A;
    particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
    particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
    // Size X mixes keyframe 0 with the context's size by SizeInheritance, then adds variance;
    // RenderSizeX mirrors it.
    variance = 1.0f - random.NextFloat() * 2.0f;
    particle->SizeX = layer.KeyFrames[0].Size.X;
    particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
    particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
    particle->RenderSizeX = particle->SizeX;
    variance = 1.0f - random.NextFloat() * 2.0f;
    // The rolled FrameSpeed may be replaced by NextKeyFrame with a rate aimed at the next
    // keyframe's frame.
    particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
    variance = 1.0f - random.NextFloat() * 2.0f;
    particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
   }
  }
  public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, Single frameTime)
  {
   // Milliseconds become seconds, so 16 gives 0.016; the inverse converts leftover emission time
   // into a 0..1 delta.
   Single timeInSeconds = frameTime * 0.001f;
   Single invTimeInSeconds = 1.0f / timeInSeconds;
   layer.ElapsedTime += timeInSeconds;
   // The buffer stays pinned while raw pointers into it are used, including writes at index
   // ParticlesCount during spawning.
   fixed (Byte* particlesPointer = layer.ParticlesData)
   {
    Particle13877320* particlePointer = (Particle13877320*)particlesPointer;
    // Gravity and wind are scaled once into this stack context and shared by all StepParticle
    // calls this frame.
    PhysicsEnvironmentContext* physicsContextPointer = stackalloc PhysicsEnvironmentContext[1];
    physicsContextPointer->ElapsedTime = layer.ElapsedTime;
    TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContextPointer);
    for (Int32 particleIndex = 0; particleIndex < layer.ParticlesCount; ++particleIndex)
    {
     // Age counts from spawn or from the last loopback and is tested against the start of the
     // keyframe the particle is heading to.
     if (ProcessLifeTime(&particlePointer[particleIndex], layer.KeyFrames, timeInSeconds))
     {
      StepParticle(in layer.PhysicsEnvironment, physicsContextPointer, &particlePointer[particleIndex], timeInSeconds);
     }
     else
     {
      // When a particle ends, the last live record is copied over it and the slot is processed
      // again through --particleIndex, so no record is skipped and no gap is left.
      if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePointer[particleIndex]))
      {
       --layer.ParticlesCount;
       particlePointer[particleIndex] = particlePointer[layer.ParticlesCount];
      }
      else
      {
          // The slot is revisited and ProcessLifeTime adds timeInSeconds again, so it is
          // subtracted here to avoid double ageing; after a loopback the age goes 0, then -0.016,
          // then back to 0.
          particlePointer[particleIndex].ElapsedTime -= timeInSeconds;
      }
      --particleIndex;
     }
    }

    layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
    var emitterContexts = layer.EmitterContexts;
    // Spawning stops at the smaller of ParticleLimit and Capacity.
    UInt32 maximumParticlesCount = (UInt32)layer.EmitterEnvironment.ParticleLimit;
    if (maximumParticlesCount > layer.Capacity)
    {
     maximumParticlesCount = layer.Capacity;
    }
    for (Int32 emitterContextIndex = 0; emitterContextIndex < layer.EmittersCount; ++emitterContextIndex)
    {
     ref EmitterContext emitterContext = ref emitterContexts[emitterContextIndex];
     // Burst particles start at the current position with delta 0, get first keyframe rates, and
     // are neither aged nor stepped this frame. Unspawned counts stay in EmitParticleCount for
     // later frames.
     while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maximumParticlesCount)
     {
      InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlePointer[layer.ParticlesCount], 0.0f);
      NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePointer[layer.ParticlesCount]);
      ++layer.ParticlesCount;
      --emitterContext.EmitParticleCount;
     }
    }
    ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
    // EmissionRate is seconds per particle: each whole interval accumulated in EmitCount yields
    // one particle, and zero or less disables timed emission.
    Single emissionRate = environment.EmissionRate;
    if (emissionRate > 0.0f)
    {
     for (Int32 emitterContextIndex = 0; emitterContextIndex < layer.EmittersCount; ++emitterContextIndex)
     {
      ref EmitterContext emitterContext = ref emitterContexts[emitterContextIndex];
      Single elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
      // A context that failed its probability roll never emits over time.
      if (elapsedTime < 0) continue;
      // Duration -1 means endless emission; otherwise a context emits only up to that age.
      if (environment.Duration == -1.0f || elapsedTime <= environment.Duration)
      {
       // The window is measured against the context's LifeTime and is skipped when it spans the
       // whole 0..1 range.
       if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
       {
        Single startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
        Single endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
        if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
        {
         continue;
        }
       }
       // Rate 0.004 with a 0.010 s frame and no carry spawns two particles with leftovers 0.006
       // and 0.002 (deltas 0.6 and 0.2), and 0.002 carries forward.
       Single emitCount = emitterContext.EmitCount + timeInSeconds;
       while (emitCount >= emissionRate && layer.ParticlesCount < maximumParticlesCount)
       {
        emitCount -= emissionRate;
        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlePointer[layer.ParticlesCount], emitCount * invTimeInSeconds);
        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePointer[layer.ParticlesCount]);
        // The new particle is aged by its leftover time. If that passes a keyframe, it moves on to
        // its next keyframe as a live particle does, and it is not counted only when NextKeyFrame
        // ends it.
        bool kept = ProcessLifeTime(&particlePointer[layer.ParticlesCount], layer.KeyFrames, emitCount);
        while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePointer[layer.ParticlesCount]))
            kept = ProcessLifeTime(&particlePointer[layer.ParticlesCount], layer.KeyFrames, 0);
        if (kept)
        {
         // The leftover time is the time since this particle's emission moment, so it is stepped
         // by that much.
         StepParticle(in layer.PhysicsEnvironment, physicsContextPointer, &particlePointer[layer.ParticlesCount], emitCount);
         ++layer.ParticlesCount;
        }
       }
       // When the cap cut the loop short, only the fractional interval survives; 0.009 % 0.004 =
       // 0.001, so blocked particles do not burst out later.
       if (emitCount >= emissionRate)
       {
        emitCount %= emissionRate;
       }
       emitterContext.EmitCount = emitCount;
      }
     }
    }
   }
  }

  /// <summary>
  /// Returns true while the accumulated age is below StartTimePercent * LifeTime of the target
  /// keyframe; LifeTime 4 with 0.25 switches at 1 s.
  /// </summary>
  protected unsafe Boolean ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, Single timeInSeconds)
  {
   particle->ElapsedTime += timeInSeconds;
   return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
  }
  /// <summary>
  /// Gravity and wind are multiplied by scale per axis.
  /// </summary>
  protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
  {
   Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
   Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
  }
  /// <summary>
  /// Applies colour, size and frame rates, then moves the particle: velocity changes before
  /// position, and wind moves position without changing velocity.
  /// </summary>
  protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, Single timeInSeconds)
  {
   particle->ColorR += particle->DeltaColorR * timeInSeconds;
   particle->ColorG += particle->DeltaColorG * timeInSeconds;
   particle->ColorB += particle->DeltaColorB * timeInSeconds;
   particle->ColorA += particle->DeltaColorA * timeInSeconds;
   particle->SizeX += particle->DeltaSizeX * timeInSeconds;
   particle->RenderSizeX = particle->SizeX;
   particle->Frame += timeInSeconds * particle->FrameSpeed;
   Vector2D accel = Vector2D.Zero, direction, zeroRadial;
   Single circleF;
   // A particle sitting exactly on its emit point has no radial direction, so the radial and
   // tangential terms are skipped rather than normalizing zero. The tangent (Y, -X) is
   // perpendicular to the radial unit vector.
   if (particle->Position.X != 0f || particle->Position.Y != 0f)
   {
    Vector2D.Normalize(in particle->Position, out zeroRadial);
    Vector2D radial = new Vector2D(zeroRadial.Y, -zeroRadial.X);
    zeroRadial.X *= particle->RadialAccel;
    zeroRadial.Y *= particle->RadialAccel;
    radial.X *= particle->TangentialAccel;
    radial.Y *= particle->TangentialAccel;
    accel.X = zeroRadial.X + radial.X;
    accel.Y = zeroRadial.Y + radial.Y;
   }
   accel.X += context->Gravity.X;
   accel.Y += context->Gravity.Y;
   // The magnetic pull scales with the distance to MagneticPoint, and air resistance pushes
   // against the current velocity.
   direction.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
   direction.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
   Vector2D.Add(in accel, in direction, out accel);
   direction.X = -particle->Direction.X * physicsEnvironment.AirResistance;
   direction.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
   Vector2D.Add(in accel, in direction, out accel);
   particle->Direction.X += accel.X * timeInSeconds;
   particle->Direction.Y += accel.Y * timeInSeconds;
   particle->Position.X += particle->Direction.X * timeInSeconds;
   particle->Position.Y += particle->Direction.Y * timeInSeconds;
   particle->Position.X += context->Wind.X * timeInSeconds;
   particle->Position.Y += context->Wind.Y * timeInSeconds;
   particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
   particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
   // The blend factor is the fraction of lifetime lived times BlendAlphaMultiplier; age 3 of
   // LifeTime 4 with multiplier 2 gives 1.5.
   circleF = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
   Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, circleF, out particle->RenderPosition);
  }
  /// <summary>
  /// Moves the particle to its next keyframe and sets rates that carry each flagged value to its
  /// target over the time left, or returns false when the particle ends.
  /// </summary>
  protected unsafe Boolean NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
  {
   // At the last keyframe the particle ends unless Loopback applies, there are at least two
   // keyframes and its LifeTime is positive; a loopback restarts it at keyframe 0 with zero age.
   if (particle->KeyFrameIndex >= keyframes.Length - 1)
   {
    if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
    {
     return false;
    }
    particle->KeyFrameIndex = 0;
    particle->ElapsedTime = 0.0f;
   }
   ref KeyFrame2 keyframe0 = ref keyframes[particle->KeyFrameIndex];
   // Flags come from the keyframe being left; an unflagged value gets a zero rate and holds.
   ParticlesFlags updateFlags = keyframe0.UpdateFlags;
   ++particle->KeyFrameIndex;
   Single variance, deltaTime, positive, periodInSeconds, PI2, alpha;
   ref KeyFrame2 keyframe1 = ref keyframes[particle->KeyFrameIndex];
   // The reciprocal of the time left to the target: a target at 0.75 of LifeTime 2 with age 1.0
   // gives 1 / 0.5 = 2.
   deltaTime = 1.0f / (keyframe1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
   if ((updateFlags & ParticlesFlags.ColorR) != 0)
   {
    variance = 1.0f - random.NextFloat() * 2.0f;
    // Targets are scaled by the stored mask, as keyframe 0 was in InitParticle; target R 0.8 with
    // mask 0.5 aims for 0.4 plus variance.
    positive = keyframe1.Color.R * particle->ColorMaskR;
    particle->DeltaColorR = (positive + keyframe1.ColorVariance.R * variance - particle->ColorR) * deltaTime;
   }
   else
   {
    particle->DeltaColorR = 0.0f;
   }
   if ((updateFlags & ParticlesFlags.ColorG) != 0)
   {
    variance = 1.0f - random.NextFloat() * 2.0f;
    periodInSeconds = keyframe1.Color.G * particle->ColorMaskG;
    particle->DeltaColorG = (periodInSeconds + keyframe1.ColorVariance.G * variance - particle->ColorG) * deltaTime;
   }
   else
   {
    particle->DeltaColorG = 0.0f;
   }
   if ((updateFlags & ParticlesFlags.ColorB) != 0)
   {
    variance = 1.0f - random.NextFloat() * 2.0f;
    PI2 = keyframe1.Color.B * particle->ColorMaskB;
    particle->DeltaColorB = (PI2 + keyframe1.ColorVariance.B * variance - particle->ColorB) * deltaTime;
   }
   else
   {
    particle->DeltaColorB = 0.0f;
   }
   if ((updateFlags & ParticlesFlags.ColorA) != 0)
   {
    variance = 1.0f - random.NextFloat() * 2.0f;
    alpha = keyframe1.Color.A * particle->ColorMaskA;
    particle->DeltaColorA = (alpha + keyframe1.ColorVariance.A * variance - particle->ColorA) * deltaTime;
   }
   else
   {
    particle->DeltaColorA = 0.0f;
   }
   if ((updateFlags & ParticlesFlags.SizeX) != 0)
   {
    variance = 1.0f - random.NextFloat() * 2.0f;
    particle->DeltaSizeX = (keyframe1.Size.X + keyframe1.SizeVariance.X * variance - particle->SizeX) * deltaTime;
   }
   else
   {
    particle->DeltaSizeX = 0.0f;
   }
   // This draw happens whether or not Frame is flagged. Without the flag, FrameSpeed is rerolled
   // from the emitter's values.
   variance = 1.0f - random.NextFloat() * 2.0f;
   if ((updateFlags & ParticlesFlags.Frame) != 0)
   {
    particle->FrameSpeed = (keyframe1.Frame + keyframe1.FrameVariance * variance - particle->Frame) * deltaTime;
   }
   else
   {
    particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
   }
   return true;
  }
 }
}
