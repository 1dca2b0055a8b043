/*
 * Advances one particle layer per frame for a record that carries only a blue channel and a
 * horizontal size besides its motion. Update first ages the live particles, moving each on to its
 * next keyframe through NextKeyFrame or removing it. It then lets each emitter context spawn new
 * particles through InitParticle. Between keyframes, StepParticle applies the linear per-second
 * deltas that NextKeyFrame set, and integrates gravity. All particle state lives in the layer's
 * raw ParticlesData buffer, which is read through pointers as Particle1114120 records.
 */
namespace Evtero.Particles.Emotion {
  using System;

  using Evtero.Utils;


  public class LayerUpdater1114296 : LayerUpdater {
    /// <summary>
    /// Byte size of one Particle1114120 record; Update reads ParticlesData as an array of records
    /// of this size.
    /// </summary>
    public override unsafe Int32 ParticleSize => sizeof(Particle1114120);

    /// <summary>
    /// Fills a fresh record in the slot just past the live count: a randomized lifetime, an emit
    /// point, a transformed offset and velocity, and the starting blue and size from keyframe 0.
    /// delta is the fraction of the frame that was left over when this particle was spawned.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1114120 *particle, Single delta) {
      Vector2D              variance;
      Vector2D              position;

      ref Emitter           emitter  = ref layer.Emitter;
      // Maps the random result r to 1 - 2r, so r = 0.25 gives 0.5 and the lifetime becomes
      // LifeTime + 0.5 * LifeTimeVariance.
      Single                value    = 1.0f - random.NextFloat() * 2.0f;

      particle->LifeTime             = emitter.LifeTime + emitter.LifeTimeVariance * value;
      particle->KeyFrameIndex        = 0;
      particle->ElapsedTime          = 0.0f;

      Vector2D prevPosition = default;
                              // EmitPosition steps back from the current emitter position toward
                              // the previous one by delta. With a 0.016 s frame and 0.008 s left
                              // over, delta is 0.5, so the particle starts halfway between the two
                              // positions.
                              Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevPosition);
                              Vector2D.Multiply(in prevPosition, delta, out prevPosition);
                              Vector2D.Add(in emitterContext.Position, in prevPosition, out particle->EmitPosition);

      // The emitter function gives the shape offset; the per-axis jitter and the emitter position
      // relative to origin are added to it below.
      layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

      variance.X              = random.NextFloat();
      position.X             += (variance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
      position.X             += emitter.EmitterPosition.X - origin.X;

      variance.Y              = random.NextFloat();
      position.Y             += (variance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
      position.Y             += emitter.EmitterPosition.Y - origin.Y;

      // Only the 2x2 part of the transform is applied, so the offset is rotated or scaled but not
      // translated; EmitPosition supplies the placement.
      particle->Position.X    = transform.A * position.X   + transform.B    * position.Y;
      particle->Position.Y    = transform.C * position.X   + transform.D    * position.Y;

      // Calculate render position, assuming particle is also emitter like position
      particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
      particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

      value                   = 1.0f - random.NextFloat() * 2.0f;
      // Angle is in degrees. The unit direction goes through the same 2x2 transform and is then
      // scaled by a randomized speed to become the velocity.
      MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * value), out Single cos, out Single sin);

      particle->Direction.X   = transform.A * cos + transform.B * sin;
      particle->Direction.Y   = transform.C * cos + transform.D * sin;

      value                   = 1.0f - random.NextFloat() * 2.0f;
      Single speed            = emitter.Speed + emitter.SpeedVariance * value;

      particle->Direction.X  *= speed;
      particle->Direction.Y  *= speed;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      // Keyframe 0 supplies the starting blue value and size, each jittered by its own variance.
      particle->ColorB        = layer.KeyFrames[0].Color.B;
      particle->ColorB       += layer.KeyFrames[0].ColorVariance.B * value;

      value                   = 1.0f - random.NextFloat() * 2.0f;

      particle->SizeX         = layer.KeyFrames[0].Size.X;
      particle->SizeX        += layer.KeyFrames[0].SizeVariance.X * value;
    }

    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, Single frameTime) {
      // frameTime is taken in milliseconds, so 16 becomes 0.016 s. delta is its reciprocal, which
      // turns leftover emission time into a fraction of the frame.
      Single timeInSeconds = frameTime * 0.001f;
      Single delta         = 1.0f / timeInSeconds;
      layer.ElapsedTime   += timeInSeconds;

      fixed(Byte *ptr = layer.ParticlesData) {
        Particle1114120 *particles = (Particle1114120 *)ptr;
        // One-element stack buffer that carries the layer's elapsed time and the scale-adjusted
        // gravity to StepParticle for this frame.
        PhysicsEnvironmentContext *context = stackalloc PhysicsEnvironmentContext[1];
        context[0].ElapsedTime = layer.ElapsedTime;
        TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

        // While a particle is still before its target keyframe it is moved; otherwise it is
        // advanced to the next keyframe or removed.
        for(Int32 i = 0; i < layer.ParticlesCount; ++i) {
          if(ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds)) {
            StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
          }
          else {
            if(!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i])) {
              --layer.ParticlesCount;
              // Removal copies the last live record into slot i, so particle order is not kept and
              // the live particles stay a contiguous prefix of the buffer.
              particles[i] = particles[layer.ParticlesCount];
            }
            else
            {
                // Taking this frame's time back out lets the revisit through --i add it exactly
                // once after the keyframe change.
                particles[i].ElapsedTime -= timeInSeconds;
            }
            // Revisits slot i, which now holds either the moved-in last record or this particle on
            // its new keyframe.
            --i;
          }
        }

        // Runs once per update, before any Emit call that InitParticle makes below.
        layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

        EmitterContext[] emitterContexts  = layer.EmitterContexts;
        // The limit is cast to UInt32 and capped at the buffer capacity, so emission never writes
        // past the records ParticlesData holds.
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
            // A Duration of -1 lets the context emit without end.
            if(environment.Duration == -1.0f || context3.ElapsedTime <= environment.Duration) {
              // EmitCount carries unused emission time in seconds, and EmissionRate is the number
              // of seconds per particle.
              Single emitCount = context3.EmitCount + timeInSeconds;

              // The window is checked only when it is narrower than the full lifetime. With
              // LifeTime 4, start 0.25 and end 0.5, emission happens only while ElapsedTime is
              // between 1 and 2. Outside that window, continue skips storing the added time.
              if(environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f) {
                Single startTime = environment.StartEmitTimePercent * context3.LifeTime;
                Single endTime   = environment.EndEmitTimePercent * context3.LifeTime;
                if(context3.ElapsedTime < startTime || context3.ElapsedTime > endTime) {
                  continue;
                }
              }

              // Spawns one particle per full interval. With rate 0.01, a carry of 0 and a 0.025 s
              // frame, two particles are made, with 0.015 and then 0.005 left over as their
              // starting ages.
              while(emitCount >= emissionRate && layer.ParticlesCount < particlesAllowed) {
                emitCount -= emissionRate;

                InitParticle(random, layer, ref context3, in origin, in transform, &particles[layer.ParticlesCount], emitCount * delta);
                // Moves the new particle from keyframe 0 to keyframe 1 and sets its per-second
                // deltas toward keyframe 1.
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
              // This is reached only when the limit stopped the loop. Whole intervals are dropped,
              // so 0.025 with rate 0.01 keeps 0.005 rather than a backlog.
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
    /// Adds the time and reports whether the particle is still before its target keyframe, which
    /// starts at StartTimePercent of the particle's own lifetime. With LifeTime 2 and
    /// StartTimePercent 0.5, it returns true until 1 s has passed.
    /// </summary>
    protected unsafe Boolean ProcessLifeTime(Particle1114120 *particle, KeyFrame2[] keyFrames, Single timeInSeconds) {
      particle->ElapsedTime += timeInSeconds;
      return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext *context) {
      // Gravity is scaled by the layer's scale once per frame, before any particle uses it.
      Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
    }

    /// <summary>
    /// Applies the keyframe deltas for the given time, then integrates gravity into velocity and
    /// position.
    /// </summary>
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext *context, Particle1114120 *particle, Single timeInSeconds) {
      particle->ColorB              += particle->DeltaColorB   * timeInSeconds;
      particle->SizeX               += particle->DeltaSizeX    * timeInSeconds;
      particle->RenderSizeX          = particle->SizeX;

      Vector2D acceleration          = Vector2D.Zero;
      acceleration.X                += context->Gravity.X;
      acceleration.Y                += context->Gravity.Y;

      // Velocity is updated before position, so the position step already uses this step's
      // velocity.
      particle->Direction.X         += acceleration.X * timeInSeconds;
      particle->Direction.Y         += acceleration.Y * timeInSeconds;

      particle->Position.X          += particle->Direction.X * timeInSeconds;
      particle->Position.Y          += particle->Direction.Y * timeInSeconds;

      // Calculate render position, assuming particle is also emitter like position
      particle->RenderPosition.X     = particle->EmitPosition.X + particle->Position.X;
      particle->RenderPosition.Y     = particle->EmitPosition.Y + particle->Position.Y;
    }

    /// <summary>
    /// Advances the particle's target keyframe and sets deltas so that each flagged value reaches
    /// the next keyframe's jittered value just as that keyframe starts. Returns false only when the
    /// particle ends.
    /// </summary>
    protected unsafe Boolean NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1114120 *particle) {
      // At the last keyframe the particle dies unless the emitter loops, which restarts at
      // keyframe zero with elapsed time cleared. A particle with no lifetime dies even with
      // Loopback.
      if(particle->KeyFrameIndex >= keyframes.Length - 1) {
        if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) return false;

        particle->KeyFrameIndex   = 0;
        particle->ElapsedTime     = 0.0f;
      }

      ref KeyFrame2    current    = ref keyframes[particle->KeyFrameIndex];

      // The flags come from the keyframe just reached and govern the segment leading to the next
      // one.
      ParticlesFlags flags        = current.UpdateFlags;

      particle->KeyFrameIndex    += 1;

      ref KeyFrame2    next       = ref keyframes[particle->KeyFrameIndex];
      // Reciprocal of the seconds left until the next keyframe starts. With LifeTime 2,
      // StartTimePercent 0.5 and 0.2 s elapsed, 0.8 s remain and tmp is 1.25. A size going from 10
      // to 20 then gets a DeltaSizeX of 12.5.
      Single                tmp        = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
      if((flags & ParticlesFlags.ColorB) != 0) {
        Single variance         = 1.0f - random.NextFloat() * 2.0f;
        Single value            = next.Color.B;
        particle->DeltaColorB   = (value + next.ColorVariance.B * variance - particle->ColorB) * tmp;
      }
      else {
        // An unflagged channel holds its value until the next keyframe change.
        particle->DeltaColorB   = 0.0f;
      }
      if((flags & ParticlesFlags.SizeX) != 0) {
        Single variance         = 1.0f - random.NextFloat() * 2.0f;
        particle->DeltaSizeX    = (next.Size.X + next.SizeVariance.X * variance - particle->SizeX) * tmp;
      }
      else {
        particle->DeltaSizeX    = 0.0f;
      }

      return true;
    }
  }
}
