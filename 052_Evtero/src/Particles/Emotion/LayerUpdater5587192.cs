/*
 * Simulates a particle layer whose records hold red and blue channels, a size, a rotation and an
 * animation frame, plus per-particle radial and tangential acceleration. Update ages and steps the
 * live particles, changes keyframes through NextKeyFrame or compacts dead ones away, then emits
 * new particles for each emitter context through InitParticle. NextKeyFrame converts each keyframe
 * gap into per-second deltas, and StepParticle adds those deltas and integrates gravity with
 * radial and tangential pulls. Records are Particle5587016 structs overlaid on the layer's
 * ParticlesData byte buffer.
 */
namespace Evtero.Particles.Emotion {
  using System;

  using Evtero.Utils;


  public class LayerUpdater5587192 : LayerUpdater {
    /// <summary>
    /// Size of one Particle5587016, the element stride Update uses when it reads ParticlesData
    /// through a pointer.
    /// </summary>
    public override unsafe Int32 ParticleSize => sizeof(Particle5587016);

    /// <summary>
    /// Builds a new record at index ParticlesCount; it counts as live only once Update increments
    /// the count. delta places it between the emitter's previous and current positions.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5587016 *particle, Single delta) {
      Vector2D              variance;
      Vector2D              position;

      ref Emitter           emitter  = ref layer.Emitter;
      // A random r becomes 1 - 2r, so r = 0 gives 1 and the lifetime is LifeTime +
      // LifeTimeVariance, the top of its spread.
      Single                value    = 1.0f - random.NextFloat() * 2.0f;

      particle->LifeTime             = emitter.LifeTime + emitter.LifeTimeVariance * value;
      particle->KeyFrameIndex        = 0;
      particle->ElapsedTime          = 0.0f;

      Vector2D prevPosition = default;
                              // The emit point is interpolated back along the emitter's last move.
                              // For example, delta 1 would put it at PrevPosition and delta 0 at
                              // Position.
                              Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevPosition);
                              Vector2D.Multiply(in prevPosition, delta, out prevPosition);
                              Vector2D.Add(in emitterContext.Position, in prevPosition, out particle->EmitPosition);

      layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

      // Jitter on each axis uses 2v - 1 times the variance, then the emitter's position is shifted
      // by origin.
      variance.X              = random.NextFloat();
      position.X             += (variance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
      position.X             += emitter.EmitterPosition.X - origin.X;

      variance.Y              = random.NextFloat();
      position.Y             += (variance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
      position.Y             += emitter.EmitterPosition.Y - origin.Y;

      // The local offset is multiplied by the 2x2 matrix only, with no translation; it stays
      // relative to EmitPosition.
      particle->Position.X    = transform.A * position.X   + transform.B    * position.Y;
      particle->Position.Y    = transform.C * position.X   + transform.D    * position.Y;

      // Calculate render position, assuming particle is also emitter like position
      particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
      particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

      value                   = 1.0f - random.NextFloat() * 2.0f;
      // The angle is in degrees. The unit vector goes through the same matrix and is scaled by a
      // jittered speed to form the velocity.
      MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * value), out Single cos, out Single sin);

      particle->Direction.X   = transform.A * cos + transform.B * sin;
      particle->Direction.Y   = transform.C * cos + transform.D * sin;

      value                   = 1.0f - random.NextFloat() * 2.0f;
      Single speed            = emitter.Speed + emitter.SpeedVariance * value;

      particle->Direction.X  *= speed;
      particle->Direction.Y  *= speed;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      // The radial and tangential strengths are fixed per particle at spawn; StepParticle applies
      // them along the particle's offset from the emit point.
      particle->RadialAccel   = emitter.RadialAccel + emitter.RadialAccelVariance * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      // Keyframe 0 sets the starting red, blue, size, rotation and frame, each with its own random
      // draw.
      particle->ColorR        = layer.KeyFrames[0].Color.R;
      particle->ColorR       += layer.KeyFrames[0].ColorVariance.R * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      particle->ColorB        = layer.KeyFrames[0].Color.B;
      particle->ColorB       += layer.KeyFrames[0].ColorVariance.B * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      particle->SizeX         = layer.KeyFrames[0].Size.X;
      particle->SizeX        += layer.KeyFrames[0].SizeVariance.X * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      particle->Rotate        = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      particle->Frame         = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      // The emitter supplies the starting frame speed; NextKeyFrame, called right after spawning,
      // may replace it.
      particle->FrameSpeed    = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
    }

    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, Single frameTime) {
      // The frame time arrives in milliseconds, so 20 becomes 0.02 s and delta becomes 50.
      Single timeInSeconds = frameTime * 0.001f;
      Single delta         = 1.0f / timeInSeconds;
      layer.ElapsedTime   += timeInSeconds;

      fixed(Byte *ptr = layer.ParticlesData) {
        Particle5587016 *particles = (Particle5587016 *)ptr;
        // This stack context holds the layer's elapsed time and scaled gravity for the
        // StepParticle calls of this update.
        PhysicsEnvironmentContext *context = stackalloc PhysicsEnvironmentContext[1];
        context[0].ElapsedTime = layer.ElapsedTime;
        TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

        // A particle still short of its target keyframe is stepped. Otherwise it is retargeted or
        // dropped, and then the same slot is looked at again.
        for(Int32 i = 0; i < layer.ParticlesCount; ++i) {
          if(ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds)) {
            StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
          }
          else {
            if(!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i])) {
              --layer.ParticlesCount;
              // Overwrites the dead particle with the last live one, so the live range stays
              // packed but reordered.
              particles[i] = particles[layer.ParticlesCount];
            }
            else
            {
                // Compensates for the re-add: the revisit calls ProcessLifeTime with this frame's
                // time again.
                particles[i].ElapsedTime -= timeInSeconds;
            }
            // Decrementing i reprocesses slot i, whose contents just changed.
            --i;
          }
        }

        // Prepared once per update, before the spawn loop's Emit calls.
        layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

        EmitterContext[] emitterContexts  = layer.EmitterContexts;
        // Spawning stops at whichever is smaller, the environment's particle limit or the buffer's
        // capacity.
        UInt32           particlesAllowed = (UInt32)layer.EmitterEnvironment.ParticleLimit;
        if(particlesAllowed > layer.Capacity) {
          particlesAllowed = layer.Capacity;
        }

        ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
        Single emissionRate = environment.EmissionRate;
        if(emissionRate > 0.0f) {
          for(Int32 e = 0; e < layer.EmittersCount; ++e) {
            ref EmitterContext context3 = ref emitterContexts[e];
            context3.ElapsedTime += timeInSeconds;
            // A context that failed its probability roll never emits over time.
            if(context3.ElapsedTime < 0) continue;
            // A Duration of -1 disables the time limit on emission.
            if(environment.Duration == -1.0f || context3.ElapsedTime <= environment.Duration) {
              // Unused emission seconds carried from earlier frames plus this frame's time. Each
              // particle costs EmissionRate seconds.
              Single emitCount = context3.EmitCount + timeInSeconds;

              // The window check is skipped for the full 0 to 1 range. For LifeTime 10, start 0.1
              // and end 0.3, emission happens only from 1 s to 3 s, and time outside the window is
              // not stored.
              if(environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f) {
                Single startTime = environment.StartEmitTimePercent * context3.LifeTime;
                Single endTime   = environment.EndEmitTimePercent * context3.LifeTime;
                if(context3.ElapsedTime < startTime || context3.ElapsedTime > endTime) {
                  continue;
                }
              }

              // With rate 0.005 and 0.012 s available, two particles spawn, aged 0.007 and 0.002
              // s, and 0.002 s carries over.
              while(emitCount >= emissionRate && layer.ParticlesCount < particlesAllowed) {
                emitCount -= emissionRate;

                InitParticle(random, layer, ref context3, in origin, in transform, &particles[layer.ParticlesCount], emitCount * delta);
                // Sets the new particle's target to keyframe 1 with its segment deltas.
                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                // The leftover time ages the new particle. Each time that passes a keyframe, the
                // particle is retargeted and rechecked without adding more time, and it joins the
                // live range only if it is still alive.
                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                  kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                if(kept) {
                  StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitCount);
                  ++layer.ParticlesCount;
                }
              }
              // Only true after the particle limit stopped the loop. The remainder keeps a partial
              // interval, so 0.012 with rate 0.005 keeps 0.002.
              if(emitCount >= emissionRate) {
                emitCount %= emissionRate;
              }
              context3.EmitCount = emitCount;
            }
          }
        }
      }
    }

    /// <summary>
    /// Ages the particle and says whether it has not yet reached its target keyframe's start,
    /// StartTimePercent times its lifetime. With LifeTime 3 and StartTimePercent 1, it returns true
    /// until 3 s.
    /// </summary>
    protected unsafe Boolean ProcessLifeTime(Particle5587016 *particle, KeyFrame2[] keyFrames, Single timeInSeconds) {
      particle->ElapsedTime += timeInSeconds;
      return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext *context) {
      // Scales gravity by the scale argument once per update for every particle.
      Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
    }

    /// <summary>
    /// Applies the keyframe deltas and frame speed, then sums gravity with radial and tangential
    /// acceleration and integrates velocity and position.
    /// </summary>
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext *context, Particle5587016 *particle, Single timeInSeconds) {
      particle->ColorR              += particle->DeltaColorR   * timeInSeconds;
      particle->ColorB              += particle->DeltaColorB   * timeInSeconds;
      particle->SizeX               += particle->DeltaSizeX    * timeInSeconds;
      particle->RenderSizeX          = particle->SizeX;
      particle->Rotate              += particle->DeltaRotate   * timeInSeconds;
      particle->Frame               += timeInSeconds           * particle->FrameSpeed;

      Vector2D acceleration          = Vector2D.Zero;
      Vector2D normalize             = default;
      // Position is the offset from EmitPosition. A zero offset has no direction to normalize, so
      // the radial and tangential terms are skipped there.
      if(particle->Position.X != 0.0f || particle->Position.Y != 0.0f) {
        Vector2D.Normalize(in particle->Position, out normalize);
        // (Y, -X) is the unit offset turned 90 degrees, which gives the tangential direction.
        Vector2D tangential = new Vector2D(normalize.Y, -normalize.X);
        // A positive RadialAccel pushes away from the emit point and a negative one pulls toward
        // it. For an offset of (3, 4), the unit vector is (0.6, 0.8).
        normalize.X *= particle->RadialAccel;
        normalize.Y *= particle->RadialAccel;
        tangential.X *= particle->TangentialAccel;
        tangential.Y *= particle->TangentialAccel;

        acceleration.X = normalize.X + tangential.X;
        acceleration.Y = normalize.Y + tangential.Y;
      }
      acceleration.X                += context->Gravity.X;
      acceleration.Y                += context->Gravity.Y;

      // Velocity is updated first, and the new velocity then moves the position within the same
      // step.
      particle->Direction.X         += acceleration.X * timeInSeconds;
      particle->Direction.Y         += acceleration.Y * timeInSeconds;

      particle->Position.X          += particle->Direction.X * timeInSeconds;
      particle->Position.Y          += particle->Direction.Y * timeInSeconds;

      // Calculate render position, assuming particle is also emitter like position
      particle->RenderPosition.X     = particle->EmitPosition.X + particle->Position.X;
      particle->RenderPosition.Y     = particle->EmitPosition.Y + particle->Position.Y;
    }

    /// <summary>
    /// Retargets the particle at the next keyframe and derives deltas that bring each flagged
    /// channel to that keyframe's jittered value at its start time. Returns false only when the
    /// particle ends.
    /// </summary>
    protected unsafe Boolean NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5587016 *particle) {
      // Past the final keyframe the particle expires, or with Loopback restarts its keyframes from
      // the beginning with elapsed time zeroed. A particle with no lifetime expires even with
      // Loopback.
      if(particle->KeyFrameIndex >= keyframes.Length - 1) {
        if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) return false;

        particle->KeyFrameIndex   = 0;
        particle->ElapsedTime     = 0.0f;
      }

      ref KeyFrame2    current    = ref keyframes[particle->KeyFrameIndex];

      // The flags belong to the keyframe just reached and pick the channels that change over the
      // coming segment.
      ParticlesFlags flags        = current.UpdateFlags;

      particle->KeyFrameIndex    += 1;

      ref KeyFrame2    next       = ref keyframes[particle->KeyFrameIndex];
      // One over the seconds remaining until the next keyframe. With LifeTime 5, StartTimePercent
      // 0.4 and 1.5 s elapsed, 0.5 s remain and tmp is 2. A rotation going from 0 to 90 then gets
      // a DeltaRotate of 180 per second.
      Single                tmp        = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
      if((flags & ParticlesFlags.ColorR) != 0) {
        Single variance         = 1.0f - random.NextFloat() * 2.0f;
        Single value            = next.Color.R;
        particle->DeltaColorR   = (value + next.ColorVariance.R * variance - particle->ColorR) * tmp;
      }
      else {
        // A channel without its flag keeps a constant value over this segment.
        particle->DeltaColorR   = 0.0f;
      }
      if((flags & ParticlesFlags.ColorB) != 0) {
        Single variance         = 1.0f - random.NextFloat() * 2.0f;
        Single value            = next.Color.B;
        particle->DeltaColorB   = (value + next.ColorVariance.B * variance - particle->ColorB) * tmp;
      }
      else {
        particle->DeltaColorB   = 0.0f;
      }
      if((flags & ParticlesFlags.SizeX) != 0) {
        Single variance         = 1.0f - random.NextFloat() * 2.0f;
        particle->DeltaSizeX    = (next.Size.X + next.SizeVariance.X * variance - particle->SizeX) * tmp;
      }
      else {
        particle->DeltaSizeX    = 0.0f;
      }
      if((flags & ParticlesFlags.Rotate) != 0) {
        Single variance         = 1.0f - random.NextFloat() * 2.0f;
        particle->DeltaRotate   = (next.Rotate + next.RotateVariance * variance - particle->Rotate) * tmp;
      }
      else {
        particle->DeltaRotate   = 0.0f;
      }

      {
        // Drawn before the flag test, so exactly one random value is used here on either path.
        Single variance        = 1.0f - random.NextFloat() * 2.0f;
        if((flags & ParticlesFlags.Frame) != 0) {
          // The frame speed is set so the frame lands on the next keyframe's jittered frame when
          // that keyframe starts.
          particle->FrameSpeed = (next.Frame + next.FrameVariance * variance - particle->Frame) * tmp;
        }
        else {
          // Without the Frame flag, a fresh emitter-based speed keeps the animation running.
          particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }
      }

      return true;
    }
  }
}
