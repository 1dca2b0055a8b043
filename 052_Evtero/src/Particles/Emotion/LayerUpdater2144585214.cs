/*
 * Animates one particle layer each frame. Live particles are aged, moved and stepped through
 * keyframes, and ended ones become new emitter contexts on the layer's death layer. New particles
 * are then spawned from the layer's emitter contexts. Update drives the work: InitParticle seeds a
 * particle, NextKeyFrame sets per-second rates toward the next keyframe, ProcessLifeTime ages a
 * particle and tests it, and StepParticle integrates it. Particles are raw structs packed in
 * layer.ParticlesData, with the live ones in indices 0 to ParticlesCount-1. InitParticle must
 * always be followed by NextKeyFrame, because only NextKeyFrame fills the delta fields and moves
 * KeyFrameIndex from 0 to 1.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater2144585214 : LayerUpdater
    {
        public override int ParticleSize
        {
            get
            {
                // Byte size of one particle record, the stride at which Update reads
                // layer.ParticlesData as Particle13877320 values.
                return sizeof(Particle13877320);
            }
        }

        /// <summary>
        /// Seeds every per-particle field except the deltas. delta is a 0 to 1 fraction of the
        /// frame: 0 places EmitPosition at the context's current position and 1 at its previous
        /// one, so particles emitted over a frame spread along the emitter's path.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D vector = default, position;

            ref Emitter emitter = ref layer.Emitter;

            // Each variance draw is uniform in [-1, 1], so a value spreads by up to ±its Variance
            // field around its base.
            float variance = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            // EmitPosition = Position + (PrevPosition - Position) * delta, a linear interpolation
            // back along this frame's movement.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vector);
            Vector2D.Multiply(in vector, delta, out vector);
            Vector2D.Add(in emitterContext.Position, in vector, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            // The two random samples are kept in vector so the colour-mask pixel below is picked
            // from the same numbers that set the position jitter.
            vector.X = random.NextFloat();
            position.X += (vector.X * 2f - 1f) * emitter.PositionVariance.X;
            // Position is the offset from EmitPosition: the emitter-function point, plus jitter
            // within ±PositionVariance, plus the emitter's offset from origin.
            position.X += emitter.EmitterPosition.X - origin.X;
            vector.Y = random.NextFloat();
            position.Y += (vector.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies the 2x2 matrix [A B; C D] to the offset, so the layer transform rotates and
            // scales the spawn shape but does not translate it.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            variance = 1f - random.NextFloat() * 2f;
            // Angle is in degrees. The unit direction goes through the same matrix as the
            // position, so emission directions rotate with the layer.
            Evtero.Utils.MathHelper.CosSin(Evtero.Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            variance = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            variance = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
            // SpeedInheritance adds a share of the emitting context's velocity, so particles from
            // a moving emitter carry its motion.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The samples in [0,1) map to pixel indices 0 to size-1. Row-major 32-bit ARGB pixels
            // are assumed, and width*y + x gives the element index.
            int x = (int)(vector.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(vector.Y * (emitter.ColorMaskImageSize.Height - 1));

            uint* ptr = (uint*)emitter.ColorMaskImage;
            ptr += x + y * emitter.ColorMaskImageSize.Width;

            Color color;
            color.Argb = *ptr;
            ColorF colorMask;
            // Multiplying by 1/255 turns each 0 to 255 channel into a 0 to 1 factor.
            colorMask.R = color.R * 0.003921569f;
            colorMask.G = color.G * 0.003921569f;
            colorMask.B = color.B * 0.003921569f;
            colorMask.A = color.A * 0.003921569f;

            // Color
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is stored so NextKeyFrame can scale later keyframe targets by the same
            // factor.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            // Example: key colour R 1, mask 0.5, ColorInheritance 0.25 and context R 0.2 give
            // 0.5*0.75 + 0.2*0.25 = 0.425, before the variance term is added.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            // Size
            variance = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            // RenderSizeX starts equal to SizeX. StepParticle later adds turbulence to RenderSizeX
            // only.
            particle->RenderSizeX = particle->SizeX;

            // KeyFrames Values
            variance = 1f - random.NextFloat() * 2f;
            // The initial frame comes from keyframe 0. FrameSpeed is given an emitter default
            // here, which NextKeyFrame then replaces.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }
        /// <summary>
        /// frameTime is in milliseconds. Three passes run in order: update or remove existing
        /// particles, emit pending one-time bursts, then emit at a steady rate.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // The buffer is pinned so particle pointers stay valid for the whole update.
            fixed (byte* ptr = layer.ParticlesData)
            {
                Particle13877320* particlePtr = (Particle13877320*)ptr;

                Layer deathLayer = layer.DeathLayer;
                // A single-element stack buffer holds the per-frame physics values that
                // StepParticle reads through a pointer.
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];

                environmentContext->ElapsedTime = layer.ElapsedTime;

                // Gravity and wind are scaled once per frame here, not per particle.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, environmentContext);

                // UpdateParticles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // The particle is still short of its target keyframe, so it is simply
                    // integrated for the full frame.
                    if (ProcessLifeTime(&particlePtr[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, (PhysicsEnvironmentContext*)environmentContext, &particlePtr[i], timeInSeconds);
                    }
                    else
                    {
                        // The keyframe time was reached. NextKeyFrame either sets new rates toward
                        // the next keyframe or returns false when the particle's life is over.
                        if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePtr[i]) == false)
                        {
                            // The dying particle's final position, velocity, colour, size and
                            // lifetime seed one emitter on the death layer.
                            ref EmitterContext emitterEntry = ref deathLayer.AddEmitter();
                            emitterEntry.Position = particlePtr[i].RenderPosition;
                            emitterEntry.PrevPosition = emitterEntry.Position;
                            emitterEntry.Direction = particlePtr[i].Direction;
                            emitterEntry.Color.R = particlePtr[i].ColorR;
                            emitterEntry.Color.G = particlePtr[i].ColorG;
                            emitterEntry.Color.B = particlePtr[i].ColorB;
                            emitterEntry.Color.A = particlePtr[i].ColorA;
                            emitterEntry.Size.X = particlePtr[i].RenderSizeX;
                            emitterEntry.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterEntry.EmitCount = 0f;
                            emitterEntry.LifeTime = particlePtr[i].LifeTime;
                            // Contexts that fail the EmitProbability roll get ElapsedTime
                            // float.MinValue, which the rate-based emission pass skips. Their
                            // InitialParticleCount burst is still emitted by the one-time pass.
                            emitterEntry.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            layer.ParticlesCount--;
                            // Swap-remove: the last live particle moves into slot i. The i-- below
                            // makes the loop process that moved particle next.
                            particlePtr[i] = particlePtr[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time is subtracted so that the i-- re-run of
                            // ProcessLifeTime adds it back. After a loopback reset to 0,
                            // ElapsedTime ends at 0 again instead of counting the frame twice.
                            particlePtr[i].ElapsedTime -= timeInSeconds;
                        }
                        // Both branches revisit slot i: either the swapped-in particle or the same
                        // particle with its new keyframe target.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // The limit is capped at layer.Capacity so that writes at
                // particlePtr[ParticlesCount] stay within the layer's stated capacity.
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Init New OneTime EmitParticles
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Burst particles get delta 0, so they spawn at the context's current position
                    // and are not aged into the frame. Any burst count left over when the limit is
                    // hit stays for the next frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlePtr[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePtr[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Generate New Particles
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // EmitCount accumulates time, and EmissionRate is the interval between
                        // particles in seconds.
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means the context emits for as long as it exists.
                        if (emitterEnvironment.Duration == -1f || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // If the StartEmitTime==0f and EndEmitTime==1f, this check normally will be less.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                // The emit window is a fraction of the context's LifeTime.
                                // Example: LifeTime 2, start 0.25 and end 0.5 allow emission only
                                // while ElapsedTime is between 0.5 and 1.0.
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // Generate only after StartEmitTime
                            float emitCount = emitterContext.EmitCount + timeInSeconds;

                            // Example: a 0.016 s frame, rate 0.005 and stored EmitCount 0.002 give
                            // 0.018. Three particles are made with leftovers 0.013, 0.008 and
                            // 0.003, which are also their ages and their delta fractions 0.8125,
                            // 0.5 and 0.1875. Then 0.003 is stored.
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                // Subtract
                                emitCount -= emissionRate;

                                // After the subtraction, emitCount is how long ago within this
                                // frame the particle was born. Dividing by the frame time turns it
                                // into the path fraction.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlePtr[layer.ParticlesCount], emitCount * invTimeInSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePtr[layer.ParticlesCount]);

                                // The new particle is aged by the time it has existed within this
                                // frame. If that time passes a keyframe, the particle moves on to
                                // its next keyframe as a live particle does, and it is not counted
                                // only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particlePtr[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePtr[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particlePtr[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // The new particle is integrated only for its own age, not for
                                    // the whole frame.
                                    StepParticle(in layer.PhysicsEnvironment, (PhysicsEnvironmentContext*)environmentContext, &particlePtr[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Optimization
                            if (emitCount >= emissionRate)
                            {
                                // This runs only when the particle limit stopped the loop. The
                                // backlog is dropped so a freed limit does not release a large
                                // burst at once.
                                emitCount %= emissionRate;
                            }

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After NextKeyFrame, KeyFrameIndex points at the target keyframe. This returns true while
        /// the particle has not reached that keyframe's start time, StartTimePercent * LifeTime.
        /// </summary>
        protected bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle for timeInSeconds. Velocity is updated before position, so this
        /// frame's acceleration already affects this frame's movement.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            // The keyframe deltas are per-second rates, so colour, size and frame change linearly
            // between keyframes.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero, endPosition;
            // Radial and tangential acceleration use the direction of the offset from
            // EmitPosition. They are skipped at the origin, where that direction does not exist.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D normalized = default;
                Vector2D.Normalize(in particle->Position, out normalized);
                // The perpendicular (y, -x) is the offset turned a quarter turn, so
                // TangentialAccel spins particles around their emit point.
                Vector2D perpendicularAcceleration = new Vector2D(normalized.Y, -normalized.X);

                normalized.X *= particle->RadialAccel;
                normalized.Y *= particle->RadialAccel;
                perpendicularAcceleration.X *= particle->TangentialAccel;
                perpendicularAcceleration.Y *= particle->TangentialAccel;
                acceleration.X = normalized.X + perpendicularAcceleration.X;
                acceleration.Y = normalized.Y + perpendicularAcceleration.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            // The magnetic pull is proportional to the vector from the particle's position
            // (EmitPosition + Position) to MagneticPoint.
            endPosition.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            endPosition.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in endPosition, out acceleration);
            // Air resistance acts as drag proportional to the current velocity.
            endPosition.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            endPosition.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in endPosition, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and does not build up in Direction.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Rendering offsets are applied only to RenderPosition, so the simulated Position is
            // not affected by them. RenderPosition is moved toward BlendPosition in proportion to
            // the particle's age within its life.
            float blendAlpha = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            float cubicAlpha = particle->ElapsedTime / particle->LifeTime;
            Vector2D controlPoint = default;
            // A cubic Bezier curve sampled at the life fraction adds a scripted path offset.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, cubicAlpha, out controlPoint);
            Vector2D.Add(in particle->RenderPosition, in controlPoint, out particle->RenderPosition);

            // Turbulence
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;
            int x_div_w = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int y_div_h = y / physicsEnvironment.TurbulenceMapImageSize.Height;
            int x_mod_w = x - x_div_w * physicsEnvironment.TurbulenceMapImageSize.Width;
            int y_mod_h = y - y_div_h * physicsEnvironment.TurbulenceMapImageSize.Height;
            // Odd tiles are mirrored, so the map repeats without seams. Example: width 4 turns x =
            // 4, 5, 6, 7 into columns 3, 2, 1, 0.
            x_mod_w += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (x_mod_w << 1)) * (x_div_w & 1);
            y_mod_h += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (y_mod_h << 1)) * (y_div_h & 1);

            // Turbulence rises linearly from 0 to full strength over TurbulenceFadeInTime seconds
            // of the particle's age.
            float fadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeIn > 1f)
            {
                fadeIn = 1f;
            }

            byte* turbulenceImage = (byte*)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulenceAmount;
            turbulenceAmount.X = turbulenceImage[x_mod_w + y_mod_h * physicsEnvironment.TurbulenceMapImageSize.Width];
            // The Y sample reads the same column from the vertically flipped row, so the two axes
            // get different values from one map.
            turbulenceAmount.Y = turbulenceImage[x_mod_w + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - y_mod_h) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Multiplying by 2/255 and then subtracting 1 maps each 0 to 255 byte to the range -1
            // to 1.
            Vector2D.Multiply(in turbulenceAmount, 0.007843138f, out turbulenceAmount);
            Vector2D.Subtract(in turbulenceAmount, 1f, out turbulenceAmount);

            Vector2D turbulencePosition = default;
            Vector2D.Multiply(in turbulenceAmount, physicsEnvironment.TurbulenceAffectPosition * fadeIn, out turbulencePosition);
            Vector2D.Add(in particle->RenderPosition, in turbulencePosition, out particle->RenderPosition);
            float turbulenceSize = physicsEnvironment.TurbulenceAffectSize * fadeIn;
            // Size turbulence uses the X sample. The result is clamped so that the rendered size
            // never goes below zero.
            particle->RenderSizeX = particle->RenderSizeX + turbulenceAmount.X * turbulenceSize;
            if (particle->RenderSizeX < 0f)
            {
                particle->RenderSizeX = 0f;
            }
        }

        /// <summary>
        /// Moves the particle on to its next keyframe and sets per-second rates that reach that
        /// keyframe's values exactly at its start time. Returns false when the particle must die.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // At the last keyframe a particle restarts from keyframe 0 only if loopback is on,
                // there are at least two keyframes and the lifetime is positive.
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                else
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0f;
                }
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The current keyframe's flags choose which values animate toward the next keyframe.
            // Values without their flag get a zero rate and hold steady.
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;
            ref KeyFrame2 nextKeyFrame = ref keyframes[++particle->KeyFrameIndex];
            // inv is 1 over the seconds left until the next keyframe. Example: LifeTime 2, next
            // start 0.5 and ElapsedTime 0.2 give 1/0.8, so a colour moving from 1 to 0 gets a rate
            // of -1.25 per second.
            float inv = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float variance;
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                // Target colours are scaled by the particle's own colour-mask factor so the tint
                // picked at spawn is kept.
                float dest = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (dest + nextKeyFrame.ColorVariance.R * variance - particle->ColorR) * inv;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float dest = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (dest + nextKeyFrame.ColorVariance.G * variance - particle->ColorG) * inv;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float dest = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (dest + nextKeyFrame.ColorVariance.B * variance - particle->ColorB) * inv;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float dest = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (dest + nextKeyFrame.ColorVariance.A * variance - particle->ColorA) * inv;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - particle->SizeX) * inv;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            // The variance for the frame is drawn on both branches, so each call uses the same
            // number of random draws.
            variance = 1f - random.NextFloat() * 2f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance - particle->Frame) * inv;
            }
            else
            {
                // Without the Frame flag, the frame is not moved toward a target. It advances at a
                // fresh random speed from the emitter.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            return true;
        }
    }
}
