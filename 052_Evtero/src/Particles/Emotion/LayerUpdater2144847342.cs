/*
 * Runs one particle layer for a frame and spawns new particles into it. Update first ages each
 * live particle: StepParticle advances it while its current keyframe segment is unfinished.
 * Otherwise NextKeyFrame sets per-second deltas toward the following keyframe, or the particle's
 * state is handed to the death layer as a new emitter context and the particle is swap-removed.
 * Update then creates particles from each emitter context's pending burst count and from the
 * emission-rate accumulator, always calling InitParticle before NextKeyFrame, because NextKeyFrame
 * builds its deltas from the initial color, size, rotate and frame. Particles are packed records
 * in the layer's byte buffer, and ParticlesCount marks the live prefix.
 */
namespace Evtero.Particles.Emotion
{
    using System.Runtime.CompilerServices;
    using Evtero;
    using Evtero.Utils;

    /// <summary>
    /// All methods work on raw Particle14139464 pointers into the pinned layer buffer, so none of
    /// them may keep a pointer past the Update call that supplied it.
    /// </summary>
    public unsafe class LayerUpdater2144847342 : LayerUpdater
    {
		/// <summary>
		/// Update reinterprets layer.ParticlesData as an array of this struct, so the buffer's
		/// layout depends on this size.
		/// </summary>
		public override int ParticleSize => sizeof(Particle14139464);

		/// <summary>
        /// Initializes a particle instance.
        /// </summary>
        /// <param name="random">The random engine.</param>
        /// <param name="layer">This layer instance.</param>
        /// <param name="emitterContext">The current emitter context instance.</param>
        /// <param name="origin">The origin point.</param>
        /// <param name="transform">The transformation matrix.</param>
        /// <param name="particle">The particle instance.</param>
        /// <param name="delta">The interpolation factor between the current and the previous emitter position.</param>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            // Each variance is applied as base + variance * c with c = 1 - 2r. For r = 0.25, c =
            // 0.5, so a LifeTime of 2 with variance 1 gives 2.5.
            float intervalCoffe = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * intervalCoffe;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D lastPosition = default;
            // The emit point is Position + (PrevPosition - Position) * delta. A delta of 0 gives
            // Position and a delta of 1 gives PrevPosition; with Position (10,0), PrevPosition
            // (0,0) and delta 0.5 it is (5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out lastPosition);
			Vector2D.Multiply(in lastPosition, delta, out lastPosition);

			Vector2D.Add(in emitterContext.Position, in lastPosition, out particle->EmitPosition);

            Vector2D position;
            // The emitter function supplies a local offset that the jitter and emitter position
            // below are added to.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            Vector2D rd = default;

            // rd keeps both random values because they are reused below to pick the color mask
            // pixel, so the sampled color follows the position jitter.
            rd.X = random.NextFloat();
            // (2r - 1) spans -1 to 1, so the jitter stays within plus or minus PositionVariance on
            // each axis.
            position.X += (rd.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            rd.Y = random.NextFloat();
            position.Y += (rd.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied here; the emitter's placement comes from
            // EmitPosition. Position is stored relative to EmitPosition, and RenderPosition is the
            // absolute sum.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction is taken from the untransformed local offset plus DirectionOrigin, before
            // the transform is applied to it below.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            // A zero vector is left unnormalized, so such a particle gets no directional speed,
            // only the inherited term added later.
            if(position.X != 0.0f || position.Y != 0.0f)
                Vector2D.Normalize(in position, out position);

            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

            // Direction is scaled from a unit vector into a velocity here.
            float speed = emitter.Speed + emitter.SpeedVariance * intervalCoffe;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * intervalCoffe;

            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * intervalCoffe;

            // For contexts created by a dying particle, emitterContext.Direction is that
            // particle's velocity, so SpeedInheritance carries its motion into the new particles.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            #region Initial Color

            // initialize color mask
            int xx = (int)(rd.X * (emitter.ColorMaskImageSize.Width - 1));
            // The two jitter randoms become pixel indices: with Width 64 and rd.X 0.5, xx =
            // (int)31.5 = 31.
            int yy = (int)(rd.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask image is read as row-major 32-bit pixels with a row stride of Width.
            uint* ptr2 = (uint*)(nint)emitter.ColorMaskImage;
            ptr2 += xx + yy * emitter.ColorMaskImageSize.Width;
            Color color = new Color(*ptr2);
            // Channel bytes are normalized to the 0..1 range.
            ColorF colorMask = new ColorF
            {
                R = color.R * (1.0F / 255.0F),
                G = color.G * (1.0F / 255.0F),
                B = color.B * (1.0F / 255.0F),
                A = color.A * (1.0F / 255.0F)
            };

            // Each channel draws its own variance coefficient.
            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

            // Per channel, the keyframe color is multiplied by the mask, blended with the context
            // color by ColorInheritance, then varied. For example, R = 1 with mask 0.5,
            // inheritance 0.25 and context R 0.8 gives 0.5 * 0.75 + 0.2 = 0.575 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is stored because NextKeyFrame multiplies every later target color by it.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * intervalCoffe;

            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * intervalCoffe;

            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * intervalCoffe;

            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * intervalCoffe;

            // This draw is the size variance coefficient used a few lines below.
            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

            #endregion

            // Size uses the same inheritance blend as color but has no mask. RenderSizeX starts
            // equal to SizeX, and StepParticle later rebuilds it with turbulence added.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * intervalCoffe;
            particle->RenderSizeX = particle->SizeX;

            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * intervalCoffe;

            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

            // Frame gets its variance from keyframe 0, while FrameSpeed below gets its base value
            // from the emitter.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * intervalCoffe;

            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

            // NextKeyFrame replaces this FrameSpeed when the keyframe being left has the Frame
            // flag.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * intervalCoffe;
        }

        /// <summary>
        /// Updates this emitter with specific calculated time.
        /// </summary>
        /// <param name="layer">This layer instance.</param>
        /// <param name="random">The random engine.</param>
        /// <param name="origin">The origin point.</param>
        /// <param name="transform">The transformation matrix.</param>
        /// <param name="scale">The scaling vector.</param>
        /// <param name="frameTime">The frame time in milliseconds.</param>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
			// frameTime arrives in milliseconds. The inverse is used to turn leftover emission
			// time into an interpolation fraction of the frame.
			float frameTimeInSecond = frameTime * 0.001f;
            float frameTimeInSecondInverted = 1.0f / frameTimeInSecond;
            // Layer elapsed time feeds the physics context, where it drives the turbulence drift.
            layer.ElapsedTime += frameTimeInSecond;

            // The buffer is pinned only for this block, so every particle pointer is valid only
            // inside it.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle14139464* particles = (Particle14139464*)particlesData;
                Layer deathLayer = layer.DeathLayer;

                // A single physics context lives on the stack for this call and holds the scaled
                // gravity and wind plus the layer time.
                PhysicsEnvironmentContext* physicsEnvContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvContext->ElapsedTime = layer.ElapsedTime;

                #region Transform Physics Parameters

                // Gravity and wind are rescaled each frame because scale can change between calls.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvContext);

                #endregion

                #region Update Exist Particles

                // Both removal and keyframe change end with i--, so the same index is processed
                // again on the next pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time and stays true while the particle has
                    // not reached the start of its target keyframe.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, frameTimeInSecond))
                    {
                        #region Alive

                        StepParticle(layer.PhysicsEnvironment, physicsEnvContext, &particles[i], frameTimeInSecond);

                        #endregion
                    }
                    else
                    {
                        // When the segment has ended, NextKeyFrame either sets up the next one or
                        // reports that none is left.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            #region Death

                            // The dead particle becomes an emitter context in the death layer,
                            // carrying its position, velocity, color, size and lifetime.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            // With PrevPosition equal to Position, the interpolation in
                            // InitParticle places every particle spawned from this context at the
                            // death point.
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            // These burst particles are emitted by the death layer's own burst
                            // loop, which checks only EmitParticleCount and the limit, not the
                            // probability roll.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // A failed roll sets ElapsedTime to float.MinValue, which keeps it
                            // negative so rate-based emission skips this context.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            // Swap-remove: the last live particle is copied into slot i, so
                            // particle order is not kept. If i was the last slot, it is copied
                            // onto itself.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];

                            #endregion
                        }
                        else
                        {
                            // The frame time is taken back so that the repeated pass re-adds it
                            // against the new target. Elapsed time is then unchanged, and a
                            // particle can cross several keyframes in one frame. After a loopback
                            // it ends at 0.
                            particles[i].ElapsedTime -= frameTimeInSecond;
                        }

                        i--;
                    }
                }

                #endregion

                #region Prepare Emitter Context

                // Prepare runs once per frame, before any Emit call from the loops below.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The cast turns a negative ParticleLimit into a large value, which the clamp then
                // reduces to Capacity. The index written therefore never reaches Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Bursts stop at the limit, and EmitParticleCount keeps whatever was not
                    // emitted, so the rest comes out on later frames. Delta 0 puts these particles
                    // at the current Position.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);
                        // It must follow InitParticle so that the deltas start from the
                        // initialized values. The particle is counted without checking the result.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                #endregion

                #region Emit Particles

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as seconds per particle. With a rate of 0.1, a stored 0.05
                // and a frame of 0.16, the sum is 0.21: two particles are emitted and 0.01 carries
                // over.
                float emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // The context's elapsed time is advanced and written back in a single
                        // step.
                        float elapsedTime = (emitterContext.ElapsedTime += frameTimeInSecond);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means the context emits for as long as it exists.
                        if (emitterEnvironment.Duration == -1.0f || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window is checked only when it differs from the full 0..1 range.
                            // For example, LifeTime 2 with a start of 0.25 and an end of 0.5 emits
                            // only between 0.5 s and 1 s.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float start = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float end = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                                    continue;
                            }

                            float emitCount = emitterContext.EmitCount + frameTimeInSecond;

                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                // After subtraction, emitCount is how long ago within this frame
                                // the particle was born. With a 0.16 s frame and 0.08 s left,
                                // delta is 0.5, placing it midway between the previous and current
                                // emitter positions.
                                emitCount -= emissionRate;

                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * frameTimeInSecondInverted);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // Each new particle is aged by the time left after its birth. If
                                // that passes a keyframe, it moves on to its next keyframe as a
                                // live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that is not kept is left uncounted, so the next spawn
                                // overwrites its slot.
                                if (kept)
                                {
                                    // The particle is stepped by its leftover time, so particles
                                    // born earlier in the frame are further along.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvContext, &particles[layer.ParticlesCount], emitCount);

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stopped emission, the backlog is wrapped rather than
                            // kept: with a rate of 0.1, 0.35 becomes 0.05.
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Process timing of a particle.
        /// </summary>
        protected bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Because NextKeyFrame has already advanced the index, the keyframe read here is the
            // target, and the segment ends at its StartTimePercent times LifeTime. For example,
            // LifeTime 2 and a start of 0.5 end the segment at 1 s.
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied componentwise by scale into the per-frame context.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Steps a particle.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            // The deltas from NextKeyFrame are per second, so these values change linearly and
            // reach their targets at the keyframe start.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D totalForce;

            #region Total Force

            totalForce = Vector2D.Zero;

            // Position is relative to EmitPosition, so radial acceleration acts along the line
            // from the emit point. At the emit point itself no direction exists and this term is
            // skipped.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D radialAccel;
                Vector2D.Normalize(particle->Position, out radialAccel);
                // (y, -x) is perpendicular to the radial unit vector, giving the tangential
                // direction.
                Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;

                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;

                totalForce.X = radialAccel.X + tangentialAccel.X;
                totalForce.Y = radialAccel.Y + tangentialAccel.Y;
            }

            totalForce.X += context->Gravity.X;
            totalForce.Y += context->Gravity.Y;

            Vector2D magneticForce;
            // The pull grows with the distance from the particle's absolute position, taken before
            // blending, to MagneticPoint.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in totalForce, in magneticForce, out totalForce);

            Vector2D airResistance;
            // Air resistance opposes the velocity in proportion to it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in totalForce, in airResistance, out totalForce);

            // Velocity is updated before position, so position moves with the new velocity.
            particle->Direction.X += totalForce.X * timeInSeconds;
            particle->Direction.Y += totalForce.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and does not build up in the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            #endregion

            // RenderPosition is rebuilt from scratch each step, so the blend, curve and turbulence
            // offsets below never build up across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // ElapsedTime counts from birth or the last loopback. At 1 s of a LifeTime of 2 with a
            // multiplier of 0.5, interp is 0.25.
            float interp = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, physicsEnvironment.BlendPosition, interp, out particle->RenderPosition);

            interp = particle->ElapsedTime / particle->LifeTime;

            Vector2D p;
            // The curve point for the life fraction is added as an offset rather than blended.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, interp, out p);
            Vector2D.Add(in particle->RenderPosition, in p, out particle->RenderPosition);

            // Adding layer time times TurbulenceEvolution makes the sampled field drift over time.
            int xPos = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int yPos = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Taking absolute values mirrors negative coordinates into the map.
            xPos = xPos < 0 ? -xPos : xPos;
            yPos = yPos < 0 ? -yPos : yPos;

            // The map is tiled with odd tiles flipped. With Width 100 and xPos 130, xLoop is 1 and
            // xPos is 30, and the flip gives 30 + (99 - 60) = 69.
            int xLoop = xPos / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yLoop = yPos / physicsEnvironment.TurbulenceMapImageSize.Height;

            xPos -= xLoop * physicsEnvironment.TurbulenceMapImageSize.Width;
            yPos -= yLoop * physicsEnvironment.TurbulenceMapImageSize.Height;

            xPos += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xPos << 1)) * (xLoop & 1);
            yPos += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yPos << 1)) * (yLoop & 1);

            // Turbulence ramps linearly from 0 to full over TurbulenceFadeInTime, then stays at
            // full strength.
            float fadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeIn > 1.0f)
                fadeIn = 1.0f;

            byte* bmpdt = (byte*)(nint)physicsEnvironment.TurbulenceMapImage;
            Vector2D offset;
            // The map holds one byte per pixel. X reads pixel (xPos, yPos) and Y reads the same
            // column in the vertically mirrored row.
            offset.X = (bmpdt + xPos)[yPos * physicsEnvironment.TurbulenceMapImageSize.Width];
            offset.Y = (bmpdt + xPos)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - yPos) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // The byte value is scaled and then shifted down by 1 to give a signed offset.
            Vector2D.Multiply(offset, 0.007843138f, out offset);
            Vector2D.Subtract(offset, 1.0f, out offset);
            Vector2D.Multiply(offset, physicsEnvironment.TurbulenceAffectPosition * fadeIn, out Vector2D turbulence);

            Vector2D.Add(in particle->RenderPosition, in turbulence, out particle->RenderPosition);

            // Size responds only to the X offset, and the clamp keeps the rendered size from going
            // negative.
            float turbulenceSize = physicsEnvironment.TurbulenceAffectSize * fadeIn;
            particle->RenderSizeX += offset.X * turbulenceSize;
            if (particle->RenderSizeX < 0)
                particle->RenderSizeX = 0;
        }

        /// <summary>
        /// Goes to the next key frame.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // The last keyframe has no successor, so the particle either loops back to the start
            // or dies. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                // Looping resets both the index and the elapsed time, so the next segment runs
                // again from keyframe 0.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // The flags come from the keyframe being left, not from the target.
            ParticlesFlags flags = keyframe.UpdateFlags;

            // From here the index names the target keyframe, which ProcessLifeTime checks against.
            particle->KeyFrameIndex++;

            float secondsInverted;
            float interval;
            float intervalCoffe;

            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
            // This is the inverse of the seconds remaining until the target starts. With LifeTime
            // 2, a target start of 0.5 and elapsed 0.2, 0.8 s remain, so a ColorR of 0.2 heading
            // to 0.6 gets a delta of 0.5 per second.
            secondsInverted = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

                // The stored mask also scales every target, so the masked tint lasts through all
                // keyframes.
                interval = next.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (interval + next.ColorVariance.R * intervalCoffe - particle->ColorR) * secondsInverted;
            }
            else
            {
                // A cleared flag holds the value constant for this segment.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

                interval = next.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (interval + next.ColorVariance.G * intervalCoffe - particle->ColorG) * secondsInverted;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

                interval = next.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (interval + next.ColorVariance.B * intervalCoffe - particle->ColorB) * secondsInverted;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

                interval = next.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (interval + next.ColorVariance.A * intervalCoffe - particle->ColorA) * secondsInverted;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * intervalCoffe - particle->SizeX) * secondsInverted;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                intervalCoffe = 1.0f - random.NextFloat() * 2.0f;

                particle->DeltaRotate = (next.Rotate + next.RotateVariance * intervalCoffe - particle->Rotate) * secondsInverted;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // The coefficient is drawn before the branch so that either path uses it.
            intervalCoffe = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed becomes the rate that reaches the target
                // frame at the target's start. Otherwise it is redrawn from the emitter.
                particle->FrameSpeed = (next.Frame + next.FrameVariance * intervalCoffe - particle->Frame) * secondsInverted;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * intervalCoffe;
            }

            return true;
        }
    }
}
