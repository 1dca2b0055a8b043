/*
 * Runs the per-frame life and emission cycle for a particle layout with red, alpha, X size and
 * rotation. Live particles are aged and moved until each reaches its keyframe's start time; then
 * NextKeyFrame either aims them at the next keyframe or they are swap-removed. Afterwards each
 * emitter context turns accumulated time into new particles. InitParticle, NextKeyFrame,
 * ProcessLifeTime and StepParticle all work on Particle1458184 records cast from the layer's byte
 * buffer and all share one random generator, so the order of their draws fixes the outcome.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
 public class LayerUpdater1458232 : LayerUpdater {
  public override unsafe int ParticleSize {
   get {
    return sizeof(Particle1458184 );
   }
  }
  /// <summary>
  /// delta is the share of the frame left after this particle's emission moment. EmitPosition is
  /// interpolated from the current toward the previous emitter position by that share, so 0.25 puts
  /// it a quarter of the way back.
  /// </summary>
  protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1458184* particle, float delta) {
   Vector2D p;
   float temp;
   ref Emitter emitter = ref layer.Emitter;
   // Each property is jittered with temp = 1 - 2 * NextFloat; for example, LifeTime 3 with
   // variance 1 gives 2 to 4 when NextFloat stays in 0..1.
   temp = 1f - random.NextFloat() * 2.0f;
   particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
   particle->KeyFrameIndex = 0;
   particle->ElapsedTime = 0.0f;
   Vector2D deltaPosition = new Vector2D();
   Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
   Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
   Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);
   layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out p);
   ref Vector2D positionVariance = ref emitter.PositionVariance;
   ref Vector2D emitterPosition = ref emitter.EmitterPosition;
   p.X += (random.NextFloat() * 2 - 1) * positionVariance.X;
   p.X += emitterPosition.X - origin.X;
   p.Y += (random.NextFloat() * 2 - 1) * positionVariance.Y;
   p.Y += emitterPosition.Y - origin.Y;
   // Position is the transformed offset relative to EmitPosition. The matrix has no translation,
   // so emitter movement is carried entirely by EmitPosition.
   particle->Position.X = transform.A * p.X + transform.B * p.Y;
   particle->Position.Y = transform.C * p.X + transform.D * p.Y;
   particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
   particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
   temp = 1f - random.NextFloat() * 2.0f;
   // The degree angle becomes a unit vector, goes through the same matrix as the position, and is
   // then scaled by the jittered speed.
   MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * temp), out float a, out float b);
   particle->Direction.X = transform.A * a + transform.B * b;
   particle->Direction.Y = transform.C * a + transform.D * b;
   temp = 1f - random.NextFloat() * 2.0f;
   float s = emitter.Speed + emitter.SpeedVariance * temp;
   particle->Direction.X *= s;
   particle->Direction.Y *= s;
   temp = 1f - random.NextFloat() * 2.0f;
   particle->ColorR = layer.KeyFrames[0].Color.R;
   particle->ColorR += layer.KeyFrames[0].ColorVariance.R * temp;
   temp = 1f - random.NextFloat() * 2.0f;
   // Alpha, like red, starts from keyframe 0 plus its variance.
   particle->ColorA = layer.KeyFrames[0].Color.A;
   particle->ColorA += layer.KeyFrames[0].ColorVariance.A * temp;
   temp = 1f - random.NextFloat() * 2.0f;
   particle->SizeX = layer.KeyFrames[0].Size.X;
   particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp;
   temp = 1f - random.NextFloat() * 2.0f;
   particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * temp;
		}

  public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
   // delta is frameTime times 1e-3; invDelta later converts a leftover time back into a fraction
   // of the frame.
   float delta = frameTime * 1e-3f;
   float invDelta = 1f / delta;
   layer.ElapsedTime += delta;
   fixed (byte* pParticlesData = layer.ParticlesData) {
    Particle1458184* pParticle = (Particle1458184 *)pParticlesData;
    PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
    physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
    TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);
    // Removal copies the last record into slot i and decrements the count. Both paths of the else
    // step i back, so the moved or re-aimed record is handled again in the same frame.
    for (int i = 0; i < layer.ParticlesCount; i++) {
     if (ProcessLifeTime(&pParticle[i], layer.KeyFrames, delta)) {
      StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticle[i], delta);
     } else {
      if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticle[i])) {
       layer.ParticlesCount--;
       pParticle[i] = pParticle[layer.ParticlesCount];
      }
      else
      {
          // Undoing the delta before the retry keeps it from being added twice when
          // ProcessLifeTime runs again against the new keyframe.
          pParticle[i].ElapsedTime -= delta;
      }
      i--;
     }
    }
    layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
    EmitterContext[] emitterContexts = layer.EmitterContexts;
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
      // Duration -1 disables the cutoff; the percent window applies only when it is narrower than
      // 0..1 of the context's LifeTime.
      if (emitterEnvironment.Duration == -1f || t <= emitterEnvironment.Duration) {
       if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f) {
        float a = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
        float b = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

        if (emitterContext.ElapsedTime < a || emitterContext.ElapsedTime > b) {
         continue;
        }
       }
       // emitCount counts seconds, and every EmissionRate seconds yields one particle, so an
       // interval of 0.02 with 0.05 accumulated seconds emits two particles and leaves 0.01.
       float emitCount = emitterContext.EmitCount + delta;
       while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit) {
        emitCount -= emissionRate;
        InitParticle(random, layer, ref emitterContext, origin, transform, &pParticle[layer.ParticlesCount], emitCount * invDelta);
        // NextKeyFrame is applied right after InitParticle to set the deltas toward keyframe 1.
        // Its result is ignored here, and the following ProcessLifeTime ages the particle by its
        // leftover time.
        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticle[layer.ParticlesCount]);
        // If aging crosses a keyframe, NextKeyFrame is retried with zero extra time until the
        // particle sits before a keyframe or ends. Only kept particles raise ParticlesCount, so a
        // discarded record's slot is reused.
        bool kept = ProcessLifeTime(&pParticle[layer.ParticlesCount], layer.KeyFrames, emitCount);
        while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticle[layer.ParticlesCount]))
            kept = ProcessLifeTime(&pParticle[layer.ParticlesCount], layer.KeyFrames, 0);
        if (kept) {
         StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticle[layer.ParticlesCount], emitCount);
         layer.ParticlesCount++;
        }
       }
       // Reached only when the particle limit stopped emission; the modulo keeps less than one
       // interval, so no burst follows when space frees.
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
  /// Returns true while ElapsedTime is below the current keyframe's StartTimePercent times
  /// LifeTime.
  /// </summary>
  protected unsafe bool ProcessLifeTime(Particle1458184* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
   particle->ElapsedTime += timeInSeconds;
   return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
  }

  protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
  }

  /// <summary>
  /// Linear integration: each property grows by its delta times timeInSeconds, and the position
  /// grows by Direction times timeInSeconds. RenderSizeX mirrors SizeX.
  /// </summary>
  protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1458184* particle, float timeInSeconds) {
   particle->ColorR += particle->DeltaColorR * timeInSeconds;
   particle->ColorA += particle->DeltaColorA * timeInSeconds;
   particle->SizeX += particle->DeltaSizeX * timeInSeconds;
   particle->RenderSizeX = particle->SizeX;
   particle->Rotate += particle->DeltaRotate * timeInSeconds;
   Vector2D a = Vector2D.Zero;
   particle->Direction.X += a.X * timeInSeconds;
   particle->Direction.Y += a.Y * timeInSeconds;
   particle->Position.X += particle->Direction.X * timeInSeconds;
   particle->Position.Y += particle->Direction.Y * timeInSeconds;
   particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
   particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
  }

  /// <summary>
  /// On the last keyframe the particle ends unless Loopback is on, there are at least two keyframes
  /// and LifeTime is positive. In that case it restarts at keyframe 0 with ElapsedTime 0.
  /// </summary>
  protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1458184* particle) {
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
   // Each delta is the target plus variance, minus the current value, divided by the seconds left
   // to the next keyframe: alpha falling from 1.0 to 0.0 with 0.5 seconds left gives DeltaColorA
   // -2.0.
   invDelta = 1f / (keyframestop.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
   // Flags come from the keyframe being left, not the one approached; an unflagged property gets
   // delta 0 and draws no random value.
   if ((flags & ParticlesFlags.ColorR) != 0) {
    temp = 1.0f - random.NextFloat() * 2.0f;
    value = keyframestop.Color.R;
    particle->DeltaColorR = (value + keyframestop.ColorVariance.R * temp - particle->ColorR) * invDelta;
   } else {
    particle->DeltaColorR = 0f;
   }
   if ((flags & ParticlesFlags.ColorA) != 0) {
    temp = 1.0f - random.NextFloat() * 2.0f;
    value = keyframestop.Color.A;
    particle->DeltaColorA = (value + keyframestop.ColorVariance.A * temp - particle->ColorA) * invDelta;
   } else {
    particle->DeltaColorA = 0f;
   }
   if ((flags & ParticlesFlags.SizeX) != 0) {
    temp = 1.0f - random.NextFloat() * 2.0f;
    particle->DeltaSizeX = (keyframestop.Size.X + keyframestop.SizeVariance.X * temp - particle->SizeX) * invDelta;
   } else {
    particle->DeltaSizeX = 0f;
   }
   if ((flags & ParticlesFlags.Rotate) != 0) {
    temp = 1.0f - random.NextFloat() * 2.0f;
    particle->DeltaRotate = (keyframestop.Rotate + keyframestop.RotateVariance * temp - particle->Rotate) * invDelta;
   } else {
    particle->DeltaRotate = 0f;
   }
   return true;
  }
 }
}
