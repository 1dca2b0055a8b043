/*
 * Creates, ages and moves the particles of one layer, kept as packed Particle16236616 records in
 * the layer's byte buffer. Update runs once per frame: it advances every live particle, retires
 * those past their last keyframe, then spawns burst and rate-driven particles up to the particle
 * limit. InitParticle rolls a particle's starting values from the emitter and keyframe 0.
 * NextKeyFrame turns the gap to the next keyframe into per-second deltas, ProcessLifeTime reports
 * whether that keyframe's start time has been reached, and StepParticle applies the deltas and the
 * physics. Every new particle goes through InitParticle and then NextKeyFrame before any step,
 * because only NextKeyFrame sets the deltas and FrameSpeed that stepping reads.
 */
namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// The class has no fields, so all state lives in the Layer, its particle buffer and its
    /// emitter contexts, which are passed into each call.
    /// </summary>
    public class LayerUpdater2146944492 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads layer.ParticlesData as an array of
        /// records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);
        /// <summary>
        /// Writes every starting field of one particle except the per-second deltas. Delta here is
        /// a fraction between the emitter's current and previous position, not a time step: 0
        /// spawns at the current position and 1 at the previous one.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D
                v2 = default,
                v3;

            ref Emitter
                emitter = ref layer.Emitter;

            // life time
            {
                // Maps NextFloat's value r to 1 - 2r, so r = 0.25 gives 0.5 and r = 0.75 gives
                // -0.5. Every later "v0 + variance * rnd" in this class uses the same mapping.
                float
                    rndValue = 1.0f - random.NextFloat() * 2.0f;

                // v = v0 + rnd(-1, 1) * variance
                particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rndValue;
            }

            // reset key frame
            particle->KeyFrameIndex = 0;
            // Index 0 marks the particle as sitting on keyframe 0; NextKeyFrame, called right
            // after this method, moves it to keyframe 1 and aims the deltas at it.
            particle->ElapsedTime = 0.0f;

            {
                Vector2D
                    emitPosDelta = default;

                // EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,
                // 0), PrevPosition (0, 0) and delta 0.25 it is (7.5, 0), so particles emitted
                // during one frame spread along the emitter's path.
                Vector2D.Subtract(
                    in emitterContext.PrevPosition,
                    in emitterContext.Position,
                    out emitPosDelta);

                Vector2D.Multiply(
                    in emitPosDelta,
                    delta,
                    out emitPosDelta);

                Vector2D.Add(
                    in emitterContext.Position,
                    in emitPosDelta,
                    out particle->EmitPosition);
            }

            // position
            {
                // get position from emitter posFunc
                layer.EmitterFunction.Emit(
                    random,
                    layer.EmitterFunctionParameters,
                    out v3);

                // translate
                v2.X = random.NextFloat();
                // v2 keeps the raw random values in X and Y. They are reused below to choose the
                // color-mask pixel, so where a particle falls inside the variance box decides
                // which mask pixel tints it.
                v3.X += (v2.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
                // The offset is made relative to origin before the matrix is applied. It stays
                // relative to EmitPosition, which this method never transforms.
                v3.X += emitter.EmitterPosition.X - origin.X;

                v2.Y = random.NextFloat();
                v3.Y += (v2.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
                v3.Y += emitter.EmitterPosition.Y - origin.Y;

                // scale, rotate
                particle->Position.X = transform.A * v3.X + transform.B * v3.Y;
                particle->Position.Y = transform.C * v3.X + transform.D * v3.Y;

                // RenderPosition is set here because burst particles are not stepped in the frame
                // they spawn and must still draw at a valid place.
                particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            }

            // direction
            {
                // get direction origin
                v3.X += emitter.DirectionOrigin.X;
                // v3 is still the untransformed spawn offset, so the direction points from the
                // negated DirectionOrigin through the spawn point. With DirectionOrigin at zero,
                // particles head straight out from the emitter.
                v3.Y += emitter.DirectionOrigin.Y;

                // normalize
                if (v3.X != 0.0f || v3.Y != 0.0f)
                {
                    // A zero vector is left as it is. The particle then gets no directional speed
                    // and moves only by inheritance and forces.
                    Vector2D.Normalize(in v3, out v3);
                }

                // scale, rotate
                particle->Direction.X = transform.A * v3.X + transform.B * v3.Y;
                particle->Direction.Y = transform.C * v3.X + transform.D * v3.Y;

                // speed variance
                {
                    // Speed scales the unit direction, so a speed of 100 with variance 20 gives a
                    // start speed between 80 and 120 along the transformed direction.
                    float
                        rndValue = 1.0f - random.NextFloat() * 2.0f,
                        speed = emitter.Speed + emitter.SpeedVariance * rndValue;

                    particle->Direction.X *= speed;
                    particle->Direction.Y *= speed;
                }
            }

            // accel
            {
                // radial accel variance
                {
                    float
                        rndValue = 1.0f - random.NextFloat() * 2.0f;

                    // v = v0 + rnd(-1, 1) * variance
                    particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rndValue;
                }

                // tangential accel variance
                {
                    float
                        rndValue = 1.0f - random.NextFloat() * 2.0f;

                    // v = v0 + rnd(-1, 1) * variance
                    particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rndValue;
                }
            }

            // emitter speed inheritance
            {
                // The inherited emitter velocity is added after the speed and without the
                // transform matrix, so it is not rotated or scaled with the particle's own
                // direction.
                particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
                particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            }

            // color mask & inheritance
            {
                // Mask coordinates come from the same random values as the position variance. On a
                // 64-pixel-wide mask, v2.X = 0.5 gives (int)(0.5 * 63) = 31.
                int
                    maskPixelX = (int)(v2.X * (emitter.ColorMaskImageSize.Width - 1)),
                    maskPixelY = (int)(v2.Y * (emitter.ColorMaskImageSize.Height - 1));

                uint*
                    colorMaskPixel = (uint*)emitter.ColorMaskImage;

                // Row-major lookup: the pixel lies maskPixelY rows of Width pixels in, plus
                // maskPixelX.
                colorMaskPixel += maskPixelX + maskPixelY * emitter.ColorMaskImageSize.Width;

                Color
                    mask;

                // Each mask pixel is read as one 32-bit ARGB value; its channels are then scaled
                // from 0..255 to 0..1.
                mask.Argb = *colorMaskPixel;

                const float
                    _inv255 = 1.0f / 255.0f;

                ColorF
                    cm;

                cm.R = mask.R * _inv255;
                cm.G = mask.G * _inv255;
                cm.B = mask.B * _inv255;
                cm.A = mask.A * _inv255;

                {
                    float rndValue = 1.0f - random.NextFloat() * 2.0f;

                    // Red starts as keyframe 0's color times the mask and is blended with the
                    // emitter's color by ColorInheritance. With color 1.0, mask 0.8, emitter red
                    // 0.4 and inheritance 0.25, that gives 0.8 * 0.75 + 0.4 * 0.25 = 0.7. Variance
                    // is added last, so the mask never scales it.
                    particle->ColorR = layer.KeyFrames[0].Color.R;
                    // The mask factor is stored so that NextKeyFrame can tint later keyframe
                    // targets with the same pixel.
                    particle->ColorMaskR = cm.R;

                    particle->ColorR *= cm.R;

                    particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
                    particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rndValue;
                }

                {
                    float rndValue = 1.0f - random.NextFloat() * 2.0f;

                    // Green, blue and alpha follow the same steps as red. Each draws its own
                    // random value, in the order R, G, B, A.
                    particle->ColorG = layer.KeyFrames[0].Color.G;
                    particle->ColorMaskG = cm.G;

                    particle->ColorG *= cm.G;

                    particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
                    particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rndValue;
                }

                {
                    float rndValue = 1.0f - random.NextFloat() * 2.0f;

                    particle->ColorB = layer.KeyFrames[0].Color.B;
                    particle->ColorMaskB = cm.B;

                    particle->ColorB *= cm.B;

                    particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
                    particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rndValue;
                }

                {
                    float rndValue = 1.0f - random.NextFloat() * 2.0f;

                    particle->ColorA = layer.KeyFrames[0].Color.A;
                    particle->ColorMaskA = cm.A;

                    particle->ColorA *= cm.A;

                    particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
                    particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rndValue;
                }
            }

            // size & inheritance
            {
                {
                    float rndValue = 1.0f - random.NextFloat() * 2.0f;

                    particle->SizeX = layer.KeyFrames[0].Size.X;

                    // Size inherits from the emitter context the same way color does, but no mask
                    // applies to it.
                    particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
                    particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rndValue;
                    // RenderSize starts equal to Size; StepParticle later rebuilds it from Size
                    // and adds turbulence.
                    particle->RenderSizeX = particle->SizeX;
                }

                {
                    float rndValue = 1.0f - random.NextFloat() * 2.0f;

                    particle->SizeY = layer.KeyFrames[0].Size.Y;

                    particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
                    particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rndValue;
                    particle->RenderSizeY = particle->SizeY;
                }
            }

            // rotate
            {
                float rndValue = 1.0f - random.NextFloat() * 2.0f;

                // Rotation and frame come from keyframe 0 with their own variances, like the color
                // channels.
                particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rndValue;
            }

            // frame
            {
                float rndValue = 1.0f - random.NextFloat() * 2.0f;

                particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rndValue;
            }

            // frame speed
            {
                float rndValue = 1.0f - random.NextFloat() * 2.0f;

                // NextKeyFrame, which both emit paths call right after this method, sets
                // FrameSpeed again, either from the next keyframe's frame or by a fresh roll of
                // the emitter's FrameSpeed.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rndValue;
            }
        }
        /// <summary>
        /// Advances one layer by frameTime. Live particles are stepped first, then new ones are
        /// emitted into the free tail of the buffer, so the new particles are not stepped twice in
        /// this frame.
        /// </summary>
        public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001 into the seconds that the timeInSeconds parameters
            // take. ipf turns a leftover time within this frame into the fraction InitParticle
            // uses for interpolation.
            float
                delta = frameTime * 0.001f,
                ipf = 1.0f / delta;

            // The layer's total elapsed time drives only how fast the turbulence field drifts.
            layer.ElapsedTime += delta;

            // Pinning the buffer keeps every particle pointer used below valid until the block
            // ends.
            fixed (byte* bytes = layer.ParticlesData)
            {
                Particle16236616*
                    particles = (Particle16236616*)bytes;

                // One physics context on the stack is shared by every particle in this call. It
                // holds the scaled gravity and wind and the layer time.
                PhysicsEnvironmentContext*
                    pec = stackalloc PhysicsEnvironmentContext[1];

                pec->ElapsedTime = layer.ElapsedTime;

                // transform wind & gravity
                TransformPhysicsParameters(
                    layer.PhysicsEnvironment,
                    scale,
                    pec);

                // stepping
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle has not yet reached its current keyframe's start
                    // time and simply moves on. False means it must advance to its next keyframe
                    // or die.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        // stepping
                        StepParticle(
                            layer.PhysicsEnvironment,
                            pec,
                            &particles[i],
                            delta);
                    }
                    else
                    {
                        // next key frame
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // remove dead
                            layer.ParticlesCount--;
                            // The last live particle is copied into the freed slot, so removal
                            // costs one copy but the buffer order changes.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= delta;
                        }

                        // Revisit index i: it now holds either the moved-in particle or the same
                        // particle on its new key frame. The revisit adds no time because delta
                        // was taken back above before ProcessLifeTime adds it again, so ElapsedTime
                        // advances once in that frame.
                        i--;
                    }
                }

                // prepare emitter function
                layer.EmitterFunction.Prepare(
                    layer.EmitterFunctionParameters);

                // emit
                EmitterContext[] emitters = layer.EmitterContexts;
                // The environment limit is clamped to the layer capacity, so writes at particles +
                // ParticlesCount never pass Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // particle limit
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // burst emitters
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Burst counts are spent until they reach zero or the limit is hit. What is
                    // left stays in EmitParticleCount and is emitted in later frames once space
                    // frees up.
                    ref EmitterContext
                        emitterContext = ref emitters[i];

                    // burst emitter instance
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(
                            random,
                            layer,
                            ref emitterContext,
                            origin,
                            transform,
                            particles + layer.ParticlesCount,
                            0.0f);

                        // Burst particles spawn at the emitter's current position (fraction 0) and
                        // are aimed at their next keyframe, but they are neither aged nor stepped
                        // this frame.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                var environment = layer.EmitterEnvironment;
                float emitRate = environment.EmissionRate;

                // EmissionRate is used as the seconds between particles. A value of 0.01 means one
                // particle every 10 ms, and any value of zero or below turns off timed emission.
                if (emitRate > 0.0f)
                {

                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext
                            emitterContext = ref emitters[i];

                        // Each context's clock advances even when its window is closed, so the
                        // duration and emit-window checks follow the context's own age.
                        float
                            egElapsedTime = (emitterContext.ElapsedTime += delta);
                        // A context that failed its probability roll never emits over time.
                        if (egElapsedTime < 0) continue;

                        // A Duration of -1 means emit forever; any other value stops emission once
                        // the context is older than Duration seconds.
                        const float
                            DURATION_INFINITE = -1f;

                        // check duration
                        if (environment.Duration == DURATION_INFINITE || egElapsedTime <= environment.Duration)
                        {
                            // emit time
                            if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                            {
                                // The window is a fraction of the context's LifeTime. With start
                                // 0.2, end 0.8 and LifeTime 5, emission runs only between 1 s and
                                // 4 s. A skipped frame leaves EmitCount unchanged.
                                float
                                    startTime = environment.StartEmitTimePercent * emitterContext.LifeTime,
                                    endTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries the leftover time from earlier frames. The
                            // particle count is whole rate intervals of the saved time plus this
                            // frame's delta.
                            float
                                emitTime = emitterContext.EmitCount + delta;

                            // With EmitCount 0.010, delta 0.016 and rate 0.010, emitTime is 0.026,
                            // so two particles spawn. The first keeps 0.016 of age and the second
                            // 0.006, and 0.006 is saved for the next frame.
                            while (emitTime >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                emitTime -= emitRate;

                                // The leftover time becomes an interpolation fraction: 0.016 /
                                // 0.016 = 1 puts the oldest particle at the previous position, and
                                // 0.006 / 0.016 = 0.375 puts the next one closer to the current
                                // position.
                                InitParticle(
                                    random,
                                    layer,
                                    ref emitterContext,
                                    origin,
                                    transform,
                                    particles + layer.ParticlesCount,
                                    emitTime * ipf);

                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // stepping
                                    StepParticle(
                                        layer.PhysicsEnvironment,
                                        pec,
                                        particles + layer.ParticlesCount,
                                        emitTime);

                                    layer.ParticlesCount++;
                                }
                            }

                            // residual emit time
                            if (emitTime >= emitRate)
                            {
                                // This applies only when the limit stopped the loop. Whole
                                // intervals that could not be emitted are dropped, so 0.035 at
                                // rate 0.01 becomes 0.005, and a full buffer does not build up a
                                // backlog.
                                emitTime %= emitRate;
                            }

                            // The leftover time is saved on the context for the next frame.
                            emitterContext.EmitCount = emitTime;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds time to the particle's age and returns whether it is still before its current
        /// keyframe's start. With LifeTime 2 and StartTimePercent 0.5, it returns true until
        /// ElapsedTime reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Scales gravity and wind by the layer scale once per Update, so StepParticle reads them
        /// already scaled for every particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
            in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            // transform wind & gravity
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Moves one particle forward by timeInSeconds. Physics changes only Position and
        /// Direction; blend, bezier and turbulence are applied to RenderPosition alone, which is
        /// rebuilt from EmitPosition + Position each step, so those effects never build up over
        /// frames.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle16236616* particle,
            float timeInSeconds)
        {
            // color
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // Color, size, rotation and frame change linearly by the deltas NextKeyFrame set, so
            // they reach the next keyframe's values at its start time.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSize is reset from Size here, so the turbulence size offset added below never
            // carries into the next step.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            // rotate
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            // frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // accel
            Vector2D
                accel = Vector2D.Zero,
                radialAccel,
                forceTemp;

            // Radial and tangential forces need a direction away from the emit point. At exactly
            // zero offset they are skipped rather than normalizing a zero vector.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D
                    norPos = default,
                    tangPos;

                // radial accel
                Vector2D.Normalize(in particle->Position, out norPos);

                // tangential accel
                tangPos = new Vector2D(norPos.Y, -norPos.X);

                // The tangent (y, -x) is the radial unit vector turned a quarter turn. A positive
                // RadialAccel pushes outward, and TangentialAccel swirls the particle around its
                // emit point.
                norPos.X *= particle->RadialAccel;
                norPos.Y *= particle->RadialAccel;

                tangPos.X *= particle->TangentialAccel;
                tangPos.Y *= particle->TangentialAccel;

                accel.X = norPos.X + tangPos.X;
                accel.Y = norPos.Y + tangPos.Y;
            }

            // gravity
            {
                // Gravity is scaled per layer in TransformPhysicsParameters, not per particle.
                accel.X += context->Gravity.X;
                accel.Y += context->Gravity.Y;
            }

            // magnetic
            {
                // The pull points from the particle's absolute position (EmitPosition + Position)
                // to MagneticPoint and grows with distance: at 10 units with force 2 it is 20.
                radialAccel.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
                radialAccel.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

                Vector2D.Add(in accel, in radialAccel, out accel);
            }

            // air res
            {
                // Drag is opposite to and proportional to the velocity, so a particle's speed
                // decays toward the speed set by the other forces.
                forceTemp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
                forceTemp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

                Vector2D.Add(in accel, in forceTemp, out accel);
            }

            // new direction
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            // new position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            // Position uses the velocity already updated by this step's acceleration, so
            // acceleration affects position in the same step.
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind moves the position directly instead of adding to velocity, so it gives a steady
            // drift that drag does not slow.
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // transform
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            // From here on only RenderPosition changes.
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // blend position
            {
                // The blend weight grows with the particle's age. With BlendAlphaMultiplier 1 it
                // goes from 0 at birth to 1 at the end of LifeTime.
                float
                    time = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

                Vector2D.Mix(
                    in particle->RenderPosition,
                    in physicsEnvironment.BlendPosition,
                    time,
                    out particle->RenderPosition);
            }

            // cubic bezier curve
            {
                // The curve is evaluated at the normalized age and added as an offset, so the
                // whole particle path follows the curve's shape over its life.
                float
                    time = particle->ElapsedTime / particle->LifeTime;

                Vector2D
                    bezier = default;

                Vector2D.CubicBezierInterpolation(
                    in physicsEnvironment.StartPoint,
                    in physicsEnvironment.CPoint1,
                    in physicsEnvironment.CPoint2,
                    in physicsEnvironment.EndPoint,
                    time,
                    out bezier);

                Vector2D.Add(in particle->RenderPosition, in bezier, out particle->RenderPosition);
            }

            // turbulence
            {
                // Sampling coordinates are the render position shifted by the evolution vector
                // times layer time, so the noise field drifts over time, then truncated to whole
                // pixels.
                int
                    offsetX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime),
                    offsetY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

                // absolute coord
                offsetX = offsetX < 0 ? -offsetX : offsetX;
                // Negative coordinates are mirrored to positive ones, so the field is symmetric
                // about zero.
                offsetY = offsetY < 0 ? -offsetY : offsetY;

                //count of maps
                int
                    mapCountX = offsetX / physicsEnvironment.TurbulenceMapImageSize.Width,
                    mapCountY = offsetY / physicsEnvironment.TurbulenceMapImageSize.Height;

                // pixel coordinate
                offsetX -= mapCountX * physicsEnvironment.TurbulenceMapImageSize.Width;
                offsetY -= mapCountY * physicsEnvironment.TurbulenceMapImageSize.Height;

                // wrap
                offsetX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (offsetX << 1)) & -(mapCountX & 0x1);
                // On odd tiles the coordinate is mirrored: -(count & 1) is all bits set for odd
                // tiles and zero for even ones. With Width 64 and offset 70: count 1, remainder 6,
                // giving 6 + (63 - 12) = 57 = 63 - 6, so neighbouring tiles meet without a seam.
                offsetY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (offsetY << 1)) & -(mapCountY & 0x1);

                // fade in
                float
                    turbulenceFade = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

                // normalize
                if (turbulenceFade > 1.0f)
                {
                    // Turbulence fades in linearly and stays at full strength once the particle is
                    // older than TurbulenceFadeInTime.
                    turbulenceFade = 1.0f;
                }

                // get noise value
                byte*
                    turbulenceImage = (byte*)physicsEnvironment.TurbulenceMapImage;

                Vector2D
                    turbulenceNoise,
                    turbulenceVector = default;

                // Both components come from the same single-byte-per-pixel map. Y is read from the
                // vertically flipped row, so the two axes get different noise.
                turbulenceNoise.X = *(turbulenceImage + offsetX + offsetY * physicsEnvironment.TurbulenceMapImageSize.Width);
                turbulenceNoise.Y = *(turbulenceImage + offsetX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - offsetY) * physicsEnvironment.TurbulenceMapImageSize.Width);

                // Bytes 0..255 are mapped to about -1..1: 0 gives -1, 127.5 would give 0 and 255
                // gives 1.
                Vector2D.Multiply(in turbulenceNoise, 1.0f / 127.5f, out turbulenceNoise);
                Vector2D.Subtract(in turbulenceNoise, 1.0f, out turbulenceNoise);

                // The same noise moves the position by TurbulenceAffectPosition and changes the
                // size by TurbulenceAffectSize, both scaled by the fade-in.
                Vector2D.Multiply(in turbulenceNoise, physicsEnvironment.TurbulenceAffectPosition * turbulenceFade, out turbulenceVector);

                // affect position
                Vector2D.Add(in particle->RenderPosition, in turbulenceVector, out particle->RenderPosition);

                // affect size
                float
                    turbulenceSizeScale = physicsEnvironment.TurbulenceAffectSize * turbulenceFade;

                // Render sizes are clamped at zero so negative noise never gives a negative draw
                // size.
                particle->RenderSizeX += turbulenceNoise.X * turbulenceSizeScale;

                if (particle->RenderSizeX < 0.0f)
                {
                    particle->RenderSizeX = 0.0f;
                }

                particle->RenderSizeY += turbulenceNoise.Y * turbulenceSizeScale;

                if (particle->RenderSizeY < 0.0f)
                {
                    particle->RenderSizeY = 0.0f;
                }
            }
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets the per-second deltas that take each
        /// flagged value there. It returns false only when the particle is on the last keyframe and
        /// cannot loop back, and callers treat that as death.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // last
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // loopback
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    // Looping needs Loopback, at least two keyframes and a positive LifeTime.
                    // Otherwise the particle ends.
                    return false;
                }

                // On loopback the age restarts at 0 and the particle heads again from keyframe 0
                // to keyframe 1, keeping its current values as the new start.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2
                current = ref keyframes[particle->KeyFrameIndex];

            // The flags of the keyframe being left decide which values change on the way to the
            // next one.
            ParticlesFlags
                flags = current.UpdateFlags;

            // After the increment, KeyFrameIndex names the target keyframe, and ProcessLifeTime
            // compares the age against that keyframe's start.
            particle->KeyFrameIndex++;

            // start - end calc time
            float
                lifeTimeInv;

            // next key frame
            ref KeyFrame2
                next = ref keyframes[particle->KeyFrameIndex];

            // going to next keyframe
            lifeTimeInv = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // lifeTimeInv is 1 / seconds left until the next keyframe starts. With LifeTime 2,
            // next start 0.5 and age 0 that is 1 / 1.0. Alpha going from 1 to 0 then gets a delta
            // of -1 per second.
            float rndValue;
            float initValue;
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rndValue = 1.0f - random.NextFloat() * 2.0f;
                // Color targets are tinted by the mask stored at spawn, so the tint holds across
                // keyframes. Variance is added on top unmasked.
                initValue = next.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (initValue + next.ColorVariance.R * rndValue - particle->ColorR) * lifeTimeInv;
            }
            else
            {
                // An unflagged channel gets a zero delta and keeps its current value until a later
                // keyframe flags it.
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rndValue = 1.0f - random.NextFloat() * 2.0f;
                initValue = next.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (initValue + next.ColorVariance.G * rndValue - particle->ColorG) * lifeTimeInv;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rndValue = 1.0f - random.NextFloat() * 2.0f;
                initValue = next.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (initValue + next.ColorVariance.B * rndValue - particle->ColorB) * lifeTimeInv;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rndValue = 1.0f - random.NextFloat() * 2.0f;
                initValue = next.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (initValue + next.ColorVariance.A * rndValue - particle->ColorA) * lifeTimeInv;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rndValue = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * rndValue - particle->SizeX) * lifeTimeInv;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                rndValue = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (next.Size.Y + next.SizeVariance.Y * rndValue - particle->SizeY) * lifeTimeInv;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rndValue = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (next.Rotate + next.RotateVariance * rndValue - particle->Rotate) * lifeTimeInv;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // frame speed
            rndValue = 1.0f - random.NextFloat() * 2.0f;
            // The frame roll is drawn whether the flag is set or not. With the flag set,
            // FrameSpeed is chosen so that Frame reaches the target frame at the next keyframe;
            // otherwise the emitter's frame speed is rolled again.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (next.Frame + next.FrameVariance * rndValue - particle->Frame) * lifeTimeInv;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rndValue;
            }

            // The particle continues toward the new target keyframe.
            return true;
        }
    }
}
