/*
 * Advances one particle layer by a frame and spawns its new particles. Update first ages each live
 * particle; when ProcessLifeTime reports that a keyframe segment is over, NextKeyFrame either sets
 * per-second deltas toward the next keyframe or reports expiry, and expired particles are removed
 * by moving the last particle into their slot. Each surviving particle is copied into the matching
 * emitter context on the layer's BirthLayer, and StepParticle integrates motion with gravity and
 * wind pre-scaled by TransformPhysicsParameters. New particles come from this layer's emitter
 * contexts, as a burst and then at a fixed interval; InitParticle sets their starting state and
 * each gets a new emitter context on the birth layer. Every method draws from the one
 * XorshiftRandom, so the order of draws decides which random value each property gets.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
  /// <summary>
  /// Works directly on the raw ParticlesData buffer through pointers, so every method here needs an
  /// unsafe context and valid particle indices below ParticlesCount.
  /// </summary>
  public class LayerUpdater2129905149
  : LayerUpdater
  {
    /// <summary>
    /// The byte size of one record, which is also the stride Update uses when it reads
    /// ParticlesData as an array of Particle15974472.
    /// </summary>
    public override unsafe Int32 ParticleSize
    {
      get
      {
        return sizeof(Particle15974472);
      }
    }

    #region InitParticle

    /// <summary>
    /// Fills a fresh particle from the layer's emitter settings and keyframe 0; delta is the
    /// fraction of the frame the particle has already existed, and it places the emit point between
    /// the context's current and previous positions.
    /// </summary>
    protected unsafe void InitParticle(
        XorshiftRandom random,
        Layer layer,
        ref EmitterContext emitterContext,
        in Vector2D origin,
        in Matrix2D transform,
        Particle15974472* particle,
        Single delta)
    {
      // Turns a byte channel into 0..1, for example 128 * Factor is about 0.502.
      const Single Factor = 1.0f / Byte.MaxValue;

      Vector2D offset;

      ref Emitter emitter = ref layer.Emitter;
      // 1 - 2r maps r from 0..1 onto 1..-1, so each value lands within plus or minus its variance;
      // with LifeTime 2, variance 0.5 and r 0.25 the lifetime is 2 + 0.5 * 0.5 = 2.25.
      Single randomFactor = 1.0f - random.NextFloat() * 2f;
      particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomFactor;
      particle->KeyFrameIndex = 0;
      particle->ElapsedTime = 0.0f;
      Vector2D result;
      // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 gives the current
      // position and delta 0.25 starts a quarter of the way back, spreading particles emitted
      // within one frame along the context's path.
      Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out result);
      Vector2D.Multiply(in result, delta, out result);
      Vector2D.Add(in emitterContext.Position, in result, out particle->EmitPosition);
      // The emitter function gives the shape offset; jitter and the emitter's offset from origin
      // are added to it before the transform.
      layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out offset);
      // randomX and randomY are kept because the same values later pick the colour mask texel, so
      // a particle's jitter position and its mask colour are tied together.
      Single randomX = random.NextFloat();
      offset.X += (randomX * 2f - 1f) * emitter.PositionVariance.X;
      offset.X += emitter.EmitterPosition.X - origin.X;
      Single randomY = random.NextFloat();
      offset.Y += (randomY * 2f - 1f) * emitter.PositionVariance.Y;
      offset.Y += emitter.EmitterPosition.Y - origin.Y;
      // Only the 2x2 part of the transform is applied, rotating and scaling the offset; Position
      // stays relative to EmitPosition, and RenderPosition is their sum.
      particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
      particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;
      particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
      particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
      randomFactor = 1.0f - random.NextFloat() * 2f;
      Single cos, sin;
      // Angle is in degrees; the unit direction is rotated by the same transform as the offset and
      // then scaled by the randomised speed.
      MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomFactor), out cos, out sin);
      particle->Direction.X = transform.A * cos + transform.B * sin;
      particle->Direction.Y = transform.C * cos + transform.D * sin;
      randomFactor = 1.0f - random.NextFloat() * 2f;
      Single speed = emitter.Speed + emitter.SpeedVariance * randomFactor;
      particle->Direction.X *= speed;
      particle->Direction.Y *= speed;

      randomFactor = 1.0f - random.NextFloat() * 2f;
      particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomFactor;
      randomFactor = 1.0f - random.NextFloat() * 2f;
      particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomFactor;
      // Part of the emitting context's own velocity is added after the speed scaling, so
      // SpeedInheritance is not multiplied by speed.
      particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
      particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

      // Get color mask
      Int32 x = (Int32) (randomX * (emitter.ColorMaskImageSize.Width - 1));
      Int32 y = (Int32) (randomY * (emitter.ColorMaskImageSize.Height - 1));
      // The mask is read row-major as 32-bit texels, at index x + y * Width; with a 64x64 mask and
      // randomX 0.5, x is (Int32)(0.5 * 63) = 31. ColorMaskImage must hold Width * Height texels.
      UInt32* colorMaskUints = (UInt32*) (void*) emitter.ColorMaskImage;
      colorMaskUints += (x + (y * emitter.ColorMaskImageSize.Width));
      Color texelColor = new Color(*colorMaskUints);
      ColorF colorMask = new ColorF(
        texelColor.R * Factor, 
        texelColor.G * Factor, 
        texelColor.B * Factor, 
        texelColor.A * Factor);

      randomFactor = 1.0f - random.NextFloat() * 2f;
      // Each channel is keyframe 0's colour times the mask, blended with the context's colour by
      // ColorInheritance and then varied; R 1, mask 0.5, inheritance 0.25 and context 0.8 give 0.5
      // * 0.75 + 0.8 * 0.25 = 0.575 before variance.
      particle->ColorR = layer.KeyFrames[0].Color.R;
      // The mask channel is stored so NextKeyFrame can tint later keyframe targets by the same
      // amount.
      particle->ColorMaskR = colorMask.R;
      particle->ColorR *= colorMask.R;
      particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
      particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomFactor;
      randomFactor = 1.0f - random.NextFloat() * 2f;
      particle->ColorG = layer.KeyFrames[0].Color.G;
      particle->ColorMaskG = colorMask.G;
      particle->ColorG *= colorMask.G;      
      particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
      particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomFactor;
      randomFactor = 1.0f - random.NextFloat() * 2f;
      particle->ColorB = layer.KeyFrames[0].Color.B;
      particle->ColorMaskB = colorMask.B;
      particle->ColorB *= colorMask.B;
      particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
      particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomFactor;
      randomFactor = 1.0f - random.NextFloat() * 2f;
      particle->ColorA = layer.KeyFrames[0].Color.A;
      particle->ColorMaskA = colorMask.A;
      particle->ColorA *= colorMask.A;      
      particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
      particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomFactor;
      randomFactor = 1.0f - random.NextFloat() * 2f;
      // Size follows the same inheritance and variance steps as colour but takes no mask, and the
      // render size starts equal to it.
      particle->SizeX = layer.KeyFrames[0].Size.X;
      particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
      particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomFactor;
      particle->RenderSizeX = particle->SizeX;
      randomFactor = 1.0f - random.NextFloat() * 2f;
      particle->SizeY = layer.KeyFrames[0].Size.Y;
      particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
      particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomFactor;
      particle->RenderSizeY = particle->SizeY;
      randomFactor = 1.0f - random.NextFloat() * 2f;
      // Frame starts from keyframe 0, while FrameSpeed comes from the emitter until NextKeyFrame
      // replaces it.
      particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomFactor;
      randomFactor = 1.0f - random.NextFloat() * 2f;
      particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomFactor;
    }

    #endregion

    #region Update

    /// <summary>
    /// Runs in three stages over the pinned buffer: update or remove live particles, emit the
    /// pending burst counts, then emit at the configured interval.
    /// </summary>
    public override unsafe void Update(
        Layer layer,
        XorshiftRandom random,
        in Vector2D origin,
        in Matrix2D transform,
        in Vector2D scale,
        Single frameTime)
    {
      // frameTime is in milliseconds; everything below works in seconds.
      Single timeInSeconds = frameTime * 0.001f;
      Single inverseTime = 1.0f / timeInSeconds;
      layer.ElapsedTime += timeInSeconds;

      // Pinning keeps the buffer from moving while particles points into it.
      fixed(Byte* particlesData = layer.ParticlesData)
      {
        Particle15974472* particles = (Particle15974472*) particlesData;
        Layer renderLayer = layer.BirthLayer;
        // Holds gravity and wind scaled once for this frame and shared by every StepParticle call
        // below.
        PhysicsEnvironmentContext* updateEnvironment = stackalloc PhysicsEnvironmentContext[1];        
        
        updateEnvironment->ElapsedTime = layer.ElapsedTime;
        TransformPhysicsParameters(layer.PhysicsEnvironment, in scale, updateEnvironment);

        for(Int32 i = 0; i < layer.ParticlesCount; i++)
        {
          // True while the particle is still before the start of its target keyframe, so it only
          // needs to be stepped.
          if(ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
          {
            StepParticle(layer.PhysicsEnvironment, updateEnvironment, &particles[i], timeInSeconds);
          }
          else
          {
            // When the segment is over, a false return removes the particle by moving the last one
            // into slot i; the render layer's emitter at i is removed with it.
            if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
            {
              renderLayer.RemoveEmitter(i);
              layer.ParticlesCount--;
              particles[i] = particles[layer.ParticlesCount];
            }
            else
            {
                // ProcessLifeTime has already added this frame's time, so it is taken back before
                // slot i is processed again; it is added once more and checked against the new
                // keyframe.
                particles[i].ElapsedTime -= timeInSeconds;
            }
            // Revisits slot i, which now holds either the moved particle or the same particle with
            // its new keyframe; if the last slot was removed, the loop ends because ParticlesCount
            // dropped.
            i--;
            continue;
          }

          // The birth layer's contexts are used index by index with this layer's particles, so
          // each child emitter follows its parent particle; PrevPosition keeps last frame's
          // position for InitParticle's interpolation.
          ref EmitterContext e = ref renderLayer.EmitterContexts[i];
          e.PrevPosition = e.Position;
          e.Position = particles[i].RenderPosition;
          e.Direction = particles[i].Direction;
          e.Color.R = particles[i].ColorR;
          e.Color.G = particles[i].ColorG;
          e.Color.B = particles[i].ColorB;
          e.Color.A = particles[i].ColorA;
          e.Size.X = particles[i].RenderSizeX;
          e.Size.Y = particles[i].RenderSizeY;          
        }

        layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);        
        EmitterContext[] emitters = layer.EmitterContexts;
        // The limit is capped by Capacity as well, so new particles written at index
        // ParticlesCount stay within the layer's capacity.
        UInt32 particleLimit = (UInt32) layer.EmitterEnvironment.ParticleLimit;
        
        if(particleLimit > layer.Capacity)
        {
          particleLimit = layer.Capacity;
        }
        
        for(Int32 i = 0; i < layer.EmittersCount; i++)
        {
          ref EmitterContext e = ref emitters[i];

          // Emits each context's pending count at once with delta 0, one particle per pass; when
          // the limit stops it, the rest of the count stays for a later frame.
          while(e.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
          {
            InitParticle(random, layer, ref e, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
            // Sets the deltas from keyframe 0 toward keyframe 1; the return value is not used
            // here.
            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

            ref EmitterContext birthEmitter = ref renderLayer.AddEmitter();
            birthEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
            // PrevPosition equals Position, so the child's first interpolation has no trail.
            birthEmitter.PrevPosition = birthEmitter.Position;
            birthEmitter.Direction = particles[layer.ParticlesCount].Direction;
            birthEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
            birthEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
            birthEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
            birthEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
            birthEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
            birthEmitter.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
            birthEmitter.EmitParticleCount = renderLayer.EmitterEnvironment.InitialParticleCount;
            birthEmitter.EmitCount = 0.0f;
            birthEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
            // The birth emitter's roll against EmitProbability sets whether it may emit over time;
            // the burst loop above does not look at ElapsedTime.
            birthEmitter.ElapsedTime = random.NextFloat() <= renderLayer.EmitterEnvironment.EmitProbability
              ? 0.0f
              : Single.MinValue;

            layer.ParticlesCount++;
            e.EmitParticleCount--;
          }
        }

        ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
        // EmissionRate is a time interval in seconds per particle, not a count: the accumulator
        // gains frame time and loses one interval per particle.
        Single emitRate = environment.EmissionRate;

        if(emitRate > 0.0f)      
        {
          for(Int32 i = 0; i < layer.EmittersCount; i++)
          {
            ref EmitterContext e = ref emitters[i];
            Single elapsedTime = e.ElapsedTime += timeInSeconds;
            // A context that failed its probability roll never emits over time.
            if(elapsedTime < 0)
            {
              continue;
            }

            // A Duration of -1 means no limit on how long a context keeps emitting.
            if(environment.Duration != -1.0f && elapsedTime > environment.Duration)
            {
              continue;
            }

            // The window is a fraction of the context's lifetime; start 0.2 and end 0.8 with
            // LifeTime 2 allow emission only between 0.4 s and 1.6 s. The default 0..1 skips the
            // test.
            if(environment.StartEmitTimePercent != 0.0f 
            || environment.EndEmitTimePercent   != 1.0f)
            {
              Single startEmitTime = environment.StartEmitTimePercent * e.LifeTime;
              Single endEmitTime   = environment.EndEmitTimePercent   * e.LifeTime;

              if(e.ElapsedTime < startEmitTime
              || e.ElapsedTime > endEmitTime)
              {
                continue;
              }
            }

            Single currentEmitCount = e.EmitCount + timeInSeconds;

            // Interval 0.01, stored 0.003 and frame 0.016 give 0.019, so one particle is emitted
            // and 0.009 remains, below the interval.
            while(currentEmitCount >= emitRate && layer.ParticlesCount < particleLimit)
            {
              currentEmitCount -= emitRate;
              // After the subtraction, currentEmitCount is how long ago this particle was due;
              // 0.009 / 0.016 is a delta of 0.5625, placing it just over halfway back along the
              // context's path.
              InitParticle(random, layer, ref e, in origin, in transform, &particles[layer.ParticlesCount], currentEmitCount * inverseTime);
              NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

              // The new particle is aged by its leftover time. If that passes a keyframe, it moves
              // on to its next keyframe as a live particle does, and it is not counted only when
              // NextKeyFrame ends it.
              bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, currentEmitCount);
              while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                  kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
              // If the particle was not kept, ParticlesCount is not raised and the next particle
              // overwrites the slot, though the interval was still used up.
              if(kept)
              {
                ref EmitterContext birthEmitter = ref renderLayer.AddEmitter();                
                // PrevPosition is taken before the catch-up step and Position after it, so the
                // child sees the motion of that leftover time.
                birthEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                // Steps the new particle by its leftover time so particles due earlier in the
                // frame are already further along.
                StepParticle(
                    layer.PhysicsEnvironment, 
                    updateEnvironment, 
                    &particles[layer.ParticlesCount], 
                    currentEmitCount);

                birthEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                birthEmitter.Direction = particles[layer.ParticlesCount].Direction;
                birthEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                birthEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                birthEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                birthEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                birthEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                birthEmitter.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                birthEmitter.EmitParticleCount = renderLayer.EmitterEnvironment.InitialParticleCount;
                // The child's accumulator starts one frame below the particle's age, so adding a
                // frame's time, as this updater's rate loop does, leaves it equal to that age;
                // 0.009 - 0.016 = -0.007.
                birthEmitter.EmitCount = currentEmitCount - timeInSeconds;                
                birthEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                birthEmitter.ElapsedTime = random.NextFloat() <= renderLayer.EmitterEnvironment.EmitProbability
                  ? 0.0f
                  : Single.MinValue;
                layer.ParticlesCount++;
              }
            }
            
            // Only the particle limit can leave a full interval or more here; the modulo drops the
            // backlog, so 0.035 with interval 0.01 keeps 0.005.
            if(currentEmitCount >= emitRate)
            {
              currentEmitCount %= emitRate;
            }

            e.EmitCount = currentEmitCount;
          }
        }
      }
    }

    #endregion

    #region ProcessLifeTime

    /// <summary>
    /// Ages the particle and tells whether it is still inside its current segment, whose end is the
    /// start of keyframe KeyFrameIndex; with LifeTime 2 and StartTimePercent 0.5 it is true until
    /// ElapsedTime reaches 1.0.
    /// </summary>
    protected unsafe Boolean ProcessLifeTime(
        Particle15974472* particle,
        KeyFrame2[] keyFrames,
        Single timeInSeconds)      
    {
      particle->ElapsedTime += timeInSeconds;
      return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;      
    }

    #endregion

    #region TransformPhysicsParameters 

    /// <summary>
    /// Multiplies gravity and wind by scale, once per frame, writing the results into the shared
    /// context.
    /// </summary>
    protected unsafe void TransformPhysicsParameters(
        in PhysicsEnvironment environment,
        in Vector2D scale,
        PhysicsEnvironmentContext* context)
    {
      Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
      Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
    }

    #endregion

    #region StepParticle

    /// <summary>
    /// Moves one particle through timeInSeconds: linear colour, size and frame changes from
    /// NextKeyFrame's deltas, then forces, then the extra render offsets.
    /// </summary>
    protected unsafe void StepParticle(
        in PhysicsEnvironment physicsEnvironment,
        PhysicsEnvironmentContext* context,
        Particle15974472* particle,
        Single timeInSeconds)
    {
      // Deltas are per second and reach the next keyframe's values exactly at its start time.
      particle->ColorR += particle->DeltaColorR * timeInSeconds;
      particle->ColorG += particle->DeltaColorG * timeInSeconds;
      particle->ColorB += particle->DeltaColorB * timeInSeconds;
      particle->ColorA += particle->DeltaColorA * timeInSeconds;
      particle->SizeX += particle->DeltaSizeX * timeInSeconds;
      particle->RenderSizeX = particle->SizeX;
      particle->SizeY += particle->DeltaSizeY * timeInSeconds;
      particle->RenderSizeY = particle->SizeY;
      particle->Frame += timeInSeconds * particle->FrameSpeed;

      Vector2D acceleration = Vector2D.Zero;
      
      // Radial and tangential acceleration need a direction from the emit point, which does not
      // exist while the particle sits on it.
      if(particle->Position.X != 0.0 || particle->Position.Y != 0.0)
      {
        Vector2D radial;
        Vector2D.Normalize(in particle->Position, out radial);
        // The tangential direction is the radial one turned a quarter turn.
        Vector2D tangential = new Vector2D(radial.Y, -radial.X);
        radial.X *= particle->RadialAccel;
        radial.Y *= particle->RadialAccel;
        tangential.X *= particle->TangentialAccel;
        tangential.Y *= particle->TangentialAccel;
        acceleration.X = radial.X + tangential.X;
        acceleration.Y = radial.Y + tangential.Y;
      }

      acceleration.X += context->Gravity.X;
      acceleration.Y += context->Gravity.Y;
      Vector2D magnetic;
      // The magnetic pull is proportional to the distance from the particle's absolute position to
      // MagneticPoint.
      magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
      magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
      Vector2D.Add(in acceleration, in magnetic, out acceleration);
      Vector2D drag;
      // Drag opposes the current velocity in proportion to it.
      drag.X = -particle->Direction.X * physicsEnvironment.AirResistance;
      drag.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
      Vector2D.Add(in acceleration, in drag, out acceleration);
      // Velocity is updated before position, so the position step already uses the new velocity.
      particle->Direction.X += acceleration.X * timeInSeconds;
      particle->Direction.Y += acceleration.Y * timeInSeconds;
      particle->Position.X += particle->Direction.X * timeInSeconds;
      particle->Position.Y += particle->Direction.Y * timeInSeconds;
      // Wind moves the position directly and never enters the velocity, so drag does not slow it.
      particle->Position.X += context->Wind.X * timeInSeconds;
      particle->Position.Y += context->Wind.Y * timeInSeconds;
      particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
      particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

      // Pulls only the render position toward BlendPosition as the particle ages; ElapsedTime 0.5,
      // LifeTime 2 and multiplier 0.4 give a factor of 0.1.
      Single blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
      Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);
      Single t = particle->ElapsedTime / particle->LifeTime;
      Vector2D curvePoint;
      // The Bezier point at the particle's life fraction is added to the render position only, so
      // neither this nor the blend feeds back into Position.
      Vector2D.CubicBezierInterpolation(
          in physicsEnvironment.StartPoint, 
          in physicsEnvironment.CPoint1, 
          in physicsEnvironment.CPoint2, 
          in physicsEnvironment.EndPoint, 
          t, 
          out curvePoint);
      
      Vector2D.Add(in particle->RenderPosition, in curvePoint, out particle->RenderPosition);
    }

    #endregion

    #region NextKeyFrame

    /// <summary>
    /// Moves the particle to its next keyframe and sets the per-second deltas that reach that
    /// keyframe's values at its start time; false means the particle has expired.
    /// </summary>
    protected unsafe Boolean NextKeyFrame(
        XorshiftRandom random,
        in Emitter emitter,
        KeyFrame2[] keyframes,
        Particle15974472* particle)
    {

      // When the last keyframe has been reached, a non-looping particle, or one with no lifetime,
      // reports expiry; a looping one restarts its timeline from keyframe 0 with its current
      // colour and size as the starting values.
      if(particle->KeyFrameIndex >= keyframes.Length - 1)
      {        
        if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
        {
          return false;
        }

        // Resetting ElapsedTime to 0 still works with Update's subtraction before the recheck,
        // because ProcessLifeTime adds the same frame time back.
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0.0f;
      }

      ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
      // The flags of the keyframe just reached decide which properties change on the way to the
      // next one; the rest get zero deltas and stay constant.
      ParticlesFlags changeableParameters = current.UpdateFlags;

      particle->KeyFrameIndex++;
      // uFactor is one over the time left until the next keyframe; ColorR 0.2, target 0.8, start
      // 0.5 of LifeTime 2 and ElapsedTime 0.4 give 1 / 0.6 and a delta of 1.0 per second.
      Single uFactor = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);

      if((changeableParameters & ParticlesFlags.ColorR) != 0)
      {
        Single randomFactor = 1.0f - random.NextFloat() * 2f;
        // The target is tinted by the mask stored at birth, so the texel's tint lasts through
        // every keyframe.
        Single target = keyframes[particle->KeyFrameIndex].Color.R * particle->ColorMaskR;
        particle->DeltaColorR = ((target + keyframes[particle->KeyFrameIndex].ColorVariance.R * randomFactor) - particle->ColorR) * uFactor;
      }
      else
      {
        particle->DeltaColorR = 0.0f;
      }

      if((changeableParameters & ParticlesFlags.ColorG) != 0)
      {
        Single randomFactor = 1.0f - random.NextFloat() * 2f;
        Single target = keyframes[particle->KeyFrameIndex].Color.G * particle->ColorMaskG;
        particle->DeltaColorG = ((target + keyframes[particle->KeyFrameIndex].ColorVariance.G * randomFactor) - particle->ColorG) * uFactor;
      }
      else
      {
        particle->DeltaColorG = 0.0f;
      }

      if((changeableParameters & ParticlesFlags.ColorB) != 0)
      {
        Single randomFactor = 1.0f - random.NextFloat() * 2f;
        Single target = keyframes[particle->KeyFrameIndex].Color.B * particle->ColorMaskB;
        particle->DeltaColorB = ((target + keyframes[particle->KeyFrameIndex].ColorVariance.B * randomFactor) - particle->ColorB) * uFactor;
      }
      else
      {
        particle->DeltaColorB = 0.0f;
      }

      if((changeableParameters & ParticlesFlags.ColorA) != 0)
      {
        Single randomFactor = 1.0f - random.NextFloat() * 2f;
        Single target = keyframes[particle->KeyFrameIndex].Color.A * particle->ColorMaskA;
        particle->DeltaColorA = ((target + keyframes[particle->KeyFrameIndex].ColorVariance.A * randomFactor) - particle->ColorA) * uFactor;
      }
      else
      {
        particle->DeltaColorA = 0.0f;
      }

      if((changeableParameters & ParticlesFlags.SizeX) != 0)
      {
        Single randomFactor = 1.0f - random.NextFloat() * 2f;
        // Size targets take variance but no mask, as at birth.
        particle->DeltaSizeX = 
          ((keyframes[particle->KeyFrameIndex].Size.X + keyframes[particle->KeyFrameIndex].SizeVariance.X * randomFactor) 
          - particle->SizeX) * uFactor;
      }
      else
      {
        particle->DeltaSizeX = 0.0f;
      }

      if((changeableParameters & ParticlesFlags.SizeY) != 0)
      {
        Single randomFactor = 1.0f - random.NextFloat() * 2f;
        particle->DeltaSizeY = 
          ((keyframes[particle->KeyFrameIndex].Size.Y + keyframes[particle->KeyFrameIndex].SizeVariance.Y * randomFactor) 
          - particle->SizeY) * uFactor;
      }
      else
      {
        particle->DeltaSizeY = 0.0f;
      }

      // This value is drawn whether or not the frame flag is set and is used in both branches.
      Single random2 = 1.0f - random.NextFloat() * 2f;

      // With the flag, FrameSpeed becomes the rate that reaches the target frame at the next
      // keyframe; without it, a new random speed is taken from the emitter.
      if((changeableParameters & ParticlesFlags.Frame) != 0)
      {
        particle->FrameSpeed = (keyframes[particle->KeyFrameIndex].Frame + keyframes[particle->KeyFrameIndex].FrameVariance * random2 - particle->Frame) * uFactor;
      }
      else
      {
        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random2;
      }

      return true;
    }

    #endregion

  }
}
