/*
 * Advances one particle layer per frame over a pinned byte buffer read as Particle7848008 structs.
 * Update steps each live particle between keyframes and retires the ones that have ended. It then
 * spawns new particles from the layer's emitter contexts, first as an initial burst and then at a
 * fixed interval. InitParticle seeds a particle from the emitter settings and its source context,
 * NextKeyFrame sets per-second rates that carry each channel to the next keyframe's value on time,
 * ProcessLifeTime advances age and reports whether the current segment is still running, and
 * StepParticle integrates motion and effects. Each live particle keeps a context in BirthLayer
 * that is refreshed every frame, and a particle that ends hands its final state to a new context
 * in DeathLayer.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Randomized values use rv = 1 - NextFloat()*2, which lies in (-1, 1] given NextFloat in [0,
    /// 1), so base + variance*rv spreads evenly around the base; for example base 2 and variance
    /// 0.5 with NextFloat 0.25 give rv 0.5 and a result of 2.25.
    /// </summary>
    public class LayerUpdater1064814591 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle, the stride at which Update indexes layer.ParticlesData
        /// through its Particle7848008 pointer cast.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle7848008); }
        }

        /// <summary>
        /// Fills the particle from the emitter and the source context. A delta of 0 places the
        /// spawn point at the context's Position and 1 at its PrevPosition. emitter.KeyFrames needs
        /// at least one entry, since keyframe 0 supplies the starting color, size, rotation and
        /// frame. The Delta* rates are not set here, so callers follow with NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            float rv;
            Vector2D emitPosition;

            // Apply life time.
            rv = 1 - random.NextFloat()*2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance*rv;

            // We are at start of frame.
            particle->KeyFrameIndex = 0;
            // Age 0 at keyframe index 0 is the state from which NextKeyFrame advances the particle
            // to keyframe 1.
            particle->ElapsedTime = 0;

            // ---- Initialize position.

            // Emit position.
            emitPosition = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position)*delta; with Position (10, 0),
            // PrevPosition (0, 0) and delta 0.25 the particle starts at (7.5, 0), a quarter of the
            // way back along the context's last movement.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out emitPosition);
            Vector2D.Multiply(emitPosition, delta, out emitPosition);
            Vector2D.Add(emitterContext.Position, emitPosition, out particle->EmitPosition);

            // Get relative particle position.
            // Position is emitted in local space, so we should transform it to emitter space.
            emitter.Function.Function(random, emitter, out Vector2D localPosition);

            // Random value [0.0f; 1.0f)
            float s = random.NextFloat();
            // Uniform jitter in [-PositionVariance, PositionVariance) is added before the offset
            // of EmitterPosition from origin, and both stay in local space until the transform
            // below.
            localPosition.X += (s * 2.0f - 1.0f) * emitter.PositionVariance.X;
            localPosition.X += (emitter.EmitterPosition.X - origin.X);

            // Random value [0.0f; 1.0f)
            float t = random.NextFloat();
            localPosition.Y += (t * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            localPosition.Y += (emitter.EmitterPosition.Y - origin.Y);

            // Transform.
            particle->Position.X = transform.A * localPosition.X + transform.B * localPosition.Y;
            particle->Position.Y = transform.C * localPosition.X + transform.D * localPosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // ---- Initialize direction.

            // Get relative direction angle.
            // Relative direction angles are applied to emitter global direction.
            rv = 1 - random.NextFloat()*2;
            // Angle and AngleVariance are in degrees and are converted by ToRadians before CosSin
            // yields the unit direction (x, y).
            float angle = emitter.Angle + emitter.AngleVariance*rv;

            MathHelper.CosSin(MathHelper.ToRadians(angle), out float x, out float y);

            // Get relative direction.
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            // Apply speed.
            rv = 1 - random.NextFloat()*2;
            float speed = emitter.Speed + emitter.SpeedVariance*rv;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Accelerations.
            rv = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rv;
            rv = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rv;

            // Apply emitter speed inheritance.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // ---- Initialize colors.

            rv = 1 - random.NextFloat()*2;

            // 0. Initial color.
            particle->ColorR = emitter.KeyFrames[0].Color.R;

            // 1. Inherit emitter color.
            particle->ColorR = particle->ColorR*(1.0f - emitter.ColorInheritance) + emitterContext.Color.R*emitter.ColorInheritance;

            // 2. Add random spread.
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R*rv;

            // Each channel draws its own rv and mixes keyframe 0 with the context value by
            // ColorInheritance before adding variance: Color 1.0, context 0.5 and inheritance 0.5
            // give 0.75, and ColorVariance 0.2 with rv -0.5 then gives 0.65. G, B and A repeat the
            // steps used for R.
            rv = 1 - random.NextFloat()*2;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG*(1.0f - emitter.ColorInheritance) + emitterContext.Color.G*emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G*rv;

            rv = 1 - random.NextFloat()*2;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB*(1.0f - emitter.ColorInheritance) + emitterContext.Color.B*emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B*rv;

            rv = 1 - random.NextFloat()*2;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA*(1.0f - emitter.ColorInheritance) + emitterContext.Color.A*emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A*rv;

            // ---- Initialize sizes.

            rv = 1 - random.NextFloat()*2;
            // Size follows the same inheritance and variance steps as color. RenderSizeX and
            // RenderSizeY start equal to the base size because StepParticle rebuilds the render
            // size from it on every step before adding turbulence.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX*(1.0f - emitter.SizeInheritance) + emitterContext.Size.X*emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X*rv;
            particle->RenderSizeX = particle->SizeX;

            rv = 1 - random.NextFloat()*2;
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY*(1.0f - emitter.SizeInheritance) + emitterContext.Size.Y*emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y*rv;
            particle->RenderSizeY = particle->SizeY;

            // ---- Initialize rotate.

            rv = 1 - random.NextFloat()*2;

            // Rotate and Frame take keyframe 0 plus variance only, with no inheritance from the
            // context.
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance*rv;

            // ---- Initialize frame.

            rv = 1 - random.NextFloat()*2;

            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance*rv;

            // ---- Initialize frame speed.

            rv = 1 - random.NextFloat()*2;

            // FrameSpeed starts from the emitter's base rate. NextKeyFrame then replaces it,
            // either with a rate that reaches the next keyframe's frame on time or with a fresh
            // draw from the same base and variance.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance*rv;
        }

        /// <summary>
        /// Runs three passes in order: update the existing particles, emit the initial burst from
        /// each context, then emit at the EmissionRate interval. The second and third passes only
        /// append at index ParticlesCount, so particles born this frame are not revisited by the
        /// first pass until the next call.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // Time per frame in seconds.
            var timeInSeconds = frameTime*0.001f;
            var timeInSecondsRcp = 1 / timeInSeconds;

            // Pinning ParticlesData keeps the byte array in place while the raw particle pointer
            // is used for the rest of the method.
            fixed (byte* data = layer.ParticlesData)
            {
                var particle = (Particle7848008*) data;
                // BirthLayer holds one context per live particle of this layer, read at the
                // particle's own index in the first pass; DeathLayer receives a context for each
                // particle that ends.
                var currentLayer = layer.BirthLayer;
                var nextLayer = layer.DeathLayer;
                var emitter = layer.Emitter;

                // Update particles.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still inside its current keyframe segment and is
                    // integrated; false means its age reached the target keyframe's start time
                    // this frame.
                    if (ProcessLifeTime(&particle[i], emitter.KeyFrames, timeInSeconds))
                    {
                        StepParticle(emitter, &particle[i], timeInSeconds);
                    }
                    else
                    {
                        // When the segment ends, NextKeyFrame either starts the next segment or
                        // reports that the particle has no keyframe left.
                        if (NextKeyFrame(random, emitter, &particle[i]))
                        {
                            // NextKeyFrame has moved this particle on to a new segment, or looped
                            // it back to keyframe 0, so the same index is processed again against
                            // the new target time instead of being retired. This frame's time is
                            // taken back first, because ProcessLifeTime adds it again.
                            particle[i].ElapsedTime -= timeInSeconds;
                            i--;
                            continue;
                        }

                        // Remove particle from current layer.
                        currentLayer.RemoveEmitter(i);

                        // Add emitter.
                        ref var emitterContext = ref nextLayer.AddEmitter();
                        // The ended particle's last render position becomes both Position and
                        // PrevPosition, so particles emitted from the new context start at that
                        // point for any delta. Its LifeTime is copied, so the death layer's emit
                        // window is measured against the ended particle's lifetime.
                        emitterContext.Position = particle[i].RenderPosition;
                        emitterContext.PrevPosition = emitterContext.Position;
                        emitterContext.Direction = particle[i].Direction;
                        emitterContext.Color.R = particle[i].ColorR;
                        emitterContext.Color.G = particle[i].ColorG;
                        emitterContext.Color.B = particle[i].ColorB;
                        emitterContext.Color.A = particle[i].ColorA;
                        emitterContext.Size.X = particle[i].SizeX;
                        emitterContext.Size.Y = particle[i].SizeY;
                        // A new context starts with the full initial burst of the receiving
                        // layer's emitter and no carried emission time.
                        emitterContext.EmitParticleCount = nextLayer.Emitter.InitialParticleCount;
                        emitterContext.EmitCount = 0;
                        emitterContext.LifeTime = particle[i].LifeTime;
                        // With probability EmitProbability the context's clock starts at 0.
                        // Otherwise ElapsedTime is float.MinValue, which adding frame times cannot
                        // raise to a non-negative StartEmitTimePercent*LifeTime, so the only
                        // particles from it are its initial burst.
                        emitterContext.ElapsedTime = random.NextFloat() <= nextLayer.Emitter.EmitProbability
                            ? 0
                            : float.MinValue;

                        // Remove particle from list.
                        layer.ParticlesCount--;
                        // Removal moves the last particle into slot i and shrinks the count, so
                        // particle order is not kept; i-- makes the loop process the moved
                        // particle at this index next.
                        particle[i] = particle[layer.ParticlesCount];
                        i--;
                        continue;
                    }

                    // Update emitter context.
                    ref var context = ref currentLayer.EmitterContexts[i];
                    context.PrevPosition = context.Position;
                    context.Position = particle[i].RenderPosition;
                    context.Direction = particle[i].Direction;
                    context.Color.R = particle[i].ColorR;
                    context.Color.G = particle[i].ColorG;
                    context.Color.B = particle[i].ColorB;
                    context.Color.A = particle[i].ColorA;
                    context.Size.X = particle[i].SizeX;
                    context.Size.Y = particle[i].SizeY;
                }

                // Create particles.
                var emitterContexts = layer.EmitterContexts;
                // The limit is clamped to layer.Capacity so the writes to
                // particle[layer.ParticlesCount] below stay within the slots the layer reports.
                var particleLimit = (uint) emitter.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // Emit particles that was created with emitter.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // The burst ignores the context's ElapsedTime and emit window. It runs until
                    // EmitParticleCount is used up or the limit is reached, and a context stopped
                    // by the limit keeps its remaining count for later frames.
                    ref var emitterContext = ref emitterContexts[i];

                    // Initial particle emission.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // Create particle.
                        InitParticle(random, emitter, ref emitterContext, origin, transform, &particle[layer.ParticlesCount], 0);

                        // Seek for first keyframe.
                        NextKeyFrame(random, emitter, &particle[layer.ParticlesCount]);

                        // Add emitter.
                        ref var nextEmitterContext = ref currentLayer.AddEmitter();
                        // Burst particles spawn with delta 0 at the context's current Position and
                        // are not stepped this frame, so the child context gets the same point as
                        // both Position and PrevPosition.
                        nextEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
                        nextEmitterContext.PrevPosition = nextEmitterContext.Position;
                        nextEmitterContext.Direction = particle[layer.ParticlesCount].Direction;
                        nextEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
                        nextEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
                        nextEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
                        nextEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
                        nextEmitterContext.Size.X = particle[layer.ParticlesCount].SizeX;
                        nextEmitterContext.Size.Y = particle[layer.ParticlesCount].SizeY;
                        // The child context takes its burst size from currentLayer's emitter, the
                        // layer that will emit from it, not from this layer's emitter.
                        nextEmitterContext.EmitParticleCount = currentLayer.Emitter.InitialParticleCount;
                        nextEmitterContext.EmitCount = 0;
                        nextEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
                        nextEmitterContext.ElapsedTime = random.NextFloat() <= currentLayer.Emitter.EmitProbability
                            ? 0
                            : float.MinValue;

                        // Increase particles count.
                        layer.ParticlesCount++;

                        // Decrease initial particle count.
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Create particles from emitter.
                var emissionRate = emitter.EmissionRate;
                // EmissionRate is the interval in seconds between particles, not a count per
                // second, because each emitted particle uses up emissionRate of the accumulated
                // time. When it is not positive this whole pass is skipped, including the advance
                // of each context's ElapsedTime.
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        // Update elapsed time.
                        var elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        var duration = emitter.Duration;

                        // Test emit time.
                        if (duration == -1 || elapsedTime <= duration)
                        {
                            // The window is a fraction of the context's LifeTime: LifeTime 2 with
                            // StartEmitTimePercent 0.1 and EndEmitTimePercent 0.5 emits while
                            // ElapsedTime is in [0.2, 1.0).
                            var startEmitTimeInSeconds = emitter.StartEmitTimePercent*emitterContext.LifeTime;
                            var endEmitTimeInSeconds = emitter.EndEmitTimePercent*emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime >= startEmitTimeInSeconds &&
                                emitterContext.ElapsedTime < endEmitTimeInSeconds)
                            {
                                // EmitCount carries unspent time between frames. With carry 0.01,
                                // frame 0.016 and interval 0.01, deltaTime is 0.026. The first
                                // particle leaves 0.016 (delta 1, born at PrevPosition and stepped
                                // 0.016), the second leaves 0.006 (delta 0.375, stepped 0.006),
                                // and 0.006 is carried.
                                var deltaTime = emitterContext.EmitCount + timeInSeconds;

                                while (deltaTime >= emissionRate && layer.ParticlesCount < particleLimit)
                                {
                                    deltaTime -= emissionRate;

                                    // Create particle.
                                    InitParticle(random, emitter, ref emitterContext, origin, transform, &particle[layer.ParticlesCount],
                                        deltaTime*timeInSecondsRcp);
                                    // NextKeyFrame first targets keyframe 1 from age 0, then
                                    // ProcessLifeTime ages the particle by the leftover deltaTime,
                                    // the time it has existed within this frame. If that already
                                    // passes the target's start, ParticlesCount stays unchanged
                                    // and the next particle overwrites the slot.
                                    NextKeyFrame(random, emitter, &particle[layer.ParticlesCount]);

                                    // Do not add particle if he was destroyed during current tick.
                                    if (ProcessLifeTime(
                                        &particle[layer.ParticlesCount],
                                        emitter.KeyFrames,
                                        deltaTime))
                                    {
                                        // Plug in next emitter.
                                        ref var nextEmitterContext = ref currentLayer.AddEmitter();
                                        // PrevPosition is taken before StepParticle and Position
                                        // after it, so the child context's segment spans exactly
                                        // the motion this particle made since birth.
                                        nextEmitterContext.PrevPosition = particle[layer.ParticlesCount].RenderPosition;

                                        // Advance particle.
                                        StepParticle(emitter, &particle[layer.ParticlesCount], deltaTime);

                                        nextEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
                                        nextEmitterContext.Direction =
                                            particle[layer.ParticlesCount].Direction;
                                        nextEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
                                        nextEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
                                        nextEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
                                        nextEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
                                        nextEmitterContext.Size.X = particle[layer.ParticlesCount].SizeX;
                                        nextEmitterContext.Size.Y = particle[layer.ParticlesCount].SizeY;
                                        nextEmitterContext.EmitParticleCount =
                                            currentLayer.Emitter.InitialParticleCount;
                                        // EmitCount starts at deltaTime - timeInSeconds, for
                                        // example 0.006 - 0.016 = -0.010. After the child context
                                        // is next advanced by a frame of the same length, its
                                        // accumulated time then equals the 0.006 s the particle
                                        // has existed.
                                        nextEmitterContext.EmitCount = deltaTime - timeInSeconds;
                                        nextEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
                                        nextEmitterContext.ElapsedTime =
                                            random.NextFloat() <= currentLayer.Emitter.EmitProbability
                                                ? 0
                                                : float.MinValue;

                                        // Increase particles count.
                                        layer.ParticlesCount++;
                                    }
                                }

                                // If the particle limit stopped the loop, whole intervals are
                                // dropped so the backlog does not grow while the layer is full:
                                // 0.035 with interval 0.01 becomes 0.005.
                                if (deltaTime >= emissionRate)
                                {
                                    deltaTime %= emissionRate;
                                }

                                emitterContext.EmitCount = deltaTime;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe being approached, so this compares age with that
        /// keyframe's start time: LifeTime 2 and StartTimePercent 0.5 keep the result true until
        /// ElapsedTime reaches 1.0. The age is advanced even when the result is false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Update life time.
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent*particle->LifeTime;
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds with explicit Euler steps. The per-second
        /// rates from NextKeyFrame move color, size, rotation and frame. Forces build an
        /// acceleration that updates Direction before Direction moves Position. The render position
        /// and size are then derived from these base values plus blend and turbulence.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
        {
            // Update color.
            particle->ColorR += particle->DeltaColorR*timeInSeconds;
            particle->ColorG += particle->DeltaColorG*timeInSeconds;
            particle->ColorB += particle->DeltaColorB*timeInSeconds;
            particle->ColorA += particle->DeltaColorA*timeInSeconds;

            // Update size.
            particle->SizeX += particle->DeltaSizeX*timeInSeconds;
            // RenderSize is reset from Size on each step, so the turbulence change added below
            // does not build up across frames.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY*timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            // Update rotation.
            particle->Rotate += particle->DeltaRotate*timeInSeconds;

            // Update frame.
            particle->Frame += timeInSeconds*particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            Vector2D magneticForce, airResistance;

            // Update acceleration.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                // Radial acceleration points along Position, away from the emit point, and
                // tangential acceleration is its perpendicular (Y, -X). Both are skipped when the
                // particle sits exactly on the emit point, where there is no direction to
                // normalize.
                Vector2D.Normalize(particle->Position, out Vector2D radialAcceleration);
                var tangentialAcceleration = new Vector2D(radialAcceleration.Y, -radialAcceleration.X);

                radialAcceleration.X *= particle->RadialAccel;
                radialAcceleration.Y *= particle->RadialAccel;
                tangentialAcceleration.X *= particle->TangentialAccel;
                tangentialAcceleration.Y *= particle->TangentialAccel;

                acceleration.X = radialAcceleration.X + tangentialAcceleration.X;
                acceleration.Y = radialAcceleration.Y + tangentialAcceleration.Y;
            }

            // Gravity is added on every step, whether or not the radial branch ran.
            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;

            // Update magnetic.
            magneticForce.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X)*description.MagneticForce;
            magneticForce.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y)*description.MagneticForce;
            
            Vector2D.Add(acceleration, magneticForce, out acceleration);

            // Apply air resistance.
            airResistance.X = -particle->Direction.X*description.AirResistance;
            airResistance.Y = -particle->Direction.Y*description.AirResistance;

            Vector2D.Add(acceleration, airResistance, out acceleration);

            // Apply acceleration.
            particle->Direction.X += acceleration.X*timeInSeconds;
            particle->Direction.Y += acceleration.Y*timeInSeconds;

            // Apply viscosity.
            var viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds*1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            // Apply direction.
            particle->Position.X += particle->Direction.X*timeInSeconds;
            particle->Position.Y += particle->Direction.Y*timeInSeconds;

            // Apply wind.
            particle->Position.X += description.Wind.X*timeInSeconds;
            particle->Position.Y += description.Wind.Y*timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition + Position on every step, so the blend
            // and turbulence offsets applied after this affect only this step's output.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Apply blend.
            var blendAlpha = particle->ElapsedTime/particle->LifeTime*description.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, description.BlendPosition, blendAlpha, out particle->RenderPosition);

            // Apply turbulence.
            var xTile = (particle->RenderPosition.X - description.TurbulenceArea.X)/description.TurbulenceArea.Width;
            var yTile = (particle->RenderPosition.Y - description.TurbulenceArea.Y)/description.TurbulenceArea.Height;

            if (xTile >= 0 && yTile >= 0 && xTile < 1 && yTile < 1)
            {
                // fadeIn ramps from 0 to 1 over TurbulenceFadeInTime seconds of age and is capped
                // at 1.
                var fadeIn = particle->ElapsedTime/description.TurbulenceFadeInTime;

                if (fadeIn > 1)
                    fadeIn = 1;

                // TurbulenceMapImage holds the address of a byte map indexed as column +
                // row*TurbulenceMapImageSize.Width.
                var image = (byte*) (void*) (System.IntPtr) description.TurbulenceMapImage;
                float s = image[(int) (xTile*description.TurbulenceMapImageSize.Width) +
                              (int) (yTile*description.TurbulenceMapImageSize.Height)*
                              description.TurbulenceMapImageSize.Width];

                float t = image[(int) (yTile*description.TurbulenceMapImageSize.Width) +
                              (int) (xTile*description.TurbulenceMapImageSize.Height)*
                              description.TurbulenceMapImageSize.Width];

                // Samples in 0..255 are scaled to [0, 1] and then remapped to [-1, 1], so byte 191
                // gives about 0.498; xTile and yTile are reused to hold the signed samples.
                s *= 1.0f/255;
                t *= 1.0f/255;

                xTile = s*2 - 1;
                yTile = t*2 - 1;

                // The position offset is the signed sample pair times TurbulenceAffectPosition and
                // fadeIn.
                Vector2D.Multiply(new Vector2D(xTile, yTile), description.TurbulenceAffectPosition*fadeIn, out var position);
                Vector2D.Add(particle->RenderPosition, position, out particle->RenderPosition);

                // The same signed samples change the render size, and each render dimension is
                // clamped at zero so it never goes negative.
                var size = description.TurbulenceAffectSize*fadeIn;
                var width = s*2 - 1;
                width *= size;

                particle->RenderSizeX += width;
                if (particle->RenderSizeX < 0)
                    particle->RenderSizeX = 0;

                var height = t*2 - 1;
                height *= size;

                particle->RenderSizeY += height;
                if (particle->RenderSizeY < 0)
                    particle->RenderSizeY = 0;
            }
        }

        /// <summary>
        /// Moves a particle to its next keyframe segment and sets per-second rates that reach the
        /// target values exactly at the target's start time; it returns false only when the
        /// particle has no segment left. The UpdateFlags of the keyframe being left, read before
        /// KeyFrameIndex is incremented, decide which channels change. A channel without its flag
        /// gets rate 0 and holds its value.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7848008* particle)
        {
            // At the last keyframe there is no further target. The particle ends unless Loopback
            // restarts it at keyframe 0 with ElapsedTime 0, which also restarts the blend in
            // StepParticle. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref var currentKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            ParticlesFlags flags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            ref var nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // rcpDeltaTime is one over the seconds left until the target: StartTimePercent 0.5 of
            // LifeTime 2 with ElapsedTime 0.2 gives 1/0.8 = 1.25. Alpha going from 1 to 0 then
            // gets DeltaColorA -1.25 per second and reaches 0 after 0.8 s.
            var rcpDeltaTime = 1/(nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Update colors.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                // Each flagged channel draws its own rv, so its variance is picked once per
                // segment as part of the target value.
                var rv = 1 - random.NextFloat() * 2;

                var colorR = nextKeyFrame.Color.R;
                particle->DeltaColorR = (colorR + nextKeyFrame.ColorVariance.R*rv - particle->ColorR)*rcpDeltaTime;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                var rv = 1 - random.NextFloat() * 2;

                var colorG = nextKeyFrame.Color.G;
                particle->DeltaColorG = (colorG + nextKeyFrame.ColorVariance.G*rv - particle->ColorG)*rcpDeltaTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                var rv = 1 - random.NextFloat() * 2;

                var colorB = nextKeyFrame.Color.B;
                particle->DeltaColorB = (colorB + nextKeyFrame.ColorVariance.B*rv - particle->ColorB)*rcpDeltaTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                var rv = 1 - random.NextFloat() * 2;

                var colorA = nextKeyFrame.Color.A;
                particle->DeltaColorA = (colorA + nextKeyFrame.ColorVariance.A*rv - particle->ColorA)*rcpDeltaTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            // Update size.
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var rv = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X*rv - particle->SizeX)*rcpDeltaTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                var rv = 1 - random.NextFloat() * 2;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y*rv - particle->SizeY)*rcpDeltaTime;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            // Update rotation.
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                var rv = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * rv - particle->Rotate)*rcpDeltaTime;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // Update frame.
            var tv = 1 - random.NextFloat()*2;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed is set so Frame reaches the target frame plus
                // variance at the target time, since StepParticle advances Frame by FrameSpeed.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance*tv - particle->Frame)*rcpDeltaTime;
            }
            else
            {
                // Without the flag the segment gets a fresh random FrameSpeed from the emitter,
                // which replaces any rate set for the previous segment.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance*tv;
            }

            return true;
        }
    }
}
