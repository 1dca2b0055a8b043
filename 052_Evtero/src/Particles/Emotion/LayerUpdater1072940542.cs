/*
 * Advances and emits the particles of one layer for each frame. Update turns the frame time into
 * seconds and steps every live particle through physics and keyframe interpolation. It removes
 * particles that are past their last keyframe and hands their final state to the death layer as a
 * new emitter context. It then emits new particles from each emitter context, first as a burst and
 * then at a fixed time interval. InitParticle sets a particle's starting state, and NextKeyFrame
 * must follow it so the particle has per-second deltas before StepParticle moves it. All particle
 * state lives in the layer's ParticlesData buffer, which Update pins while it works.
 */
namespace Evtero.Particles.Emotion
{
    using Evtero.Utils;

    /// <summary>
    /// Updates particles stored as Particle15974472 records, with keyframe-driven color, size and
    /// frame, simple 2D physics, a turbulence map and a death layer that receives expired
    /// particles.
    /// </summary>
    public class LayerUpdater1072940542 : LayerUpdater
    {
        /// <summary>
        /// Record stride in bytes, matching the Particle15974472 pointer arithmetic that Update
        /// applies to ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle15974472); }
        }

        /// <summary>
        /// Fills one particle slot in place and reads the emitter settings, keyframe 0 and the
        /// emitter context. delta picks where between the context's current and previous position
        /// the particle starts. Update passes 0 for burst emission and a fraction for timed
        /// emission.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random, Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform,
            Particle15974472* particle, float delta)
        {
            Vector2D emitPosition;

            ref Emitter emitter = ref layer.Emitter;
            // Each variance uses a factor 1 - 2r, so a draw r from 0 to 1 gives -1 to 1 and the
            // value spreads equally on both sides of its base.
            float randomFactor = 1.0f - (random.NextFloat() * 2.0f);

            (*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * randomFactor);
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            Vector2D emitterPosition;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 gives the
            // current position and 0.5 gives the midpoint of the context's last move.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterPosition);
            Vector2D.Multiply(in emitterPosition, delta, out emitterPosition);
            Vector2D.Add(in emitterContext.Position, in emitterPosition, out (*particle).EmitPosition);

            // The emitter function writes a local offset, which is shifted below by the position
            // variance and by the emitter position relative to origin.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitPosition);

            Vector2D colorMaskTexel;

            // The same two draws set the position variance and the color mask texel, so a
            // particle's mask color matches where it landed in the variance rectangle. The
            // finished offset then goes through the 2x2 part of transform, with no translation,
            // into Position, which stays relative to EmitPosition.
            colorMaskTexel.X = random.NextFloat();
            emitPosition.X += (colorMaskTexel.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitPosition.X += (emitter.EmitterPosition.X - origin.X);

            colorMaskTexel.Y = random.NextFloat();
            emitPosition.Y += (colorMaskTexel.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitPosition.Y += (emitter.EmitterPosition.Y - origin.Y);

            (*particle).Position.X = (transform.A * emitPosition.X + transform.B * emitPosition.Y);
            (*particle).Position.Y = (transform.C * emitPosition.X + transform.D * emitPosition.Y);

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            randomFactor = 1.0f - (random.NextFloat() * 2.0f);
            // The angle is taken in degrees, and its unit vector is rotated and scaled by the same
            // 2x2 transform as the position.
            MathHelper.CosSin(MathHelper.ToRadians(
                    emitter.Angle + emitter.AngleVariance * randomFactor),
                out float cos, out float sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            // The speed scales the direction vector, which then holds velocity. The context's own
            // velocity is added afterward, weighted by SpeedInheritance.
            randomFactor = 1.0f - (random.NextFloat() * 2.0f);
            float speed = emitter.Speed + (emitter.SpeedVariance * randomFactor);
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            //
            // RadialAccel
            //
            randomFactor = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * randomFactor);

            //
            // Tangential acceleration
            //
            randomFactor = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * randomFactor);

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            //
            //  Color
            //
            int x = (int)(colorMaskTexel.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(colorMaskTexel.Y * (emitter.ColorMaskImageSize.Height - 1));
            unsafe
            {
                // The texel is addressed row-major as x + y * width, with x = r * (width - 1)
                // truncated, so r from 0 to 1 stays inside the image. For example, r = 0.5 on a
                // 9-pixel-wide image gives column 4.
                uint* texel = (uint*)emitter.ColorMaskImage.ToPointer();
                texel += (x + y * emitter.ColorMaskImageSize.Width);
                Color color;
                color.Argb = *texel;

                // The constant equals 1/255, so each 0-255 byte becomes a 0-1 factor. Each channel
                // is then keyframe color times mask, blended with the context color as c * (1 - k)
                // + parent * k, then varied. With k = 0 the parent is ignored; with k = 1 the
                // particle takes the parent's color. The masks are stored because NextKeyFrame
                // multiplies every later target color by them.
                ColorF colorMask = new ColorF(color.R * 0.003921569f, color.G * 0.003921569f,
                    color.B * 0.003921569f, color.A * 0.003921569f);

                //
                // R
                //
                randomFactor = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).ColorR = layer.KeyFrames[0].Color.R;
                (*particle).ColorMaskR = colorMask.R;
                (*particle).ColorR *= colorMask.R;
                (*particle).ColorR = ((*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance);
                (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * randomFactor;

                //
                // G
                //
                randomFactor = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).ColorG = layer.KeyFrames[0].Color.G;
                (*particle).ColorMaskG = colorMask.G;
                (*particle).ColorG *= colorMask.G;
                (*particle).ColorG = ((*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance);
                (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * randomFactor;

                //
                // B
                //
                randomFactor = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).ColorB = layer.KeyFrames[0].Color.B;
                (*particle).ColorMaskB = colorMask.B;
                (*particle).ColorB *= colorMask.B;
                (*particle).ColorB = ((*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance);
                (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * randomFactor;

                //
                // A
                //
                randomFactor = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).ColorA = layer.KeyFrames[0].Color.A;
                (*particle).ColorMaskA = colorMask.A;
                (*particle).ColorA *= colorMask.A;
                (*particle).ColorA = ((*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance);
                (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * randomFactor;
            }

            //
            // Size
            //
            randomFactor = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = ((*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance);
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * randomFactor;

            // Size follows the same inherit-then-vary steps as color, but without a mask.
            randomFactor = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = ((*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance);
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * randomFactor;

            //
            // Frame
            //
            randomFactor = 1.0f - (random.NextFloat() * 2.0f);
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomFactor;

            // NextKeyFrame runs right after this in both emission paths and replaces FrameSpeed
            // unless it returns false before reaching that step.
            randomFactor = 1.0f - (random.NextFloat() * 2.0f);

            (*particle).FrameSpeed = (emitter.FrameSpeed + emitter.FrameSpeedVariance * randomFactor);
        }

        /// <summary>
        /// Runs once per frame in four steps: scale the physics inputs, update or retire live
        /// particles, emit bursts, then emit over time. frameTime is in milliseconds.
        /// </summary>
        public unsafe override void Update(Layer layer,
            XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale,
            float frameTime)
        {
            // Converts milliseconds to seconds, so a frameTime of 16 gives 0.016.
            float deltaSeconds = frameTime * 0.001f;
            float invDeltaSeconds = 1.0f / deltaSeconds;

            // The layer's total age drives how the turbulence sampling point moves over time.
            layer.ElapsedTime += deltaSeconds;

            // Pinning keeps the particle pointers valid for the whole update, including the writes
            // done through InitParticle and NextKeyFrame.
            fixed (byte* planeParticlePointer = layer.ParticlesData)
            {
                Particle15974472* particles = ((Particle15974472*)planeParticlePointer);
                Layer deathLayer = layer.DeathLayer;

                // One stack context holds this frame's scaled gravity, scaled wind and layer age,
                // and every StepParticle call shares it.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];

                context->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(
                    in layer.PhysicsEnvironment, in scale, context);

                // Indexes below ParticlesCount are live. Removal swaps the last particle into the
                // freed slot, so the array stays packed with no gaps.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still before its target keyframe's time, so it
                    // only needs to be integrated.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaSeconds))
                    {
                        // updates color based on the linear color parameters
                        // updates Size based on the linear size parameters
                        StepParticle(in layer.PhysicsEnvironment, context, &particles[i], deltaSeconds);
                    }
                    else
                    {
                        // False means there is no further keyframe and no loopback. The particle
                        // dies and seeds a new emitter context in the death layer.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            //init new
                            ref EmitterContext emitter = ref deathLayer.AddEmitter();

                            // These fields are the ones InitParticle reads from a context. Setting
                            // PrevPosition equal to Position means any delta gives the same start
                            // point.
                            emitter.Position = particles[i].RenderPosition;
                            emitter.PrevPosition = emitter.Position;
                            emitter.Direction = particles[i].Direction;

                            emitter.Color.R = particles[i].ColorR;
                            emitter.Color.G = particles[i].ColorG;
                            emitter.Color.B = particles[i].ColorB;
                            emitter.Color.A = particles[i].ColorA;

                            emitter.Size.X = particles[i].RenderSizeX;
                            emitter.Size.Y = particles[i].RenderSizeY;

                            // The count queued here is emitted as a burst by the emission loop
                            // when a layer updates this context.
                            emitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitter.EmitCount = 0.0f;
                            emitter.LifeTime = particles[i].LifeTime;
                            // A failed roll sets the elapsed time to float.MinValue. Adding small
                            // frame times cannot lift a value that large back above zero, so the
                            // context only gives its burst.
                            emitter.ElapsedTime = (random.NextFloat()
                                    <= deathLayer.EmitterEnvironment.EmitProbability)
                                ? 0.0f : float.MinValue;

                            // Swap-remove: the last live particle moves into slot i and the count
                            // shrinks. If i was the last slot, it copies onto itself.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the time that ProcessLifeTime just added, so the repeat pass
                            // adds it again and tests it against the new target keyframe. After a
                            // loopback this yields age 0.
                            particles[i].ElapsedTime -= deltaSeconds;
                        }

                        // Repeats the same index, either for the particle just swapped in or for
                        // the same particle against its new keyframe. That repeat lets one frame
                        // cross several short keyframes.
                        i--;
                    }
                }

                // Called once before any Emit call of this frame's emission.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The configured limit is capped at the buffer capacity, so emission never writes
                // past the pinned ParticlesData.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Burst emission drains each context's queued count, with delta 0 so particles
                // start at the current position. A count left because of the limit carries over to
                // later frames.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitterContexts[i];

                    while (emitter.EmitParticleCount > 0
                        && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(
                            random, layer, ref emitter,
                            in origin, in transform,
                            &particles[layer.ParticlesCount], 0.0f);

                        // The result is ignored, so a particle with no next keyframe is still
                        // counted and is retired on the next update.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emitRateInSeconds = environment.EmissionRate;
                // EmissionRate acts as seconds per particle. A value of 0 or less turns off timed
                // emission entirely.
                if (emitRateInSeconds > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitterContexts[i];

                        float elapsedTime = (emitter.ElapsedTime += deltaSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 means no limit. Otherwise a context stops timed
                        // emission once its age passes Duration seconds.
                        if (environment.Duration != -1.0f &&
                            elapsedTime > environment.Duration)
                        {
                            continue;
                        }

                        // only emit during a certain period
                        if (environment.StartEmitTimePercent != 0.0f
                            || environment.EndEmitTimePercent != 1.0f)
                        {
                            // The window is a fraction of the context's lifetime. With LifeTime 2,
                            // start 0.25 and end 0.75, particles are emitted only between ages 0.5
                            // and 1.5 seconds.
                            float startTime = environment.StartEmitTimePercent * emitter.LifeTime;
                            float endTime = environment.EndEmitTimePercent * emitter.LifeTime;

                            if (emitter.ElapsedTime < startTime ||
                                emitter.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount holds unspent seconds. A context skipped by any continue above
                        // keeps its old EmitCount, so time spent outside the window or past
                        // Duration is not banked.
                        float emitCount = emitter.EmitCount + deltaSeconds;

                        while (emitCount >= emitRateInSeconds
                            && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emitRateInSeconds;

                            // The leftover time after each emission, as a fraction of the frame,
                            // gives the spawn point. With EmitCount 0.05, delta 0.27 and rate 0.1,
                            // the total 0.32 emits three particles with leftovers 0.22, 0.12 and
                            // 0.02. The first starts about 81% of the way back toward the previous
                            // position, and 0.02 remains afterward.
                            InitParticle(
                                random, layer, ref emitter,
                                in origin, in transform,
                                &particles[layer.ParticlesCount],
                                emitCount * invDeltaSeconds);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is advanced by the time left after its emission
                            // moment, so particles emitted in one frame spread out instead of
                            // stacking. If that time passes a keyframe, the particle moves on to
                            // its next keyframe as a live particle does, and it is not counted only
                            // when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // updates color based on the linear color parameters
                                // updates Size based on the linear size parameters
                                StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitCount);

                                layer.ParticlesCount++;
                            }
                        }

                        if (emitCount >= emitRateInSeconds)
                        {
                            // If the particle limit stopped emission, whole intervals are dropped
                            // so the backlog does not burst out later. For example, 0.35 with rate
                            // 0.1 becomes 0.05.
                            emitCount = emitCount % emitRateInSeconds;
                        }

                        emitter.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still before its target
        /// keyframe, which is KeyFrameIndex after NextKeyFrame has run. With LifeTime 2 and a
        /// target StartTimePercent of 0.5, it returns true until the age reaches 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(
            Particle15974472* particle, KeyFrame2[] keyFrames,
            float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent
                * (*particle).LifeTime;
        }

        /// <summary>
        /// Multiplies gravity and wind with the layer scale once per frame instead of once per
        /// particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. It moves color, size and frame along the
        /// linear deltas set by NextKeyFrame, applies accelerations to the velocity, moves the
        /// position, then derives the render position and render size through blending and
        /// turbulence.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle15974472* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;

            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            (*particle).Frame += timeInSeconds
                * (*particle).FrameSpeed;

            // Radial and tangential terms use the particle's offset from its emit point, so they
            // stay zero while that offset is zero, where no direction exists to normalize.
            Vector2D accelerate = Vector2D.Zero;

            //
            // Compute accelerate :
            // newVelocity = velocity + accelerate * timeInSeconds;
            // accelerate = calculate(radialAccel, tangentialAccel, Gravity, other);
            //
            if (((*particle).Position.X != 0.0f)
                || ((*particle).Position.Y != 0.0f))
            {
                Vector2D direction;
                Vector2D.Normalize(in (*particle).Position, out direction);

                // The tangent is the radial unit vector turned by a quarter turn, so
                // TangentialAccel makes the particle circle its emit point. A positive RadialAccel
                // pushes it outward.
                Vector2D tangential = new Vector2D(
                    direction.Y, -direction.X);

                direction.X *= (*particle).RadialAccel;
                direction.Y *= (*particle).RadialAccel;

                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;

                accelerate.X = direction.X + tangential.X;
                accelerate.Y = direction.Y + tangential.Y;
            }

            accelerate.X += context->Gravity.X;
            accelerate.Y += context->Gravity.Y;

            //
            // Finally use calculate accelerate :
            // newVelocity = velocity + accelerate * timeInSeconds;
            //
            Vector2D magnetic;
            // The pull grows linearly with the distance from the particle's absolute position
            // (EmitPosition + Position) to MagneticPoint.
            magnetic.X = ((physicsEnvironment.MagneticPoint.X
                    - (*particle).EmitPosition.X - (*particle).Position.X)
                        * physicsEnvironment.MagneticForce);
            magnetic.Y = ((physicsEnvironment.MagneticPoint.Y
                - (*particle).EmitPosition.Y - (*particle).Position.Y)
                    * physicsEnvironment.MagneticForce);

            Vector2D.Add(in accelerate, in magnetic, out accelerate);

            Vector2D airResistance;
            // Drag is proportional to velocity and opposite to it, so it slows fast particles the
            // most.
            airResistance.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;

            // Velocity is updated before position, so the position step uses the new velocity.
            // Wind then shifts the position directly and never enters the velocity.
            Vector2D.Add(in accelerate, in airResistance, out accelerate);

            (*particle).Direction.X += (accelerate.X * timeInSeconds);
            (*particle).Direction.Y += (accelerate.Y * timeInSeconds);

            (*particle).Position.X += ((*particle).Direction.X * timeInSeconds);
            (*particle).Position.Y += ((*particle).Direction.Y * timeInSeconds);

            (*particle).Position.X += (context->Wind.X * timeInSeconds);
            (*particle).Position.Y += (context->Wind.Y * timeInSeconds);

            (*particle).RenderPosition.X = (*particle).EmitPosition.X
                + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y
                + (*particle).Position.Y;

            // RenderPosition is rebuilt from EmitPosition + Position on every step, so the blend
            // toward BlendPosition and the turbulence below change only what is drawn, not the
            // physics. The blend weight is age / LifeTime times BlendAlphaMultiplier.
            float timePercent = (*particle).ElapsedTime
                / ((*particle).LifeTime) * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in (*particle).RenderPosition,
                in physicsEnvironment.BlendPosition, timePercent,
                out (*particle).RenderPosition);

            // Turbulence
            int texelX = (int)((*particle).RenderPosition.X
                + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int texelY = (int)((*particle).RenderPosition.Y
                + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are mirrored to positive ones before the map lookup.
            texelX = texelX < 0 ? -texelX : texelX;
            texelY = texelY < 0 ? -texelY : texelY;

            // Folds the coordinate into the map as a mirrored repeat: odd tiles are read backward.
            // With width 4 and coordinate 6, modu is 1 and the remainder is 2; the tile is odd, so
            // the result is 4 - 1 - 2 = 1.
            int modu = texelX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int modv = texelY / physicsEnvironment.TurbulenceMapImageSize.Height;
            texelX = texelX - (modu * physicsEnvironment.TurbulenceMapImageSize.Width);
            texelY = texelY - (modv * physicsEnvironment.TurbulenceMapImageSize.Height);
            texelX = texelX + (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (texelX << 1)) * (modu & 0x1);
            texelY = texelY + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (texelY << 1)) * (modv & 0x1);

            // Turbulence ramps in linearly over TurbulenceFadeInTime seconds of the particle's age
            // and then stays at full strength.
            float fadeInFactor = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeInFactor > 1.0f)
            {
                fadeInFactor = 1.0f;
            }

            byte* sourceImage = (byte*)physicsEnvironment.TurbulenceMapImage.ToPointer();
            Vector2D turbulence;
            turbulence.X = sourceImage[texelX + texelY
                * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Y is read from the vertically flipped row of the same byte map, so the two
            // components differ at the same point.
            turbulence.Y = sourceImage[texelX + ((physicsEnvironment.TurbulenceMapImageSize.Height
                - 1 - texelY) * physicsEnvironment.TurbulenceMapImageSize.Width)];

            // Each byte b becomes b / 255 - 1, so 255 gives 0 and 0 gives -1.
            Vector2D.Multiply(in turbulence, 1.0f / 255.0f, out turbulence);
            Vector2D.Subtract(in turbulence, 1.0f, out turbulence);

            Vector2D offsetPos;
            Vector2D.Multiply(in turbulence,
                (physicsEnvironment.TurbulenceAffectPosition * fadeInFactor), out offsetPos);

            Vector2D.Add(in (*particle).RenderPosition, in offsetPos,
                out (*particle).RenderPosition);

            // RenderSize is reset from Size earlier in this step, so the turbulence size offset
            // never builds up across frames.
            float affectSize = (physicsEnvironment.TurbulenceAffectSize * fadeInFactor);
            (*particle).RenderSizeX += turbulence.X * affectSize;
            // Clamped so turbulence cannot produce a negative drawn size.
            if ((*particle).RenderSizeX < 0.0f)
            {
                (*particle).RenderSizeX = 0.0f;
            }
            (*particle).RenderSizeY += turbulence.Y * affectSize;
            if ((*particle).RenderSizeY < 0.0f)
            {
                (*particle).RenderSizeY = 0.0f;
            }
        }

        /// <summary>
        /// Moves the particle's target to the next keyframe and sets per-second rates that bring
        /// each flagged channel from its current value to the target value by the target's start
        /// time. It returns false only when the particle has no next target. Update then retires
        /// the particle, or in the emission paths stops advancing it.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random,
            in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            // At the last keyframe there is no next target. Without Loopback, or with no lifetime,
            // the particle expires; with it, the particle restarts at keyframe 0 with its age
            // reset.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                {
                    return false;
                }

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }

            // The flags come from the keyframe being left, not from the target, and they decide
            // which channels move during this segment.
            ref KeyFrame2 frame = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags flags = frame.UpdateFlags;
            (*particle).KeyFrameIndex++;

            float deltaTime;
            float randomX;

            // deltaTime is the reciprocal of the seconds left until the target keyframe starts.
            // Multiplying a value difference by it gives a rate per second.
            ref KeyFrame2 nextFrame = ref keyframes[(*particle).KeyFrameIndex];

            //
            // 1.0f / (endTime - timer)
            //
            deltaTime = 1.0f / (((nextFrame.StartTimePercent * (*particle).LifeTime)
                - (*particle).ElapsedTime));

            // Example: ColorA 1, a target of 0 with mask 1 and no variance, age 0.5 and a target
            // time of 1.5 give DeltaColorA = -1 per second. An unflagged channel gets rate 0 and
            // holds its value.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                randomX = 1.0f - (random.NextFloat() * 2.0f);
                float endR = nextFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = ((endR
                    + (nextFrame.ColorVariance.R * randomX)
                    - (*particle).ColorR) * deltaTime);
            }
            else
            {
                (*particle).DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                randomX = 1.0f - (random.NextFloat() * 2.0f);
                float endG = nextFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = ((endG
                    + (nextFrame.ColorVariance.G * randomX)
                    - (*particle).ColorG) * deltaTime);
            }
            else
            {
                (*particle).DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                randomX = 1.0f - (random.NextFloat() * 2.0f);
                float endB = nextFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = ((endB
                    + (nextFrame.ColorVariance.B * randomX)
                    - (*particle).ColorB) * deltaTime);
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                randomX = 1.0f - (random.NextFloat() * 2.0f);
                float endA = nextFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = ((endA
                    + (nextFrame.ColorVariance.A * randomX)
                    - (*particle).ColorA) * deltaTime);
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }

            // Size targets are not multiplied by any mask, unlike the color targets.
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                randomX = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaSizeX = ((nextFrame.Size.X
                    + (nextFrame.SizeVariance.X * randomX)
                    - (*particle).SizeX) * deltaTime);
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                randomX = 1.0f - (random.NextFloat() * 2.0f);
                (*particle).DeltaSizeY = ((nextFrame.Size.Y
                    + (nextFrame.SizeVariance.Y * randomX)
                    - (*particle).SizeY) * deltaTime);
            }
            else
            {
                (*particle).DeltaSizeY = 0.0f;
            }

            // This draw happens whether or not the flag is set. A flagged frame gets a rate that
            // reaches the target frame, while an unflagged one falls back to the emitter's varied
            // FrameSpeed.
            randomX = 1.0f - (random.NextFloat() * 2.0f);
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (
                        nextFrame.Frame
                        + (nextFrame.FrameVariance * randomX)
                        - (*particle).Frame) * deltaTime;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed
                    + (emitter.FrameSpeedVariance * randomX);
            }

            // The particle now has a later target, and the caller keeps stepping it.
            return true;
        }
    }
}
