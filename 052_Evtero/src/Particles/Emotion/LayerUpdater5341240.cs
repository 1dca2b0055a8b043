/*
 * Updates one layer of Particle5341192 records each frame, a layout tracking green, blue, X size
 * and an animation frame value with its own speed. Update ages and moves live particles until each
 * reaches its current keyframe's start time. It then hands each one to NextKeyFrame to aim at the
 * next keyframe, or removes it. Finally it converts each emitter context's accumulated time into
 * new particles via InitParticle, NextKeyFrame and a partial step. Unlike the color and size
 * channels, Frame always moves at FrameSpeed, which NextKeyFrame either derives from the next
 * keyframe's frame or re-rolls from the emitter.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
 public class LayerUpdater5341240 : LayerUpdater {
  public override unsafe int ParticleSize {
   get {
    return sizeof(Particle5341192 );
   }
  }
  /// <summary>
  /// delta is the fraction of the frame left after this emission; it places EmitPosition that far
  /// back from the current emitter position toward the previous one.
  /// </summary>
  protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5341192* particle, float delta) {
   Vector2D p;
   float temp;
   ref Emitter emitter = ref layer.Emitter;
   // Jitter uses temp = 1 - 2 * NextFloat for every property. The draws happen in a fixed order,
   // so reordering them changes which random value each property receives.
   temp = 1f - random.NextFloat() * 2.0f;
   particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
   particle->KeyFrameIndex = 0;
   particle->ElapsedTime = 0.0f;
   Vector2D deltaPosition = new Vector2D();
   Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
   Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
   Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);
   // The emitter function's local offset is jittered, shifted by EmitterPosition minus origin, and
   // passed through the 2x2 transform; the result is relative to EmitPosition.
   layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out p);
   ref Vector2D positionVariance = ref emitter.PositionVariance;
   ref Vector2D emitterPosition = ref emitter.EmitterPosition;
   p.X += (random.NextFloat() * 2 - 1) * positionVariance.X;
   p.X += emitterPosition.X - origin.X;
   p.Y += (random.NextFloat() * 2 - 1) * positionVariance.Y;
   p.Y += emitterPosition.Y - origin.Y;
   particle->Position.X = transform.A * p.X + transform.B * p.Y;
   particle->Position.Y = transform.C * p.X + transform.D * p.Y;
   particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
   particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
   temp = 1f - random.NextFloat() * 2.0f;
   // Direction is the transformed unit vector of the jittered degree angle, multiplied by the
   // jittered speed.
   MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * temp), out float a, out float b);
   particle->Direction.X = transform.A * a + transform.B * b;
   particle->Direction.Y = transform.C * a + transform.D * b;
   temp = 1f - random.NextFloat() * 2.0f;
   float s = emitter.Speed + emitter.SpeedVariance * temp;
   particle->Direction.X *= s;
   particle->Direction.Y *= s;
   temp = 1f - random.NextFloat() * 2.0f;
   particle->ColorG = layer.KeyFrames[0].Color.G;
   particle->ColorG += layer.KeyFrames[0].ColorVariance.G * temp;
   temp = 1f - random.NextFloat() * 2.0f;
   particle->ColorB = layer.KeyFrames[0].Color.B;
   particle->ColorB += layer.KeyFrames[0].ColorVariance.B * temp;
   temp = 1f - random.NextFloat() * 2.0f;
   particle->SizeX = layer.KeyFrames[0].Size.X;
   particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp;
   temp = 1f - random.NextFloat() * 2.0f;
   // Frame starts from keyframe 0 plus variance and FrameSpeed starts from the emitter. When
   // Update calls NextKeyFrame right after this, that call assigns FrameSpeed again.
   particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * temp;
   temp = 1f - random.NextFloat() * 2.0f;
   particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
		}

  public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
   // frameTime times 1e-3 gives delta, so 20 becomes 0.02; existing particles are aged before any
   // are emitted.
   float delta = frameTime * 1e-3f;
   float invDelta = 1f / delta;
   layer.ElapsedTime += delta;
   fixed (byte* pParticlesData = layer.ParticlesData) {
    Particle5341192* pParticle = (Particle5341192 *)pParticlesData;
    PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
    physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
    TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);
    for (int i = 0; i < layer.ParticlesCount; i++) {
     if (ProcessLifeTime(&pParticle[i], layer.KeyFrames, delta)) {
      StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticle[i], delta);
     } else {
      // A particle that cannot advance is replaced by the last live record and the count drops.
      // Otherwise its delta is taken back. In both cases i-- repeats the slot in this frame.
      if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticle[i])) {
       layer.ParticlesCount--;
       pParticle[i] = pParticle[layer.ParticlesCount];
      }
      else
      {
          pParticle[i].ElapsedTime -= delta;
      }
      i--;
     }
    }
    layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
    EmitterContext[] emitterContexts = layer.EmitterContexts;
    // The emission ceiling is the smaller of ParticleLimit and Capacity.
    uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
    if (particleLimit > layer.Capacity) {
     particleLimit = layer.Capacity;
    }
    ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
    float emissionRate = emitterEnvironment.EmissionRate;
    if (emissionRate > 0f) {
     for (int i = 0; i < layer.EmittersCount; i++) {
      ref EmitterContext emitterContext = ref emitterContexts[i];
      float t = emitterContext.ElapsedTime += delta;
      // A context that failed its probability roll never emits over time.
      if (t < 0) continue;
      // Emission stops after Duration seconds unless Duration is -1. Within that time it happens
      // only inside the Start/End percent window of the context's LifeTime, when that window is
      // narrower than 0..1.
      if (emitterEnvironment.Duration == -1f || t <= emitterEnvironment.Duration) {
       if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f) {
        float a = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
        float b = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

        if (emitterContext.ElapsedTime < a || emitterContext.ElapsedTime > b) {
         continue;
        }
       }
       // With EmissionRate 0.05, a stored 0.03 and delta 0.04, emitCount reaches 0.07. One
       // particle is emitted with leftover 0.02, which passes fraction 0.5 to InitParticle, and
       // 0.02 is carried over.
       float emitCount = emitterContext.EmitCount + delta;
       while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit) {
        emitCount -= emissionRate;
        InitParticle(random, layer, ref emitterContext, origin, transform, &pParticle[layer.ParticlesCount], emitCount * invDelta);
        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticle[layer.ParticlesCount]);
        // The new particle is aged by its leftover time. Crossing a keyframe retries NextKeyFrame
        // with no extra time, and the particle is counted only if it ends up before a keyframe
        // rather than ending.
        bool kept = ProcessLifeTime(&pParticle[layer.ParticlesCount], layer.KeyFrames, emitCount);
        while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticle[layer.ParticlesCount]))
            kept = ProcessLifeTime(&pParticle[layer.ParticlesCount], layer.KeyFrames, 0);
        if (kept) {
         StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticle[layer.ParticlesCount], emitCount);
         layer.ParticlesCount++;
        }
       }
       // Reached only when the limit cut emission short; the modulo discards the backlog.
       if (emitCount >= emissionRate){
        emitCount %= emissionRate;
       }
       emitterContext.EmitCount = emitCount;
      }
     }
    }
   }
  }

  /// <summary>
  /// The particle stays in its segment while ElapsedTime is below StartTimePercent times LifeTime
  /// of its current keyframe.
  /// </summary>
  protected unsafe bool ProcessLifeTime(Particle5341192* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
   particle->ElapsedTime += timeInSeconds;
   return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
  }

  protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
  }

  /// <summary>
  /// Frame advances at FrameSpeed regardless of flags; the other channels use per-second deltas,
  /// which are zero when unflagged.
  /// </summary>
  protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5341192* particle, float timeInSeconds) {
   particle->ColorG += particle->DeltaColorG * timeInSeconds;
   particle->ColorB += particle->DeltaColorB * timeInSeconds;
   particle->SizeX += particle->DeltaSizeX * timeInSeconds;
   particle->RenderSizeX = particle->SizeX;
   particle->Frame += timeInSeconds * particle->FrameSpeed;
   Vector2D a = Vector2D.Zero;
   particle->Direction.X += a.X * timeInSeconds;
   particle->Direction.Y += a.Y * timeInSeconds;
   particle->Position.X += particle->Direction.X * timeInSeconds;
   particle->Position.Y += particle->Direction.Y * timeInSeconds;
   particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
   particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
  }

  /// <summary>
  /// Returns false on the last keyframe unless Loopback is on with two or more keyframes and a
  /// positive LifeTime, which restarts the particle at keyframe 0.
  /// </summary>
  protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5341192* particle) {
   if (particle->KeyFrameIndex >= keyframes.Length - 1) {
    if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) {
     return false;
    }
    particle->KeyFrameIndex = 0;
    particle->ElapsedTime = 0;
   }
   ref KeyFrame2 keyframestart = ref keyframes[particle->KeyFrameIndex];
   ParticlesFlags flags = keyframestart.UpdateFlags;
   particle->KeyFrameIndex++;
   float invDelta, temp, value;
   ref KeyFrame2 keyframestop = ref keyframes[particle->KeyFrameIndex];
   // invDelta is one over the seconds left to the next keyframe; green rising from 0.0 to 0.6 with
   // 0.3 seconds left gives DeltaColorG 2.0.
   invDelta = 1f / (keyframestop.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
   if ((flags & ParticlesFlags.ColorG) != 0) {
    temp = 1.0f - random.NextFloat() * 2.0f;
    value = keyframestop.Color.G;
    particle->DeltaColorG = (value + keyframestop.ColorVariance.G * temp - particle->ColorG) * invDelta;
   } else {
    particle->DeltaColorG = 0f;
   }
   if ((flags & ParticlesFlags.ColorB) != 0) {
    temp = 1.0f - random.NextFloat() * 2.0f;
    value = keyframestop.Color.B;
    particle->DeltaColorB = (value + keyframestop.ColorVariance.B * temp - particle->ColorB) * invDelta;
   } else {
    particle->DeltaColorB = 0f;
   }
   if ((flags & ParticlesFlags.SizeX) != 0) {
    temp = 1.0f - random.NextFloat() * 2.0f;
    particle->DeltaSizeX = (keyframestop.Size.X + keyframestop.SizeVariance.X * temp - particle->SizeX) * invDelta;
   } else {
    particle->DeltaSizeX = 0f;
   }
   // This draw happens whether or not the Frame flag is set, so every keyframe change consumes one
   // random value here. With the flag, FrameSpeed is set so Frame reaches the next keyframe's
   // value on time, and frame 2 heading to 8 with 0.5 seconds left gives 12 per second. Without
   // it, FrameSpeed is re-rolled around the emitter's value.
   temp = 1.0f - random.NextFloat() * 2.0f;
   if ((flags & ParticlesFlags.Frame) != 0) {
    particle->FrameSpeed = (keyframestop.Frame + keyframestop.FrameVariance * temp - particle->Frame) * invDelta;
   } else {
    particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
   }
   return true;
  }
 }
}
