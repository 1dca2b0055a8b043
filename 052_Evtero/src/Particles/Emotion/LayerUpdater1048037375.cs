/*
 * Advances one particle layer by a frame and emits new particles into it, keeping the particle
 * records in a raw byte buffer read as Particle7848008 structs. Update first ages each live
 * particle with ProcessLifeTime and moves it with StepParticle while it stays inside its current
 * key frame segment. When a segment ends it calls NextKeyFrame, and a particle with no further key
 * frame is swap-removed and hands its final state to a new emitter context in the death layer.
 * Each emitter context of the layer then emits its pending burst and its timed particles through
 * InitParticle, and every emitted particle gets a matching context in the birth layer, which
 * Update refreshes from it each frame.
 */
using System;
using Evtero;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
  public class LayerUpdater1048037375 : LayerUpdater
  {
    /// <summary>
    /// Bytes per particle record in layer.ParticlesData, which Update reads as an array of
    /// Particle7848008.
    /// </summary>
    public override unsafe int ParticleSize => sizeof(Particle7848008);
    /// <summary>
    /// Fills a fresh particle from the emitter's settings, each varied by its own uniform draw in
    /// [-1, 1], and from the emitting context, whose color and size are blended in by the
    /// inheritance weights. delta is a fraction of the frame, not a time: 0 places the particle at
    /// the context's current position, and larger values move it back toward PrevPosition, e.g.
    /// 0.25 is a quarter of the way back along the context's last move.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
    {
      Vector2D pos;
      float s;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * s;
      // Update follows each call with NextKeyFrame, which derives the per-second animation deltas
      // from this starting state.
      particle->KeyFrameIndex = 0;
      particle->ElapsedTime = 0.0f;
      Vector2D delta_pos = default;
      // EmitPosition = Position + (PrevPosition - Position) * delta, a linear step back along the
      // context's last movement.
      Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta_pos);
      Vector2D.Multiply(in delta_pos, delta, out delta_pos);
      Vector2D.Add(in emitterContext.Position, in delta_pos, out particle->EmitPosition);
      // The shape offset comes from the emitter's spawn function, is jittered per axis by
      // PositionVariance and is shifted by the emitter's position relative to origin.
      emitter.Function.Function(random, emitter, out pos);
      var r = random.NextFloat();
      pos.X += (r * 2.0f - 1.0f) * emitter.PositionVariance.X;
      pos.X += emitter.EmitterPosition.X - origin.X;
      var theta = random.NextFloat();
      pos.Y += (theta * 2.0f - 1.0f) * emitter.PositionVariance.Y;
      pos.Y += emitter.EmitterPosition.Y - origin.Y;
      // Only A, B, C and D of transform are applied, so the offset is rotated or scaled but not
      // translated; Position stays relative to EmitPosition, and RenderPosition is their sum.
      particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
      particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
      particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
      particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      // Angle and AngleVariance are in degrees; the unit vector for the chosen angle is
      // transformed like the offset and then scaled by the varied speed, so Direction holds a
      // velocity.
      MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * s), out float cosA, out float sinA);
      particle->Direction.X = transform.A * cosA + transform.B * sinA;
      particle->Direction.Y = transform.C * cosA + transform.D * sinA;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      var speed = emitter.Speed + emitter.SpeedVariance * s;
      particle->Direction.X *= speed;
      particle->Direction.Y *= speed;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * s;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * s;
      // Inherited motion is added after the transform and is itself untransformed, e.g.
      // SpeedInheritance 0.5 adds half the context's Direction.
      particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
      particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
      // Each channel starts at key frame 0's value, lerped toward the context's value by
      // ColorInheritance, then varied: Color.R 1, context R 0 and inheritance 0.25 give 0.75 plus
      // ColorVariance.R times the draw.
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      particle->ColorR = emitter.KeyFrames[0].Color.R;
      particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
      particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * s;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      particle->ColorG = emitter.KeyFrames[0].Color.G;
      particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
      particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * s;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      particle->ColorB = emitter.KeyFrames[0].Color.B;
      particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
      particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * s;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      particle->ColorA = emitter.KeyFrames[0].Color.A;
      particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
      particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * s;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      // Size uses the same blend with SizeInheritance, and RenderSize starts equal to Size.
      particle->SizeX = emitter.KeyFrames[0].Size.X;
      particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
      particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * s;
      particle->RenderSizeX = particle->SizeX;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      particle->SizeY = emitter.KeyFrames[0].Size.Y;
      particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
      particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * s;
      particle->RenderSizeY = particle->SizeY;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * s;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * s;
      s = 1.0f - random.NextFloat() * 2.0f; // -1 ~ 1
      particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * s;
    }
    /// <summary>
    /// Runs three passes in order: age and advance the existing particles, emit each context's
    /// pending burst, then emit timed particles; the two emitting passes stop adding at the
    /// particle limit. frameTime is in milliseconds.
    /// </summary>
    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
    {
      // delta is the frame time in seconds; ms is its reciprocal and turns a leftover time into
      // the frame fraction that InitParticle expects.
      float delta = frameTime * 0.001f;
      float ms = 1.0f / delta;
      // Pins the particle buffer so the pointers below stay valid for the whole update.
      fixed (byte* p = layer.ParticlesData)
      {
        var particles = (Particle7848008*)p;
        var birthLayer = layer.BirthLayer;
        var deathLayer = layer.DeathLayer;
        var emitter = layer.Emitter;
        for (int i = 0; i < layer.ParticlesCount; i++)
        {
          // ProcessLifeTime has already added delta to ElapsedTime; true means the particle has
          // not yet reached its next key frame's start time.
          if (ProcessLifeTime(&particles[i], emitter.KeyFrames, delta))
          {
            StepParticle(emitter, &particles[i], delta);
          }
          else
          {
            // ## lifetime passed
            if (!NextKeyFrame(random, emitter, &particles[i]))
            {
              birthLayer.RemoveEmitter(i);
              // The death context starts at the particle's final render position with PrevPosition
              // equal to it, so its first emissions are not spread along a move; it inherits
              // direction, color, size and lifetime.
              ref EmitterContext newEmitter = ref deathLayer.AddEmitter();
              newEmitter.Position = particles[i].RenderPosition;
              newEmitter.PrevPosition = newEmitter.Position;
              newEmitter.Direction = particles[i].Direction;
              newEmitter.Color.R = particles[i].ColorR;
              newEmitter.Color.G = particles[i].ColorG;
              newEmitter.Color.B = particles[i].ColorB;
              newEmitter.Color.A = particles[i].ColorA;
              newEmitter.Size.X = particles[i].SizeX;
              newEmitter.Size.Y = particles[i].SizeY;
              newEmitter.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
              newEmitter.EmitCount = 0.0f;
              newEmitter.LifeTime = particles[i].LifeTime;
              // Rolls EmitProbability once: a failed roll stores float.MinValue, which adding
              // frame deltas cannot raise and which stays far below any ordinary window start, so
              // this updater's timed pass does not emit from that context; its burst count is
              // still used.
              newEmitter.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;
              layer.ParticlesCount--;
              // Swap-remove: the last particle fills slot i, so particle order is not kept.
              particles[i] = particles[layer.ParticlesCount];
            }
            else
            {
                // Undoes this frame's delta; the i-- below reprocesses the same particle against
                // its new key frame and adds delta again, so the time counts once. After a
                // loopback ElapsedTime was reset to 0, so it ends this frame at 0.
                particles[i].ElapsedTime -= delta;
            }
            // Revisits index i, which now holds either the swapped-in last particle or the same
            // particle in its new segment.
            i--;
            continue;
          }
          // Birth-layer context i tracks particle i; the old position is kept as PrevPosition so
          // that contexts emitting from it can interpolate along this frame's move.
          ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
          emitterContext.PrevPosition = emitterContext.Position;
          emitterContext.Position = particles[i].RenderPosition;
          emitterContext.Direction = particles[i].Direction;
          emitterContext.Color.R = particles[i].ColorR;
          emitterContext.Color.G = particles[i].ColorG;
          emitterContext.Color.B = particles[i].ColorB;
          emitterContext.Color.A = particles[i].ColorA;
          emitterContext.Size.X = particles[i].SizeX;
          emitterContext.Size.Y = particles[i].SizeY;
        }
        var contexts = layer.EmitterContexts;
        // The cast wraps a negative ParticleLimit to a large unsigned value, which the clamp then
        // reduces to Capacity.
        uint particleLimit = (uint)emitter.ParticleLimit;
        if (particleLimit > layer.Capacity)
        {
          particleLimit = layer.Capacity;
        }
        for (int i = 0; i < layer.EmittersCount; i++)
        {
          // ## process immediately
          ref EmitterContext context = ref contexts[i];
          // The burst emits up to EmitParticleCount particles with fraction 0, so they start at
          // the context's current position with no extra stepping; a burst cut short by the limit
          // keeps its remaining count for a later frame.
          while (context.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
          {
            InitParticle(random, emitter, ref context, origin, transform, &particles[layer.ParticlesCount], 0.0f);
            NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
            ref EmitterContext newEmitter = ref birthLayer.AddEmitter();
            newEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
            newEmitter.PrevPosition = newEmitter.Position;
            newEmitter.Direction = particles[layer.ParticlesCount].Direction;
            newEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
            newEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
            newEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
            newEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
            newEmitter.Size.X = particles[layer.ParticlesCount].SizeX;
            newEmitter.Size.Y = particles[layer.ParticlesCount].SizeY;
            newEmitter.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
            newEmitter.EmitCount = 0.0f;
            newEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
            // Same single probability roll as for death contexts, made against the birth layer's
            // emitter.
            newEmitter.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;
            layer.ParticlesCount++;
            context.EmitParticleCount--;
          }
        }
        // EmissionRate acts as the number of seconds between timed emissions: EmitCount
        // accumulates frame time, and each particle uses up one interval.
        float emissionRate = emitter.EmissionRate;
        if (emissionRate > 0.0f)
        {
          for (int i = 0; i < layer.EmittersCount; i++)
          {
            ref EmitterContext context = ref contexts[i];
            // The context's age advances before the checks, so an expired or out-of-window context
            // keeps ageing while its EmitCount stays unchanged.
            float lifetime = context.ElapsedTime += delta;
            // A Duration of -1 means the context never expires.
            if (emitter.Duration != -1 && lifetime > emitter.Duration)
            {
              // ## Expired
              continue;
            }
            // Emission happens only while the age lies in [StartEmitTimePercent,
            // EndEmitTimePercent) of the context's LifeTime.
            float s = emitter.StartEmitTimePercent * context.LifeTime;
            float e = emitter.EndEmitTimePercent * context.LifeTime;
            if (!(context.ElapsedTime >= s && context.ElapsedTime < e))
            {
              // ## Not in range
              continue;
            }
            // Example: EmitCount 0, delta 0.016 and rate 0.005 emit three particles with leftovers
            // 0.011, 0.006 and 0.001 s, which are fractions 0.6875, 0.375 and 0.0625 back along
            // the context's move, and carry 0.001 into the next frame.
            float ec = context.EmitCount + delta;
            while (ec >= emissionRate && layer.ParticlesCount < particleLimit)
            {
              ec -= emissionRate;
              InitParticle(random, emitter, ref context, origin, transform, &particles[layer.ParticlesCount], ec * ms);
              NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
              // Ages the new particle by its leftover; if that already reaches the next key
              // frame's start, continue skips the count increment, so the next emission reuses the
              // slot.
              if (!ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, ec))
              {
                // ## Already expired
                continue; 
              }
              ref EmitterContext newEmitter = ref birthLayer.AddEmitter();
              // PrevPosition is read before the leftover step and Position after it, so the new
              // context's first move covers the particle's travel during the partial frame.
              newEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
              StepParticle(emitter, &particles[layer.ParticlesCount], ec); // ## consume leftover
              newEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
              newEmitter.Direction = particles[layer.ParticlesCount].Direction;
              newEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
              newEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
              newEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
              newEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
              newEmitter.Size.X = particles[layer.ParticlesCount].SizeX;
              newEmitter.Size.Y = particles[layer.ParticlesCount].SizeY;
              newEmitter.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
              // Stored as the leftover minus delta, so adding one more delta of the same size
              // gives back exactly ec.
              newEmitter.EmitCount = ec - delta;
              newEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
              newEmitter.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;
              layer.ParticlesCount++;
            }
            // True only when the limit stopped emission: whole intervals are dropped so that a
            // capped context does not burst later, e.g. ec 0.012 with rate 0.005 becomes 0.002.
            if (ec >= emissionRate)
            {
              ec %= emissionRate;
            }
            context.EmitCount = ec;
          }
        }
      }
    }
    /// <summary>
    /// Adds the time to ElapsedTime and reports whether it is still before the target frame's
    /// start, StartTimePercent times LifeTime (0.5 and 2 s give 1 s). The target is the frame at
    /// KeyFrameIndex, which NextKeyFrame has already advanced.
    /// </summary>
    protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
    {
      return (particle->ElapsedTime += timeInSeconds) < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }
    /// <summary>
    /// Explicit Euler step: attributes move by their per-second deltas, Direction (the velocity)
    /// takes the summed accelerations, and Position then moves by the updated velocity.
    /// </summary>
    protected unsafe void StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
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
      Vector2D forces = Vector2D.Zero;
      // Radial and tangential accelerations need a direction from the emit point, so they are
      // skipped when the particle sits exactly on it, which also keeps Normalize away from a zero
      // vector.
      if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
      {
        Vector2D tangent = default;
        Vector2D.Normalize(in particle->Position, out tangent);
        // (y, -x) is perpendicular to the radial unit vector, so TangentialAccel pushes sideways
        // around the emit point.
        Vector2D direction = new Vector2D(tangent.Y, -tangent.X);
        tangent.X *= particle->RadialAccel;
        tangent.Y *= particle->RadialAccel;
        direction.X *= particle->TangentialAccel;
        direction.Y *= particle->TangentialAccel;
        forces.X = tangent.X + direction.X;
        forces.Y = tangent.Y + direction.Y;
      }
      forces.X += description.Gravity.X;
      forces.Y += description.Gravity.Y;
      Vector2D magnetForces;
      // The magnet pull grows linearly with the distance from the particle's absolute position
      // (EmitPosition + Position) to MagneticPoint.
      magnetForces.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
      magnetForces.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
      Vector2D.Add(in forces, in magnetForces, out forces);
      Vector2D resistances;
      // Air resistance opposes the velocity in proportion to it.
      resistances.X = -particle->Direction.X * description.AirResistance;
      resistances.Y = -particle->Direction.Y * description.AirResistance;
      Vector2D.Add(in forces, in resistances, out forces);
      particle->Direction.X += forces.X * timeInSeconds;
      particle->Direction.Y += forces.Y * timeInSeconds;
      // The exponent is the step length in whole milliseconds, truncated toward zero, e.g. 0.0165
      // s gives 16.
      float viscosityScalar = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
      particle->Direction.X *= viscosityScalar;
      particle->Direction.Y *= viscosityScalar;
      particle->Position.X += particle->Direction.X * timeInSeconds;
      particle->Position.Y += particle->Direction.Y * timeInSeconds;
      // Wind shifts the position directly and is never added to the velocity, so drag and
      // viscosity do not act on it.
      particle->Position.X += description.Wind.X * timeInSeconds;
      particle->Position.Y += description.Wind.Y * timeInSeconds;
      particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
      particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
      // The blend factor grows with age, e.g. BlendAlphaMultiplier 1 at half the lifetime gives
      // 0.5. Only RenderPosition is blended toward BlendPosition, and Position keeps integrating
      // unaffected.
      float alphaScalar = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
      Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, alphaScalar, out particle->RenderPosition);
    }
    /// <summary>
    /// Starts the next key frame segment. Returns false only when there is no frame to go to: the
    /// particle is on the last frame and loopback is off, there are fewer than two frames, or
    /// LifeTime is not positive.
    /// </summary>
    protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7848008* particle)
    {
      if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
      {
        if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
        {
          return false;
        }
        // ## go back to first frame
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0.0f;
      }
      ref KeyFrame2 last_frame = ref emitter.KeyFrames[particle->KeyFrameIndex];
      // The flags of the frame being left decide which attributes animate over the coming segment;
      // unflagged attributes get a zero delta and hold their value.
      ParticlesFlags updateFlags = last_frame.UpdateFlags;
      // ## read next key frame
      particle->KeyFrameIndex++;
      float ms, s, r, g, b, a;
      ref KeyFrame2 new_frame = ref emitter.KeyFrames[particle->KeyFrameIndex];
      // ms is one over the seconds left until the new frame starts, so each delta below reaches
      // its target exactly then: ColorA going from 1 to 0 with 0.5 s left gives DeltaColorA -2 per
      // second.
      ms = 1.0f / (new_frame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
      if ((updateFlags & ParticlesFlags.ColorR) != 0)
      {
        s = 1.0f - random.NextFloat() * 2.0f;
        r = new_frame.Color.R;
        particle->DeltaColorR = ((r + new_frame.ColorVariance.R * s) - particle->ColorR) * ms;
      }
      else
      {
        particle->DeltaColorR = 0.0f;
      }
      if ((updateFlags & ParticlesFlags.ColorG) != 0)
      {
        s = 1.0f - random.NextFloat() * 2.0f;
        g = new_frame.Color.G;
        particle->DeltaColorG = ((g + new_frame.ColorVariance.G * s) - particle->ColorG) * ms;
      }
      else
      {
        particle->DeltaColorG = 0.0f;
      }
      if ((updateFlags & ParticlesFlags.ColorB) != 0)
      {
        s = 1.0f - random.NextFloat() * 2.0f;
        b = new_frame.Color.B;
        particle->DeltaColorB = ((b + new_frame.ColorVariance.B * s) - particle->ColorB) * ms;
      }
      else
      {
        particle->DeltaColorB = 0.0f;
      }
      if ((updateFlags & ParticlesFlags.ColorA) != 0)
      {
        s = 1.0f - random.NextFloat() * 2.0f;
        a = new_frame.Color.A;
        particle->DeltaColorA = ((a + new_frame.ColorVariance.A * s) - particle->ColorA) * ms;
      }
      else
      {
        particle->DeltaColorA = 0.0f;
      }
      if ((updateFlags & ParticlesFlags.SizeX) != 0)
      {
        s = 1.0f - random.NextFloat() * 2.0f;
        particle->DeltaSizeX = ((new_frame.Size.X + new_frame.SizeVariance.X * s) - particle->SizeX) * ms;
      }
      else
      {
        particle->DeltaSizeX = 0.0f;
      }
      if ((updateFlags & ParticlesFlags.SizeY) != 0)
      {
        s = 1.0f - random.NextFloat() * 2.0f;
        particle->DeltaSizeY = ((new_frame.Size.Y + new_frame.SizeVariance.Y * s) - particle->SizeY) * ms;
      }
      else
      {
        particle->DeltaSizeY = 0.0f;
      }
      if ((updateFlags & ParticlesFlags.Rotate) != 0)
      {
        s = 1.0f - random.NextFloat() * 2.0f;
        particle->DeltaRotate = ((new_frame.Rotate + new_frame.RotateVariance * s) - particle->Rotate) * ms;
      }
      else
      {
        particle->DeltaRotate = 0.0f;
      }
      // This draw happens whether or not Frame is flagged, so the number of random draws per call
      // depends only on the other flags.
      s = 1.0f - random.NextFloat() * 2.0f;
      if ((updateFlags & ParticlesFlags.Frame) != 0)
      {
        particle->FrameSpeed = ((new_frame.Frame + new_frame.FrameVariance * s) - particle->Frame) * ms;
      }
      else
      {
        // Without the Frame flag the particle gets a fresh emitter FrameSpeed rather than one
        // aimed at the frame's value.
        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * s;
      }
      return true;
    }
  }
}
