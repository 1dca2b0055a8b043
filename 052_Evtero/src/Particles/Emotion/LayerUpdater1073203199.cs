/*
 * Simulates one particle layer per frame over a raw buffer of Particle16236616 records. Update
 * ages and steps every live particle, spawns initial-burst and rate-based particles from each
 * emitter context, and copies each particle's state into a birth-layer emitter context at the same
 * index. ProcessLifeTime detects when a particle reaches its next key frame, and NextKeyFrame then
 * sets per-second rates, which StepParticle integrates along with forces, viscosity, wind,
 * position blending and turbulence. When NextKeyFrame cannot move a particle to a later key frame,
 * the particle is removed by swapping in the last one, and a death-layer emitter context is
 * created from its final state. Every spawn runs InitParticle and then NextKeyFrame before any
 * StepParticle, because the rates StepParticle uses are set only in NextKeyFrame.
 */
using Evtero.Utils ;

namespace Evtero.Particles.Emotion
 {
  /// <summary>
  /// Generated LayerUpdater
  /// from Layout '16236616'
  /// </summary>
  public class LayerUpdater1073203199
       : LayerUpdater
   {
    /// <summary>
    /// Gets the particle data stack size in bytes.
    /// </summary>
    /// <value>
    /// The size of the particle data stack.
    /// </value>
    public override unsafe int ParticleSize
     {
      // Byte size of one particle record, so each slot of the layer's byte buffer that Update
      // reinterprets as this struct spans this many bytes.
      get => sizeof(Particle16236616) ;
     }

    /// <summary>
    /// Initializes the new particle.
    /// </summary>
    /// <param name="random">The random generator.</param>
    /// <param name="emitter">The emitter.</param>
    /// <param name="emitterContext">The emitter context.</param>
    /// <param name="origin"> The parent particle system origin position.</param>
    /// <param name="transform"> The parent particle system transform.</param>
    /// <param name="particle">The particle.</param>
    /// <param name="delta">The delta.</param>
    protected unsafe void InitParticle
    (
     XorshiftRandom random ,
     Emitter emitter ,
     ref EmitterContext emitterContext ,
     in Vector2D origin ,
     in Matrix2D transform ,
     Particle16236616* particle ,
     float delta
    )
     {
      (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * ( 1f - random.NextFloat() * 2f) ;
      (*particle).KeyFrameIndex = 0 ;
      (*particle).ElapsedTime = 0f ;
      // The emit point is interpolated as Position + (PrevPosition - Position) * delta, where
      // delta is the fraction of the frame since birth. A value of 0 places the particle at the
      // current position and 0.5 places it halfway back toward the previous one, so particles
      // emitted within one frame spread along the emitter's path.
      Vector2D emitPositionDelta = default ;
      Vector2D.Subtract(in  emitterContext.PrevPosition , in emitterContext.Position , out emitPositionDelta) ;
      Vector2D.Multiply(in emitPositionDelta , delta , out emitPositionDelta) ;
      Vector2D.Add( in emitterContext.Position , in emitPositionDelta , out (*particle).EmitPosition ) ;
      /*
       Multiply by transform matrix to handle rotatation and scaling of particle systems.
       */
      Vector2D position ;
      // The emitter's shape function supplies the base offset. Each axis then gets uniform jitter
      // within ±PositionVariance and is made relative to the system origin before the 2x2
      // transform rotates and scales it.
      emitter.Function.Function(random , emitter , out position) ;
      // The two jitter draws are kept so the same values later pick the color mask pixel, which
      // ties the mask color to where in the variance box the particle starts.
      Vector2D randomPosition ;
      randomPosition.X = random.NextFloat() ;
      position.X += ( randomPosition.X * 2 - 1 ) * emitter.PositionVariance.X ;
      position.X += emitter.EmitterPosition.X - origin.X ;
      randomPosition.Y = random.NextFloat() ;
      position.Y += ( randomPosition.Y * 2 - 1 ) * emitter.PositionVariance.Y ;
      position.Y += emitter.EmitterPosition.Y - origin.Y ;
      (*particle).Position.X = transform.A * position.X + transform.B * position.Y ;
      (*particle).Position.Y = transform.C * position.X + transform.D * position.Y ;
      (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X ;
      (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y ;
      float x ;
      float y ;
      // The launch angle is in degrees, plus up to ±AngleVariance. It is turned into a unit
      // vector, passed through the transform and scaled by a jittered speed, and the emitter
      // context's own velocity is then added, weighted by SpeedInheritance.
      MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * ( 1f - random.NextFloat() * 2f)) , out x , out y) ;
      (*particle).Direction.X = transform.A * x + transform.B * y ;
      (*particle).Direction.Y = transform.C * x + transform.D * y ;
      float speed = emitter.Speed + emitter.SpeedVariance * ( 1f - random.NextFloat() * 2f) ;
      (*particle).Direction.X *= speed ;
      (*particle).Direction.Y *= speed ;
      (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * ( 1f - random.NextFloat() * 2f) ;
      (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * ( 1f - random.NextFloat() * 2f) ;
      (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance ;
      (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance ;
      // The mask pixel comes from scaling the jitter draws to the image's last column and row, so
      // a width of 64 and a draw of 0.5 give column 31. The image is read as row-major 32-bit
      // values starting at ColorMaskImage.
      int maskX = (int)( randomPosition.X * ( emitter.ColorMaskImageSize.Width - 1 ) ) ;
      int maskY = (int)( randomPosition.Y * ( emitter.ColorMaskImageSize.Height - 1 ) ) ;
      uint* ptrColorMask = (uint*)(void*)(System.IntPtr)emitter.ColorMaskImage ;
      ptrColorMask += maskX + maskY * emitter.ColorMaskImageSize.Width ;
      Color colorMask ;
      colorMask.Argb = *ptrColorMask ;
      // Each mask byte becomes 0..1 by multiplying by 1/255, so 128 becomes about 0.502, and these
      // factors are stored on the particle so NextKeyFrame applies the same mask to later key
      // frame colors. Each color channel starts as key frame 0's color times the mask, is blended
      // toward the context's color by ColorInheritance (0 keeps the key frame color, 1 takes the
      // context's) and gets ±ColorVariance. Sizes follow the same inheritance and variance pattern
      // without the mask.
      ColorF maskF ;
      maskF.R = colorMask.R * ( 1f / 255f ) ;
      maskF.G = colorMask.G * ( 1f / 255f ) ;
      maskF.B = colorMask.B * ( 1f / 255f ) ;
      maskF.A = colorMask.A * ( 1f / 255f ) ;
      (*particle).ColorR = emitter.KeyFrames[0].Color.R ;
      (*particle).ColorMaskR = maskF.R ;
      ( *particle ).ColorR *= maskF.R ;
      (*particle).ColorR = (*particle).ColorR * ( 1 - emitter.ColorInheritance ) + emitterContext.Color.R * emitter.ColorInheritance ;
      (*particle).ColorR += emitter.KeyFrames[0].ColorVariance.R * ( 1 - random.NextFloat() * 2 ) ;
      (*particle).ColorG = emitter.KeyFrames[0].Color.G ;
      (*particle).ColorMaskG = maskF.G ;
      ( *particle ).ColorG *= maskF.G ;
      (*particle).ColorG = (*particle).ColorG * ( 1 - emitter.ColorInheritance ) + emitterContext.Color.G * emitter.ColorInheritance ;
      (*particle).ColorG += emitter.KeyFrames[0].ColorVariance.G * ( 1 - random.NextFloat() * 2 ) ;
      (*particle).ColorB = emitter.KeyFrames[0].Color.B ;
      (*particle).ColorMaskB = maskF.B ;
      ( *particle ).ColorB *= maskF.B ;
      (*particle).ColorB = (*particle).ColorB * ( 1 - emitter.ColorInheritance ) + emitterContext.Color.B * emitter.ColorInheritance ;
      (*particle).ColorB += emitter.KeyFrames[0].ColorVariance.B * ( 1 - random.NextFloat() * 2 ) ;
      (*particle).ColorA = emitter.KeyFrames[0].Color.A ;
      (*particle).ColorMaskA = maskF.A ;
      ( *particle ).ColorA *= maskF.A ;
      (*particle).ColorA = (*particle).ColorA * ( 1 - emitter.ColorInheritance ) + emitterContext.Color.A * emitter.ColorInheritance ;
      (*particle).ColorA += emitter.KeyFrames[0].ColorVariance.A * ( 1 - random.NextFloat() * 2 ) ;
      (*particle).SizeX = emitter.KeyFrames[0].Size.X ;
      (*particle).SizeX = (*particle).SizeX * ( 1 - emitter.SizeInheritance ) + emitterContext.Size.X * emitter.SizeInheritance ;
      (*particle).SizeX += emitter.KeyFrames[0].SizeVariance.X * ( 1 - random.NextFloat() * 2 ) ;
      (*particle).RenderSizeX = (*particle).SizeX;
      (*particle).SizeY = emitter.KeyFrames[0].Size.Y ;
      (*particle).SizeY = (*particle).SizeY * ( 1 - emitter.SizeInheritance ) + emitterContext.Size.Y * emitter.SizeInheritance ;
      (*particle).SizeY += emitter.KeyFrames[0].SizeVariance.Y * ( 1 - random.NextFloat() * 2 ) ;
      (*particle).RenderSizeY = (*particle).SizeY;
      (*particle).Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * ( 1 - random.NextFloat() * 2 ) ;
      (*particle).Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * ( 1 - random.NextFloat() * 2 ) ;
      (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * ( 1 - random.NextFloat() * 2 ) ;
     }

    /// <summary>
    /// Simulates the specified layer.
    /// </summary>
    /// <param name="layer">The layer.</param>
    /// <param name="random">The random.</param>
    /// <param name="origin">The origin.</param>
    /// <param name="transform">The transform.</param>
    /// <param name="frameTime">The frame delta.</param>
    public override unsafe void Update
    (
     Layer layer,
     XorshiftRandom random,
     in Vector2D origin ,
     in Matrix2D transform ,
     float frameTime
    )
     {
      // frameTime is in milliseconds, so 16 ms gives delta 0.016 s. deltaInv turns a leftover
      // emission time back into a fraction of the frame for InitParticle.
      float delta = frameTime * 0.001f ;
      float deltaInv = 1f / delta ;
      // Pinning ParticlesData keeps the pointer valid while particles are read and written in
      // place for the whole update.
      fixed ( byte * ptrParticlesStackDataF = layer.ParticlesData )
       {
        Particle16236616 * ptrParticlesData = (Particle16236616*)ptrParticlesStackDataF ;
        // The birth layer's emitter contexts are indexed like this layer's particles, one per live
        // particle, and the death layer receives one context per particle that dies. Both layers
        // are dereferenced without checks, so both must be set.
        Layer layerBirth = layer.BirthLayer ;
        Layer layerDeath = layer.DeathLayer ;
        Emitter description = layer.Emitter ;
        EmitterContext[] emittersData = layer.EmitterContexts ;
        uint particleLimit = (uint)description.ParticleLimit ;
        float emissionRate = description.EmissionRate ;
        // Capping the emitter's limit at the layer's capacity keeps every spawn inside the
        // buffer's slots.
        if( particleLimit > layer.Capacity )
          particleLimit = layer.Capacity ;
        // Iterate over particles and simulate it.
        float lifeTimeDelta = delta ;
        // ParticlesCount is re-read on every iteration because removals shrink it during the loop.
        // A particle that has reached its next key frame gets its slot processed again. If
        // NextKeyFrame advanced it, the revisit ages it by zero, so several key frames can be
        // crossed in one frame. After a removal, the particle swapped in from the end is revisited
        // with the full delta.
        for( int iParticle = 0 ; iParticle < layer.ParticlesCount ; iParticle ++ )
         {
          // Disable particle if it life time is ended.
          if( !ProcessLifeTime(ptrParticlesData + iParticle , description.KeyFrames , lifeTimeDelta ) )
           {
            // The same particle revisiting its slot has already been aged this frame.
            lifeTimeDelta = 0f ;
            // Process key frames.
            if( !NextKeyFrame(random, description , ptrParticlesData + iParticle ) )
             {
              // The swapped-in rear particle has not been aged this frame yet.
              lifeTimeDelta = delta ;
              // The dying particle's birth context is removed at the same index. A death context
              // is then filled from the particle's final render position, velocity, color and
              // size, with PrevPosition equal to Position so its first emissions are not spread
              // along a path.
              layerBirth.RemoveEmitter(iParticle);
              ref var emitterContext = ref layerDeath.AddEmitter() ;
              emitterContext.Position = ptrParticlesData[iParticle].RenderPosition ;
              emitterContext.PrevPosition = emitterContext.Position ;
              emitterContext.Direction = ptrParticlesData[iParticle].Direction ;
              emitterContext.Color.R = ptrParticlesData[iParticle].ColorR ;
              emitterContext.Color.G = ptrParticlesData[iParticle].ColorG ;
              emitterContext.Color.B = ptrParticlesData[iParticle].ColorB ;
              emitterContext.Color.A = ptrParticlesData[iParticle].ColorA ;
              emitterContext.Size.X = ptrParticlesData[iParticle].SizeX ;
              emitterContext.Size.Y = ptrParticlesData[iParticle].SizeY ;
              // The death context queues its own initial burst and starts with no accumulated
              // emission time.
              emitterContext.EmitParticleCount = layerDeath.Emitter.InitialParticleCount ;
              emitterContext.EmitCount = 0 ;
              emitterContext.LifeTime = ptrParticlesData[iParticle].LifeTime ;
              // A draw at or below EmitProbability starts the context's clock at 0. Otherwise
              // float.MinValue keeps its elapsed time far below any non-negative start of the
              // emission window, so it never emits by rate, although the initial-burst loop here
              // does not check ElapsedTime.
              emitterContext.ElapsedTime = random.NextFloat() <= layerDeath.Emitter.EmitProbability ? 0f : float.MinValue ;
              // Remove dead particle : Shrink array
              layer.ParticlesCount-- ;
              // Move rear particle to deleted 
              ptrParticlesData[iParticle] = ptrParticlesData[layer.ParticlesCount] ;
             }
            // Retrieval index after stack changed
            iParticle -- ;
            // The decrement before continue makes the loop revisit the same index.
            continue ;
           }
          // This particle is still before its next key frame, so the next slot is aged by the full
          // frame time again.
          lifeTimeDelta = delta ;
          StepParticle(description , ptrParticlesData + iParticle , delta) ;
          // The birth context at the same index tracks the particle, and its old position becomes
          // PrevPosition, so its emissions next frame interpolate along the particle's path.
          ref var birthEmitterContext = ref layerBirth.EmitterContexts[iParticle] ;
          birthEmitterContext.PrevPosition = birthEmitterContext.Position ;
          birthEmitterContext.Position = ptrParticlesData[iParticle].RenderPosition ;
          birthEmitterContext.Direction = ptrParticlesData[iParticle].Direction;
          birthEmitterContext.Color.R = ptrParticlesData[iParticle].ColorR ;
          birthEmitterContext.Color.G = ptrParticlesData[iParticle].ColorG ;
          birthEmitterContext.Color.B = ptrParticlesData[iParticle].ColorB ;
          birthEmitterContext.Color.A = ptrParticlesData[iParticle].ColorA ;
          birthEmitterContext.Size.X = ptrParticlesData[iParticle].SizeX ;
          birthEmitterContext.Size.Y = ptrParticlesData[iParticle].SizeY ;
         }
        // Add initial particles
        for( int iEmitter = 0 ; iEmitter < layer.EmittersCount ; iEmitter ++ )
         {
          // Each context emits its queued initial burst at once, with birth offset 0, until the
          // burst is used up or the limit is hit. Any remainder stays in EmitParticleCount for
          // later frames.
          ref var emitterContext = ref emittersData[iEmitter] ;
          while( emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit )
           {
            InitParticle(random, description , ref emitterContext , origin , transform , ptrParticlesData + layer.ParticlesCount , 0) ;
            // NextKeyFrame sets the rates toward key frame 1 and moves KeyFrameIndex there. Its
            // result is ignored here, so the particle is added even when it returns false.
            NextKeyFrame(random, description , ptrParticlesData + layer.ParticlesCount);
            // Appending one birth context per new particle, at the same moment the particle is
            // appended, keeps the index alignment that the simulation loop relies on.
            ref var birthEmitterContext = ref layerBirth.AddEmitter() ;
            birthEmitterContext.Position = ptrParticlesData[layer.ParticlesCount].RenderPosition ;
            birthEmitterContext.PrevPosition = birthEmitterContext.Position ;
            birthEmitterContext.Direction = ptrParticlesData[layer.ParticlesCount].Direction;
            birthEmitterContext.Color.R = ptrParticlesData[layer.ParticlesCount].ColorR ;
            birthEmitterContext.Color.G = ptrParticlesData[layer.ParticlesCount].ColorG ;
            birthEmitterContext.Color.B = ptrParticlesData[layer.ParticlesCount].ColorB ;
            birthEmitterContext.Color.A = ptrParticlesData[layer.ParticlesCount].ColorA ;
            birthEmitterContext.Size.X = ptrParticlesData[layer.ParticlesCount].SizeX ;
            birthEmitterContext.Size.Y = ptrParticlesData[layer.ParticlesCount].SizeY ;
            // Child contexts start with their own initial burst and zero accumulated emission
            // time.
            birthEmitterContext.EmitParticleCount = layerBirth.Emitter.InitialParticleCount ;
            birthEmitterContext.EmitCount = 0 ;
            birthEmitterContext.LifeTime = ptrParticlesData[layer.ParticlesCount].LifeTime ;
            birthEmitterContext.ElapsedTime = random.NextFloat() <= layerBirth.Emitter.EmitProbability ? 0f : float.MinValue ;
            // ParticlesCount is incremented only after the context is filled, so until then it
            // points at the slot being written.
            layer.ParticlesCount ++ ;
            emitterContext.EmitParticleCount -- ;
           }
         }
        // Add emitted particles
        if( emissionRate > 0 )
         {
          // Rate emission treats emissionRate as the seconds between particles. Each context
          // accumulates leftover time in EmitCount and spawns one particle per full interval.
          for( int iEmitter = 0 ; iEmitter < layer.EmittersCount ; iEmitter ++ )
           {
            ref var emitterContext = ref emittersData[iEmitter] ;
            // ElapsedTime advances on every frame, even outside the window, and a Duration of -1
            // means emission never ends. The window runs from StartEmitTimePercent to
            // EndEmitTimePercent of the context's LifeTime.
            if( ( emitterContext.ElapsedTime += delta ) <= description.Duration || description.Duration == -1 )
             {
              float minEmitTime = description.StartEmitTimePercent * emitterContext.LifeTime ;
              float maxEmitTime = description.EndEmitTimePercent * emitterContext.LifeTime ;
              if( emitterContext.ElapsedTime >= minEmitTime && emitterContext.ElapsedTime < maxEmitTime )
               {
                // For example, a rate of 0.01 s, a delta of 0.016 and a carried 0.005 give 0.021.
                // That spawns particles at leftover 0.011 and 0.001 and carries 0.001 to the next
                // frame.
                float emitTime = emitterContext.EmitCount + delta ;
                while( emitTime >= emissionRate && layer.ParticlesCount < particleLimit )
                 {
                  emitTime -= emissionRate ;
                  // The leftover emitTime is how long ago within this frame the particle was born.
                  // emitTime * deltaInv places it that fraction back along the emitter's path, and
                  // ProcessLifeTime and StepParticle then age and move it by that same time.
                  InitParticle(random , description , ref emitterContext , origin , transform , ptrParticlesData + layer.ParticlesCount , emitTime * deltaInv) ;
                  NextKeyFrame(random , description , ptrParticlesData + layer.ParticlesCount) ;
                  // A particle whose leftover time already carries it to its next key frame is not
                  // kept. ParticlesCount is not advanced, so the next spawn overwrites the slot.
                  if( ProcessLifeTime(ptrParticlesData + layer.ParticlesCount , description.KeyFrames , emitTime) )
                   {
                    ref var emitterContextNew = ref layerBirth.AddEmitter() ;
                    // PrevPosition is taken before stepping, so the child context sees the
                    // particle's movement over its leftover time.
                    emitterContextNew.PrevPosition = ptrParticlesData[layer.ParticlesCount].RenderPosition ;
                    StepParticle(description , ptrParticlesData + layer.ParticlesCount , emitTime) ;
                    // current position may changed after elapsed time.
                    emitterContextNew.Position = ptrParticlesData[layer.ParticlesCount].RenderPosition ;
                    emitterContextNew.Direction = ptrParticlesData[layer.ParticlesCount].Direction;
                    emitterContextNew.Color.R = ptrParticlesData[layer.ParticlesCount].ColorR ;
                    emitterContextNew.Color.G = ptrParticlesData[layer.ParticlesCount].ColorG ;
                    emitterContextNew.Color.B = ptrParticlesData[layer.ParticlesCount].ColorB ;
                    emitterContextNew.Color.A = ptrParticlesData[layer.ParticlesCount].ColorA ;
                    emitterContextNew.Size.X = ptrParticlesData[layer.ParticlesCount].SizeX ;
                    emitterContextNew.Size.Y = ptrParticlesData[layer.ParticlesCount].SizeY ;
                    emitterContextNew.EmitParticleCount = layerBirth.Emitter.InitialParticleCount ;
                    // The child's accumulator starts at emitTime - delta, so with equal frame
                    // times the next frame's accumulator begins at this particle's leftover time.
                    emitterContextNew.EmitCount = emitTime - delta ;
                    emitterContextNew.LifeTime = ptrParticlesData[layer.ParticlesCount].LifeTime ;
                    emitterContextNew.ElapsedTime = random.NextFloat() <= layerBirth.Emitter.EmitProbability ? 0f : float.MinValue ;
                    layer.ParticlesCount ++ ;
                   }
                 }
                // The remainder is reduced only when the particle limit stopped the loop, so the
                // backlog carried over stays below one interval; for example, 0.035 with a rate of
                // 0.01 becomes 0.005.
                if( emitTime >= emissionRate )
                 {
                  emitTime %= emissionRate ;
                 }
                // Save current emitter timer for next rendering frame.
                emitterContext.EmitCount = emitTime ;
               }
             }
           }
         }
       }
     }

    /// <summary>
    /// Calculates the next life time.
    /// </summary>
    /// <param name="particle">The particle.</param>
    /// <param name="keyFrames">The key frames.</param>
    /// <param name="timeInSeconds">The delta.</param>
    /// <returns>True if the current key frame is still active.</returns>
    protected unsafe bool ProcessLifeTime
    (
     Particle16236616 * particle ,
     KeyFrame2[] keyFrames ,
     float timeInSeconds
    )
     {
      ( *particle ).ElapsedTime += timeInSeconds ;
      // Returns true while the particle is before the start of key frame KeyFrameIndex, which
      // after NextKeyFrame is the frame being approached. With LifeTime 2 s and StartTimePercent
      // 0.5 it stays true until 1 s has elapsed in the current cycle.
      return ( *particle ).ElapsedTime < keyFrames[( *particle ).KeyFrameIndex].StartTimePercent * ( *particle ).LifeTime ;
     }

    /// <summary>
    /// Steps the particle with physics simulation.
    /// </summary>
    /// <param name="timeInSeconds">The time in seconds.</param>
    protected unsafe void StepParticle
    (
     Emitter description,
     Particle16236616 * particle ,
     float timeInSeconds
    )
     {
      ( *particle ).ColorR += ( *particle ).DeltaColorR * timeInSeconds ;
      ( *particle ).ColorG += ( *particle ).DeltaColorG * timeInSeconds ;
      ( *particle ).ColorB += ( *particle ).DeltaColorB * timeInSeconds ;
      ( *particle ).ColorA += ( *particle ).DeltaColorA * timeInSeconds ;
      ( *particle ).SizeX += ( *particle ).DeltaSizeX * timeInSeconds ;
      (*particle).RenderSizeX = (*particle).SizeX ;
      ( *particle ).SizeY += ( *particle ).DeltaSizeY * timeInSeconds ;
      (*particle).RenderSizeY = (*particle).SizeY ;
      ( *particle ).Rotate += ( *particle ).DeltaRotate * timeInSeconds ;
      ( *particle ).Frame += timeInSeconds * ( *particle ).FrameSpeed ;
      // All accelerations for this step are summed here before being applied to the velocity.
      Vector2D normalPos = Vector2D.Zero ;

      // Radial Acceleration

      if( ( *particle ).Position.X != 0 || ( *particle ).Position.Y != 0 )
       {
        // Radial acceleration acts along the unit offset from the emit point, and tangential
        // acceleration along (y, -x), the offset turned a quarter turn. The block is skipped at
        // the emit point itself, where the offset has no direction.
        Vector2D pos2 = default ;
        Vector2D.Normalize(in ( *particle ).Position , out pos2) ;
        Vector2D normal = new Vector2D(pos2.Y , -pos2.X) ;
        pos2.X *= ( *particle ).RadialAccel ;
        pos2.Y *= ( *particle ).RadialAccel ;
        normal.X *= ( *particle ).TangentialAccel ;
        normal.Y *= ( *particle ).TangentialAccel ;
        normalPos.X = pos2.X + normal.X ;
        normalPos.Y = pos2.Y + normal.Y ;
       }

      // Gravitational Acceleration
      normalPos.X += description.Gravity.X ;
      normalPos.Y += description.Gravity.Y ;
      Vector2D magneticForce ;
      // The magnetic pull is proportional to the vector from the particle's absolute position
      // (EmitPosition + Position) to MagneticPoint, so it grows with distance.
      magneticForce.X = description.MagneticPoint.X - ( *particle ).EmitPosition.X - ( *particle ).Position.X ;
      magneticForce.X *= description.MagneticForce ;
      magneticForce.Y = description.MagneticPoint.Y - ( *particle ).EmitPosition.Y - ( *particle ).Position.Y ;
      magneticForce.Y *= description.MagneticForce ;
      Vector2D.Add(in normalPos , in magneticForce , out normalPos) ;
      Vector2D airResistance ;
      // Air resistance opposes the current velocity in proportion to it.
      airResistance.X = -( *particle ).Direction.X * description.AirResistance ;
      airResistance.Y = -( *particle ).Direction.Y * description.AirResistance ;
      Vector2D.Add(in normalPos , in airResistance , out normalPos) ;
      ( *particle ).Direction.X += normalPos.X * timeInSeconds ;
      ( *particle ).Direction.Y += normalPos.Y * timeInSeconds ;
      // Viscosity is applied once per whole millisecond of the step, so a 16.6 ms step raises it
      // to the 16th power and a step under 1 ms uses exponent 0.
      float deltaMultiplier = MathHelper.Power(description.Viscosity , (int)( timeInSeconds * 1000f )) ;
      ( *particle ).Direction.X *= deltaMultiplier ;
      ( *particle ).Direction.Y *= deltaMultiplier ;
      ( *particle ).Position.X += ( *particle ).Direction.X * timeInSeconds ;
      ( *particle ).Position.Y += ( *particle ).Direction.Y * timeInSeconds ;
      ( *particle ).Position.X += description.Wind.X * timeInSeconds ;
      ( *particle ).Position.Y += description.Wind.Y * timeInSeconds ;
      // Compute final position
      ( *particle ).RenderPosition.X = ( *particle ).EmitPosition.X + ( *particle ).Position.X ;
      ( *particle ).RenderPosition.Y = ( *particle ).EmitPosition.Y + ( *particle ).Position.Y ;
      // Process BlendPosition
      float blend = ( *particle ).ElapsedTime / ( *particle ).LifeTime * description.BlendAlphaMultiplier ;
      // The blend factor is the fraction of the cycle's lifetime elapsed times
      // BlendAlphaMultiplier, passed to Vector2D.Mix with BlendPosition. RenderPosition is rebuilt
      // from EmitPosition and Position each step, so this blend and the turbulence offset do not
      // accumulate.
      Vector2D.Mix(in ( *particle ).RenderPosition , in description.BlendPosition , blend , out ( *particle ).RenderPosition) ;
      Vector2D tbUV ;
      // Turbulence uses the render position normalized into TurbulenceArea, and only positions
      // inside it, with u and v in [0,1), sample the map.
      tbUV.X = ( ( *particle ).RenderPosition.X - description.TurbulenceArea.X ) / description.TurbulenceArea.Width ;
      tbUV.Y = ( ( *particle ).RenderPosition.Y - description.TurbulenceArea.Y ) / description.TurbulenceArea.Height ;
      if( tbUV.X >= 0f && tbUV.Y >= 0f && tbUV.X < 1f && tbUV.Y < 1f )
       {
        // fadeMul ramps the turbulence from 0 at birth to full strength at TurbulenceFadeInTime
        // seconds, then holds at 1.
        float fadeMul = ( *particle ).ElapsedTime / description.TurbulenceFadeInTime ;
        if( fadeMul > 1f ) fadeMul = 1f ;
        byte * SourceBuffer = (byte*)(void*)(System.IntPtr)description.TurbulenceMapImage ;
        // The map is read as one byte per pixel in row-major order. The X value samples at (u, v)
        // and the Y value at (v, u), with the coordinates swapped.
        float valueX = SourceBuffer[(int)( tbUV.X * description.TurbulenceMapImageSize.Width ) + (int)( tbUV.Y * description.TurbulenceMapImageSize.Height ) * description.TurbulenceMapImageSize.Width] ;
        float valueY = SourceBuffer[(int)( tbUV.Y * description.TurbulenceMapImageSize.Width ) + (int)( tbUV.X * description.TurbulenceMapImageSize.Height ) * description.TurbulenceMapImageSize.Width] ;
        valueX *= 1f / 255f ;
        valueY *= 1f / 255f ;
        // Each byte becomes -1..1, so 255 gives 1 and 0 gives -1. The result is scaled by
        // TurbulenceAffectPosition and the fade before offsetting the render position.
        tbUV.X = valueX * 2f - 1f ;
        tbUV.Y = valueY * 2f - 1f ;
        Vector2D.Multiply(in tbUV , description.TurbulenceAffectPosition * fadeMul , out tbUV) ;
        Vector2D.Add( in (*particle).RenderPosition, in tbUV, out (*particle).RenderPosition ) ;
        // The same samples grow or shrink the render size by up to TurbulenceAffectSize. Render
        // size is reset from Size at the top of each step, so this offset does not build up.
        float power = description.TurbulenceAffectSize * fadeMul ;
        valueX = valueX * 2f - 1f ;
        valueX *= power ;
        ( *particle ).RenderSizeX += valueX ;

        // A large negative turbulence offset is clamped so the rendered width never goes below
        // zero.
        if( ( *particle ).RenderSizeX < 0 )
          ( *particle ).RenderSizeX = 0 ;

        valueY = valueY * 2f - 1f ;
        valueY *= power ;
        ( *particle ).RenderSizeY += valueY ;

        // The height is clamped the same way as the width.
        if( ( *particle ).RenderSizeY < 0 )
          ( *particle ).RenderSizeY = 0 ;
       }
     }

    /// <summary>
    /// Applies the next key frame if required.
    /// </summary>
    /// <param name="random"> The random generator . </param>
    /// <param name="emitter">The emitter. </param>
    /// <param name="particle">The particle.</param>
    protected unsafe bool NextKeyFrame
    (
     XorshiftRandom random ,
     Emitter emitter ,
     Particle16236616 * particle
    )
     {
      // End of key frames
      if( ( *particle ).KeyFrameIndex >= emitter.KeyFrames.Length - 1 )
       {
        // Restore life cycle
        if( !emitter.Loopback || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0 )
          return false ;
        (*particle).KeyFrameIndex = 0;
        (*particle).ElapsedTime = 0;
       }
      // A loopback restart leaves the current color, size and rotation as they are and only resets
      // the index and clock, so the new cycle eases from them toward key frame 1. The UpdateFlags
      // of the key frame being left choose which channels change on the way to the next one.
      ref var currentKeyFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex] ;
      var mask = currentKeyFrame.UpdateFlags ;
      (*particle).KeyFrameIndex++ ;
      // deltaTime is the reciprocal of the time left until the target key frame starts, so each
      // rate (target - current) * deltaTime reaches the target exactly then. A color going from
      // 0.2 to 0.8 with 0.5 s left gives 1.2 per second.
      float deltaTime = 1 / ( emitter.KeyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime ) ;
      // Target colors are multiplied by the particle's mask factors from InitParticle, and a fresh
      // ±ColorVariance is added. A channel whose flag is clear gets a zero rate and holds its
      // value until the next key frame.
      if( ( mask & ParticlesFlags.ColorR ) != 0 )
       {
          float randomValue = 1f - random.NextFloat() * 2f ;
          float colorR = emitter.KeyFrames[(*particle).KeyFrameIndex].Color.R * (*particle).ColorMaskR ;
          (*particle).DeltaColorR = (colorR + emitter.KeyFrames[(*particle).KeyFrameIndex].ColorVariance.R * randomValue - (*particle).ColorR) * deltaTime;
       }
      else
       {
          ( *particle ).DeltaColorR = 0 ;
       }
      if( ( mask & ParticlesFlags.ColorG ) != 0 )
       {
          float randomValue = 1f - random.NextFloat() * 2f ;
          float colorG = emitter.KeyFrames[(*particle).KeyFrameIndex].Color.G * (*particle).ColorMaskG ;
          (*particle).DeltaColorG = (colorG + emitter.KeyFrames[(*particle).KeyFrameIndex].ColorVariance.G * randomValue - (*particle).ColorG) * deltaTime;
       }
      else
       {
          ( *particle ).DeltaColorG = 0 ;
       }
      if( ( mask & ParticlesFlags.ColorB ) != 0 )
       {
          float randomValue = 1f - random.NextFloat() * 2f ;
          float colorB = emitter.KeyFrames[(*particle).KeyFrameIndex].Color.B * (*particle).ColorMaskB ;
          (*particle).DeltaColorB = (colorB + emitter.KeyFrames[(*particle).KeyFrameIndex].ColorVariance.B * randomValue - (*particle).ColorB) * deltaTime;
       }
      else
       {
          ( *particle ).DeltaColorB = 0 ;
       }
      if( ( mask & ParticlesFlags.ColorA ) != 0 )
       {
          float randomValue = 1f - random.NextFloat() * 2f ;
          float colorA = emitter.KeyFrames[(*particle).KeyFrameIndex].Color.A * (*particle).ColorMaskA ;
          (*particle).DeltaColorA = (colorA + emitter.KeyFrames[(*particle).KeyFrameIndex].ColorVariance.A * randomValue - (*particle).ColorA) * deltaTime;
       }
      else
       {
          ( *particle ).DeltaColorA = 0 ;
       }
      if( ( mask & ParticlesFlags.SizeX ) != 0 )
       {
          float randomValue = 1f - random.NextFloat() * 2f ;
          (*particle).DeltaSizeX = ( emitter.KeyFrames[(*particle).KeyFrameIndex].Size.X + emitter.KeyFrames[(*particle).KeyFrameIndex].SizeVariance.X * randomValue - (*particle).SizeX ) * deltaTime;
       }
      else
       {
          ( *particle ).DeltaSizeX = 0 ;
       }
      if( ( mask & ParticlesFlags.SizeY ) != 0 )
       {
          float randomValue = 1f - random.NextFloat() * 2f ;
          (*particle).DeltaSizeY = ( emitter.KeyFrames[(*particle).KeyFrameIndex].Size.Y + emitter.KeyFrames[(*particle).KeyFrameIndex].SizeVariance.Y * randomValue - (*particle).SizeY ) * deltaTime;
       }
      else
       {
          ( *particle ).DeltaSizeY = 0 ;
       }
      if( ( mask & ParticlesFlags.Rotate ) != 0 )
       {
          float randomValue = 1f - random.NextFloat() * 2f ;
           (*particle).DeltaRotate = (emitter.KeyFrames[(*particle).KeyFrameIndex].Rotate + emitter.KeyFrames[(*particle).KeyFrameIndex].RotateVariance * randomValue - (*particle).Rotate) * deltaTime;
       }
      else
       {
          ( *particle ).DeltaRotate = 0 ;
       }
      // random3 is drawn whether or not the Frame flag is set. With the flag, FrameSpeed becomes
      // the rate toward the target frame; without it, FrameSpeed is drawn again from the emitter's
      // base speed and variance.
      float random3 = 1f - random.NextFloat() * 2f ;
      if( ( mask & ParticlesFlags.Frame ) != 0 )
       {
          (*particle).FrameSpeed = ( emitter.KeyFrames[(*particle).KeyFrameIndex].Frame + emitter.KeyFrames[(*particle).KeyFrameIndex].FrameVariance * random3 - (*particle).Frame ) * deltaTime;
       }
      else
       {
          (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random3 ;
       }
      // Returning true tells Update that the particle is still alive and has a later key frame to
      // approach.
      return true ;
     }
   }
 }
