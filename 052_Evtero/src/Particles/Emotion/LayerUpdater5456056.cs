/*
 * Runs the per-frame life cycle of a particle layer whose records carry red, blue and alpha
 * channels, a horizontal size and an animation frame alongside position and velocity. Update ages
 * each live particle and either moves it or hands it to NextKeyFrame, which retargets it or ends
 * it. It then spawns new particles per emitter context through InitParticle. NextKeyFrame turns
 * the gap to the next keyframe into per-second deltas, which StepParticle adds each frame together
 * with gravity and frame advance. Particle records live as raw Particle5455880 structs inside the
 * layer's ParticlesData bytes.
 */
namespace Evtero.Particles.Emotion {
  using System;

  using Evtero.Utils;


  public class LayerUpdater5456056 : LayerUpdater {
    /// <summary>
    /// Record size used as the stride for the Particle5455880 array laid over ParticlesData.
    /// </summary>
    public override unsafe Int32 ParticleSize => sizeof(Particle5455880);

    /// <summary>
    /// Initializes the record at the slot after the last live particle. delta is the share of the
    /// frame that remained when it was spawned, used to place it along the emitter's path.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5455880 *particle, Single delta) {
      Vector2D              variance;
      Vector2D              position;

      ref Emitter           emitter  = ref layer.Emitter;
      // Each jitter draws a random r and uses 1 - 2r. For example, r = 0.75 gives -0.5, which
      // subtracts half the variance from the base value.
      Single                value    = 1.0f - random.NextFloat() * 2.0f;

      particle->LifeTime             = emitter.LifeTime + emitter.LifeTimeVariance * value;
      particle->KeyFrameIndex        = 0;
      particle->ElapsedTime          = 0.0f;

      Vector2D prevPosition = default;
                              // Moves from the emitter's current position back toward its previous
                              // one by delta: with delta 0.25 the emit point lies a quarter of the
                              // way back, so particles spawned across a frame spread along the
                              // emitter's motion.
                              Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevPosition);
                              Vector2D.Multiply(in prevPosition, delta, out prevPosition);
                              Vector2D.Add(in emitterContext.Position, in prevPosition, out particle->EmitPosition);

      layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

      // The position jitter uses 2v - 1 per axis, and the emitter's position is taken relative to
      // origin before the transform.
      variance.X              = random.NextFloat();
      position.X             += (variance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
      position.X             += emitter.EmitterPosition.X - origin.X;

      variance.Y              = random.NextFloat();
      position.Y             += (variance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
      position.Y             += emitter.EmitterPosition.Y - origin.Y;

      // The offset goes through the transform's 2x2 part only; translation comes from EmitPosition
      // when the render position is formed.
      particle->Position.X    = transform.A * position.X   + transform.B    * position.Y;
      particle->Position.Y    = transform.C * position.X   + transform.D    * position.Y;

      // Calculate render position, assuming particle is also emitter like position
      particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
      particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

      value                   = 1.0f - random.NextFloat() * 2.0f;
      // The degrees angle becomes a unit vector, which is transformed like the offset and scaled
      // by the jittered speed to give the velocity.
      MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * value), out Single cos, out Single sin);

      particle->Direction.X   = transform.A * cos + transform.B * sin;
      particle->Direction.Y   = transform.C * cos + transform.D * sin;

      value                   = 1.0f - random.NextFloat() * 2.0f;
      Single speed            = emitter.Speed + emitter.SpeedVariance * value;

      particle->Direction.X  *= speed;
      particle->Direction.Y  *= speed;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      // Each color channel, the size and the frame start from keyframe 0 plus their own jitter,
      // each using a fresh random draw.
      particle->ColorR        = layer.KeyFrames[0].Color.R;
      particle->ColorR       += layer.KeyFrames[0].ColorVariance.R * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      particle->ColorB        = layer.KeyFrames[0].Color.B;
      particle->ColorB       += layer.KeyFrames[0].ColorVariance.B * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      particle->ColorA        = layer.KeyFrames[0].Color.A;
      particle->ColorA       += layer.KeyFrames[0].ColorVariance.A * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      particle->SizeX         = layer.KeyFrames[0].Size.X;
      particle->SizeX        += layer.KeyFrames[0].SizeVariance.X * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      particle->Frame         = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      // The starting frame speed comes from the emitter, not from a keyframe; NextKeyFrame may
      // replace it right after.
      particle->FrameSpeed    = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
    }

    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, Single frameTime) {
      // Milliseconds become seconds, so 33 becomes 0.033. delta = 1/0.033 converts leftover
      // seconds into a frame fraction for InitParticle.
      Single timeInSeconds = frameTime * 0.001f;
      Single delta         = 1.0f / timeInSeconds;
      layer.ElapsedTime   += timeInSeconds;

      fixed(Byte *ptr = layer.ParticlesData) {
        Particle5455880 *particles = (Particle5455880 *)ptr;
        // A single stack-allocated context passes the layer's elapsed time and scaled gravity to
        // each StepParticle call this frame.
        PhysicsEnvironmentContext *context = stackalloc PhysicsEnvironmentContext[1];
        context[0].ElapsedTime = layer.ElapsedTime;
        TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

        // Particles before their target keyframe are stepped. The others change keyframe, or are
        // removed when NextKeyFrame reports their end.
        for(Int32 i = 0; i < layer.ParticlesCount; ++i) {
          if(ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds)) {
            StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
          }
          else {
            if(!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i])) {
              --layer.ParticlesCount;
              // The last live record fills the gap, keeping live particles packed from index 0 at
              // the cost of their order.
              particles[i] = particles[layer.ParticlesCount];
            }
            else
            {
                // The revisit through --i adds this frame's time again, so it is removed here to
                // age the particle only once.
                particles[i].ElapsedTime -= timeInSeconds;
            }
            // Stepping i back makes the loop handle the same slot again with its new contents.
            --i;
          }
        }

        // Called once per update, ahead of every Emit made by InitParticle in the spawn loop.
        layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

        EmitterContext[] emitterContexts  = layer.EmitterContexts;
        // Emission stops at the smaller of the environment's limit and the buffer capacity.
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
            // A Duration of -1 means emission is not limited by time.
            if(environment.Duration == -1.0f || context3.ElapsedTime <= environment.Duration) {
              // The leftover seconds from earlier frames plus this frame's time, spent in steps of
              // EmissionRate seconds per particle.
              Single emitCount = context3.EmitCount + timeInSeconds;

              // The window is checked only when it is not the full 0 to 1 range. For LifeTime 2,
              // start 0.5 and end 1.0, emission runs between 1 s and 2 s. Skipped frames leave
              // EmitCount unchanged.
              if(environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f) {
                Single startTime = environment.StartEmitTimePercent * context3.LifeTime;
                Single endTime   = environment.EndEmitTimePercent * context3.LifeTime;
                if(context3.ElapsedTime < startTime || context3.ElapsedTime > endTime) {
                  continue;
                }
              }

              // With rate 0.02 and 0.05 s available, two particles spawn, aged 0.03 and 0.01 s.
              // The 0.01 s left is carried to the next frame.
              while(emitCount >= emissionRate && layer.ParticlesCount < particlesAllowed) {
                emitCount -= emissionRate;

                InitParticle(random, layer, ref context3, in origin, in transform, &particles[layer.ParticlesCount], emitCount * delta);
                // Points the new particle at keyframe 1 and sets its deltas for that segment.
                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                // The new particle is aged by its leftover time. If that passes a keyframe, it
                // moves on to its next keyframe as a live particle does, and it is not counted only
                // when NextKeyFrame ends it.
                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                if(kept) {
                  StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitCount);
                  ++layer.ParticlesCount;
                }
              }
              // Only reachable when the particle limit ended the loop. The remainder modulo the
              // rate keeps the partial interval and drops the rest.
              if(emitCount >= emissionRate) {
                emitCount %= emissionRate;
              }
              // Stored even when nothing was emitted, so short frames accumulate until a full
              // interval is reached.
              context3.EmitCount = emitCount;
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds the time to the particle's age and returns true while the age is below the target
    /// keyframe's start, StartTimePercent times the particle's lifetime.
    /// </summary>
    protected unsafe Boolean ProcessLifeTime(Particle5455880 *particle, KeyFrame2[] keyFrames, Single timeInSeconds) {
      particle->ElapsedTime += timeInSeconds;
      return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext *context) {
      // Gravity is multiplied by the scale argument once per frame into the shared context.
      Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
    }

    /// <summary>
    /// Adds the keyframe deltas and the frame speed over the given time, then applies gravity to
    /// velocity and velocity to position.
    /// </summary>
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext *context, Particle5455880 *particle, Single timeInSeconds) {
      particle->ColorR              += particle->DeltaColorR   * timeInSeconds;
      particle->ColorB              += particle->DeltaColorB   * timeInSeconds;
      particle->ColorA              += particle->DeltaColorA   * timeInSeconds;
      particle->SizeX               += particle->DeltaSizeX    * timeInSeconds;
      particle->RenderSizeX          = particle->SizeX;
      // Frame advances by FrameSpeed, which NextKeyFrame sets either toward the next keyframe's
      // frame or from the emitter.
      particle->Frame               += timeInSeconds           * particle->FrameSpeed;

      Vector2D acceleration          = Vector2D.Zero;
      acceleration.X                += context->Gravity.X;
      acceleration.Y                += context->Gravity.Y;

      // Velocity changes first and the new velocity moves the position, so gravity affects
      // position in the same step.
      particle->Direction.X         += acceleration.X * timeInSeconds;
      particle->Direction.Y         += acceleration.Y * timeInSeconds;

      particle->Position.X          += particle->Direction.X * timeInSeconds;
      particle->Position.Y          += particle->Direction.Y * timeInSeconds;

      // Calculate render position, assuming particle is also emitter like position
      particle->RenderPosition.X     = particle->EmitPosition.X + particle->Position.X;
      particle->RenderPosition.Y     = particle->EmitPosition.Y + particle->Position.Y;
    }

    /// <summary>
    /// Moves the particle's target to the next keyframe and computes deltas that land each flagged
    /// channel on that keyframe's jittered value exactly at its start time. Returns false only when
    /// the particle is finished.
    /// </summary>
    protected unsafe Boolean NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5455880 *particle) {
      // Reaching the last keyframe ends the particle unless the emitter loops and it has a
      // lifetime, in which case life restarts from the first keyframe with elapsed time reset.
      if(particle->KeyFrameIndex >= keyframes.Length - 1) {
        if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) return false;

        particle->KeyFrameIndex   = 0;
        particle->ElapsedTime     = 0.0f;
      }

      ref KeyFrame2    current    = ref keyframes[particle->KeyFrameIndex];

      // The flags of the keyframe just reached decide which channels change on the way to the next
      // keyframe.
      ParticlesFlags flags        = current.UpdateFlags;

      particle->KeyFrameIndex    += 1;

      ref KeyFrame2    next       = ref keyframes[particle->KeyFrameIndex];
      // One over the time left until the next keyframe. With LifeTime 4, StartTimePercent 0.25 and
      // 0.5 s elapsed, 0.5 s remain and tmp is 2. Alpha going from 1 to 0 then gets a DeltaColorA
      // of -2 per second.
      Single                tmp        = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
      if((flags & ParticlesFlags.ColorR) != 0) {
        Single variance         = 1.0f - random.NextFloat() * 2.0f;
        Single value            = next.Color.R;
        particle->DeltaColorR   = (value + next.ColorVariance.R * variance - particle->ColorR) * tmp;
      }
      else {
        // Unflagged channels stop changing for this segment.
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
      if((flags & ParticlesFlags.ColorA) != 0) {
        Single variance         = 1.0f - random.NextFloat() * 2.0f;
        Single value            = next.Color.A;
        particle->DeltaColorA   = (value + next.ColorVariance.A * variance - particle->ColorA) * tmp;
      }
      else {
        particle->DeltaColorA   = 0.0f;
      }
      if((flags & ParticlesFlags.SizeX) != 0) {
        Single variance         = 1.0f - random.NextFloat() * 2.0f;
        particle->DeltaSizeX    = (next.Size.X + next.SizeVariance.X * variance - particle->SizeX) * tmp;
      }
      else {
        particle->DeltaSizeX    = 0.0f;
      }

      {
        // The random value is drawn before the flag test, so this block consumes exactly one
        // random value whichever branch runs.
        Single variance        = 1.0f - random.NextFloat() * 2.0f;
        if((flags & ParticlesFlags.Frame) != 0) {
          // Frame speed is set so the frame reaches the next keyframe's jittered frame at that
          // keyframe's start time.
          particle->FrameSpeed = (next.Frame + next.FrameVariance * variance - particle->Frame) * tmp;
        }
        else {
          // Without the Frame flag, the frame keeps running at a fresh emitter speed instead of
          // holding still.
          particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }
      }

      return true;
    }
  }
}
