/*
 * Advances one particle layer per frame over a raw buffer of Particle7585864 records. Update first
 * ages each live particle: one still short of its target keyframe's start is moved by
 * StepParticle, and one past it is either retargeted by NextKeyFrame or removed by copying the
 * last live record into its slot. It then spawns burst particles counted in each emitter context,
 * followed by rate-driven particles from accumulated time, all capped by the smaller of the
 * layer's particle limit and its capacity. InitParticle rolls a particle's starting values from
 * the emitter and keyframe 0. NextKeyFrame turns the next keyframe into per-second rates that
 * StepParticle applies linearly alongside the physics.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
 public class LayerUpdater1047774716 : LayerUpdater
 {
  /// <summary>
  /// Update reads ParticlesData as consecutive records of this size, so ParticlesCount and Capacity
  /// are counted in these records.
  /// </summary>
  public override unsafe Int32 ParticleSize => sizeof(Particle7585864);

  /// <summary>
  /// Fills a fresh record from the emitter's base values plus random variance and from keyframe 0.
  /// delta places the spawn point between the context's current position (0) and its previous
  /// position (1), so particles emitted at different moments within one frame spread along the
  /// emitter's path. The Delta* rates are left to NextKeyFrame, which every caller runs right
  /// after.
  /// </summary>
  protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, Single delta)
  {
   Vector2D emitPositionOffset, position;
   ref Emitter emitter = ref layer.Emitter;
   // Each variance draw maps NextFloat linearly so that 0 gives 1 and 1 gives -1, letting a
   // Variance field widen a value both ways; LifeTime 2 with LifeTimeVariance 0.5 ranges from 1.5
   // to 2.5.
   var variance = 1.0f - random.NextFloat() * 2.0f;
   particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
   particle->KeyFrameIndex = 0;
   particle->ElapsedTime = 0.0f;
   // EmitPosition = Position + (PrevPosition - Position) * delta; Position (10,0), PrevPosition
   // (0,0) and delta 0.25 give (7.5,0).
   Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D emitPositionDelta);
   Vector2D.Multiply(in emitPositionDelta, delta, out emitPositionDelta);
   Vector2D.Add(in emitterContext.Position, in emitPositionDelta, out particle->EmitPosition);
   // Position is the offset from EmitPosition: the emitter function's shape sample, plus up to
   // ±PositionVariance per axis, plus the emitter's offset from origin, then passed through the
   // 2x2 transform.
   layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
   emitPositionOffset.X = random.NextFloat();
   position.X += (emitPositionOffset.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
   position.X += emitter.EmitterPosition.X - origin.X;
   emitPositionOffset.Y = random.NextFloat();
   position.Y += (emitPositionOffset.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
   position.Y += emitter.EmitterPosition.Y - origin.Y;
   particle->Position.X = transform.A * position.X + transform.B * position.Y;
   particle->Position.Y = transform.C * position.X + transform.D * position.Y;
   // Here RenderPosition is simply EmitPosition plus Position; StepParticle later also blends it
   // toward BlendPosition.
   particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
   particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
   variance = 1.0f - random.NextFloat() * 2.0f;
   // Angle is in degrees. The unit direction is turned by the same transform as the position and
   // then scaled by a rolled speed.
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
   // The inherited share of the context's motion is added after the speed scaling, so speed does
   // not multiply it.
   particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
   particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
   variance = 1.0f - random.NextFloat() * 2.0f;
   // Each colour channel mixes keyframe 0 with the context's colour by ColorInheritance and then
   // adds variance; R 1.0, context R 0.2, inheritance 0.5 and a variance roll of 0 give 0.6.
   particle->ColorR = layer.KeyFrames[0].Color.R;
   particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
   particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
   variance = 1.0f - random.NextFloat() * 2.0f;
   particle->ColorG = layer.KeyFrames[0].Color.G;
   particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
   particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
   variance = 1.0f - random.NextFloat() * 2.0f;
   particle->ColorB = layer.KeyFrames[0].Color.B;
   particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
   particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
   variance = 1.0f - random.NextFloat() * 2.0f;
   particle->ColorA = layer.KeyFrames[0].Color.A;
   particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
   particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
   variance = 1.0f - random.NextFloat() * 2.0f;
   // Size uses the same mix with SizeInheritance, and RenderSize mirrors the result.
   particle->SizeX = layer.KeyFrames[0].Size.X;
   particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
   particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
   particle->RenderSizeX = particle->SizeX;
   variance = 1.0f - random.NextFloat() * 2.0f;
   particle->SizeY = layer.KeyFrames[0].Size.Y;
   particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
   particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
   particle->RenderSizeY = particle->SizeY;
   variance = 1.0f - random.NextFloat() * 2.0f;
   // Frame and FrameSpeed are rolled here; NextKeyFrame may replace FrameSpeed with a rate that
   // reaches the next keyframe's frame.
   particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
   variance = 1.0f - random.NextFloat() * 2.0f;
   particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
  }
  public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, Single frameTime)
  {
   // frameTime is in milliseconds, so 16 gives 0.016 s. invTimeInSeconds later turns leftover
   // emission time into the 0..1 delta that InitParticle expects.
   Single timeInSeconds = frameTime * 0.001f;
   Single invTimeInSeconds = 1.0f / timeInSeconds;
   layer.ElapsedTime += timeInSeconds;
   // Pinning ParticlesData keeps every raw pointer valid for the whole update, including the
   // emission phase that writes at index ParticlesCount.
   fixed (Byte* particlesPointer = layer.ParticlesData)
   {
    Particle7585864* particlePointer = (Particle7585864*)particlesPointer;
    // One stack context per frame holds gravity and wind already multiplied by scale, and every
    // StepParticle call shares it.
    PhysicsEnvironmentContext* physicsContextPointer = stackalloc PhysicsEnvironmentContext[1];
    physicsContextPointer->ElapsedTime = layer.ElapsedTime;
    TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContextPointer);
    // Live records occupy indices 0..ParticlesCount-1 with no gaps, and the removal below keeps it
    // that way.
    for (Int32 particleIndex = 0; particleIndex < layer.ParticlesCount; ++particleIndex)
    {
     // ElapsedTime counts from spawn or from the last loopback, not from the current keyframe, and
     // is compared against the start of the keyframe the particle is heading to.
     if (ProcessLifeTime(&particlePointer[particleIndex], layer.KeyFrames, timeInSeconds))
     {
      StepParticle(in layer.PhysicsEnvironment, physicsContextPointer, &particlePointer[particleIndex], timeInSeconds);
     }
     else
     {
      // An ended particle is replaced by the last live record, and the --particleIndex below makes
      // the loop process that moved record in this same slot. If the slot was already the last
      // one, the lower count ends the loop.
      if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePointer[particleIndex]))
      {
       --layer.ParticlesCount;
       particlePointer[particleIndex] = particlePointer[layer.ParticlesCount];
      }
      else
      {
          // A retargeted particle is run again in the same slot, and ProcessLifeTime will add
          // timeInSeconds again, so it is taken off here to age the particle only once. After a
          // loopback ElapsedTime goes 0, then -0.016, then back to 0.
          particlePointer[particleIndex].ElapsedTime -= timeInSeconds;
      }
      --particleIndex;
     }
    }
    // Prepare runs once per frame, before any Emit call in either spawn loop.
    layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
    var emitterContexts = layer.EmitterContexts;
    // Both spawn loops stop at this cap and leave their remaining work pending.
    UInt32 maximumParticlesCount = (UInt32)layer.EmitterEnvironment.ParticleLimit;
    if (maximumParticlesCount > layer.Capacity)
    {
     maximumParticlesCount = layer.Capacity;
    }
    for (Int32 emitterContextIndex = 0; emitterContextIndex < layer.EmittersCount; ++emitterContextIndex)
    {
     ref EmitterContext emitterContext = ref emitterContexts[emitterContextIndex];
     // Burst particles spawn at the current position (delta 0) and get their first keyframe rates,
     // but they are not aged or stepped this frame. Any EmitParticleCount left when the cap is hit
     // carries over to later frames.
     while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maximumParticlesCount)
     {
      InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlePointer[layer.ParticlesCount], 0.0f);
      NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePointer[layer.ParticlesCount]);
      ++layer.ParticlesCount;
      --emitterContext.EmitParticleCount;
     }
    }
    ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
    // EmissionRate works as seconds per particle: EmitCount accumulates time, and each whole
    // interval yields one particle. Zero or less turns timed emission off.
    Single emissionRate = environment.EmissionRate;
    if (emissionRate > 0.0f)
    {
     for (Int32 emitterContextIndex = 0; emitterContextIndex < layer.EmittersCount; ++emitterContextIndex)
     {
      ref EmitterContext emitterContext = ref emitterContexts[emitterContextIndex];
      Single elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
      // A context that failed its probability roll never emits over time.
      if (elapsedTime < 0) continue;
      // Duration -1 means no end; otherwise a context stops emitting once its age exceeds
      // Duration.
      if (environment.Duration == -1.0f || elapsedTime <= environment.Duration)
      {
       // The emit window is checked only when it differs from the full 0..1 span, and it is
       // measured against the context's own LifeTime.
       if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
       {
        Single startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
        Single endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
        if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
        {
         continue;
        }
       }
       // With rate 0.005, EmitCount 0 and a 0.016 s frame, the loop spawns three particles with
       // leftovers 0.011, 0.006 and 0.001 (deltas 0.6875, 0.375 and 0.0625). Earlier particles sit
       // nearer the previous position and are aged more, and 0.001 carries over.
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
         // Stepping by the leftover time moves the new particle as if it had lived since its
         // moment of emission.
         StepParticle(in layer.PhysicsEnvironment, physicsContextPointer, &particlePointer[layer.ParticlesCount], emitCount);
         ++layer.ParticlesCount;
        }
       }
       // If the cap stopped the loop, whole intervals are dropped and only the fraction is kept,
       // so blocked particles do not pile up into a later burst; 0.012 % 0.005 = 0.002.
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
  /// Adds time to the particle's age and returns true while that age is below its target keyframe's
  /// start time; with LifeTime 2 and StartTimePercent 0.5 the switch comes at 1 s.
  /// </summary>
  protected unsafe Boolean ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, Single timeInSeconds)
  {
   particle->ElapsedTime += timeInSeconds;
   return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
  }
  protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
  {
   Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
   Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
  }
  /// <summary>
  /// Applies the per-second rates set by NextKeyFrame and then integrates motion. Acceleration
  /// updates Direction (the velocity) before Direction moves Position, and wind shifts Position
  /// directly without adding velocity.
  /// </summary>
  protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, Single timeInSeconds)
  {
   particle->ColorR += particle->DeltaColorR * timeInSeconds;
   particle->ColorG += particle->DeltaColorG * timeInSeconds;
   particle->ColorB += particle->DeltaColorB * timeInSeconds;
   particle->ColorA += particle->DeltaColorA * timeInSeconds;
   particle->SizeX += particle->DeltaSizeX * timeInSeconds;
   particle->RenderSizeX = particle->SizeX;
   particle->SizeY += particle->DeltaSizeY * timeInSeconds;
   particle->RenderSizeY = particle->SizeY;
   particle->Frame += timeInSeconds * particle->FrameSpeed;
   Vector2D accel = Vector2D.Zero, direction, zeroRadial;
   Single circleF;
   // Radial and tangential acceleration need a direction away from the emit point, so a particle
   // exactly at EmitPosition skips them rather than normalizing a zero vector. The tangent (Y, -X)
   // is the radial unit vector turned a quarter turn.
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
   // The magnetic pull grows with the distance from the particle's world position to
   // MagneticPoint, and air resistance opposes the current velocity.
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
   // The blend factor grows with age: ElapsedTime 1 of LifeTime 2 with multiplier 1 gives 0.5.
   circleF = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
   Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, circleF, out particle->RenderPosition);
  }
  /// <summary>
  /// Advances the particle to its next keyframe and sets each Delta rate so that, stepped over the
  /// remaining time, a flagged value lands on the target plus variance. Returns false when the
  /// particle ends.
  /// </summary>
  protected unsafe Boolean NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
  {
   // On the last keyframe the particle ends unless Loopback restarts it at keyframe 0 with its age
   // reset. A particle with no lifetime ends even with Loopback.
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
   // The flags of the keyframe being left decide which values change; an unflagged value gets a
   // zero rate and holds steady.
   ParticlesFlags updateFlags = keyframe0.UpdateFlags;
   ++particle->KeyFrameIndex;
   Single variance, deltaTime, positive, periodInSeconds, PI2, alpha;
   ref KeyFrame2 keyframe1 = ref keyframes[particle->KeyFrameIndex];
   // deltaTime is the reciprocal of the time left until the target keyframe: a target at 0.5 of
   // LifeTime 2 with age 0.8 gives 1 / 0.2 = 5, so a colour going from 1 to 0 gets a rate of -5
   // per second.
   deltaTime = 1.0f / (keyframe1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
   if ((updateFlags & ParticlesFlags.ColorR) != 0)
   {
    variance = 1.0f - random.NextFloat() * 2.0f;
    positive = keyframe1.Color.R;
    particle->DeltaColorR = (positive + keyframe1.ColorVariance.R * variance - particle->ColorR) * deltaTime;
   }
   else
   {
    particle->DeltaColorR = 0.0f;
   }
   if ((updateFlags & ParticlesFlags.ColorG) != 0)
   {
    variance = 1.0f - random.NextFloat() * 2.0f;
    periodInSeconds = keyframe1.Color.G;
    particle->DeltaColorG = (periodInSeconds + keyframe1.ColorVariance.G * variance - particle->ColorG) * deltaTime;
   }
   else
   {
    particle->DeltaColorG = 0.0f;
   }
   if ((updateFlags & ParticlesFlags.ColorB) != 0)
   {
    variance = 1.0f - random.NextFloat() * 2.0f;
    PI2 = keyframe1.Color.B;
    particle->DeltaColorB = (PI2 + keyframe1.ColorVariance.B * variance - particle->ColorB) * deltaTime;
   }
   else
   {
    particle->DeltaColorB = 0.0f;
   }
   if ((updateFlags & ParticlesFlags.ColorA) != 0)
   {
    variance = 1.0f - random.NextFloat() * 2.0f;
    alpha = keyframe1.Color.A;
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
   if ((updateFlags & ParticlesFlags.SizeY) != 0)
   {
    variance = 1.0f - random.NextFloat() * 2.0f;
    particle->DeltaSizeY = (keyframe1.Size.Y + keyframe1.SizeVariance.Y * variance - particle->SizeY) * deltaTime;
   }
   else
   {
    particle->DeltaSizeY = 0.0f;
   }
   // The frame variance is drawn whether or not Frame is flagged. Without the flag, FrameSpeed is
   // rerolled from the emitter instead of aiming at a frame.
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
