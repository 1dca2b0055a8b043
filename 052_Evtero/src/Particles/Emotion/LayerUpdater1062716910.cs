/*
 * Advances one emotion particle layer by one frame, with particles stored as fixed-size records in
 * the layer's byte buffer. Update ages each particle with ProcessLifeTime and moves it with
 * StepParticle while it stays inside its current keyframe span. When a particle crosses into a new
 * span, Update calls NextKeyFrame, and a particle that ends is removed and becomes a new emitter
 * context on the death layer. New particles are then spawned per emitter context, first from the
 * pending burst count and then at a fixed interval; InitParticle sets each one up and NextKeyFrame
 * gives it its per-second rates. Scaled gravity and wind, plus the layer time, live in one stack
 * context that every StepParticle call in the frame shares.
 */
#pragma warning disable 1591

namespace Evtero.Particles.Emotion
{
    using System;
    using System.Runtime.CompilerServices;
    using Evtero;
    using Evtero.Particles;
    using Evtero.Particles.Emotion;
    using Evtero.Utils;

    /// <summary>
    /// An LayerUpdater.
    /// </summary>
    public class LayerUpdater1062716910 : Evtero.Particles.Emotion.LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, which is the stride Update relies on when it views
        /// ParticlesData as an array of Particle5750856.
        /// </summary>
        public override unsafe int ParticleSize { get => sizeof(Particle5750856); }
        /// <summary>
        /// Fills a fresh particle record from the emitter settings, the emitter context that spawns
        /// it and keyframe 0. The delta argument is the fraction of a frame by which the particle
        /// was emitted late. Every variance below is scaled by a fresh random value, so the number
        /// of NextFloat calls per particle is fixed and the random sequence stays aligned.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref Evtero.Particles.Emotion.EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            // vect0 holds random draws. vect1 holds the emit offset, which then becomes the
            // direction.
            Vector2D vect0 = default(Vector2D), vect1;

            // Taken by ref, so the emitter struct is read in place.
            ref Evtero.Particles.Emotion.Emitter emitter = ref layer.Emitter;

            // Maps a NextFloat value in 0..1 to the symmetric range -1..1. For example, 0.25 gives
            // 0.5. The same mapping is used for every variance in this file.
            float random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;

            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random_float_next;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            // position;

            Vector2D vect2 = default(Vector2D);
            // Steps back from the current context position toward the previous one by delta, so
            // particles spawned partway through a frame are spread along the emitter's path. For
            // example, delta 0.25 places EmitPosition a quarter of the way from Position to
            // PrevPosition. A delta of 0 gives exactly Position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vect2);
            Vector2D.Multiply(in vect2, delta, out vect2);

            Vector2D.Add(in emitterContext.Position, in vect2, out (*particle).EmitPosition);

            // The emitter function writes the base offset into vect1. Position variance and the
            // emitter's offset from origin are added next.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out vect1);

            // Each axis gets a jitter of up to plus or minus PositionVariance, using the value in
            // 0..1 rescaled to -1..1.
            vect0.X = random.NextFloat();
            vect1.X += (vect0.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            vect1.X += (emitter.EmitterPosition.X - origin.X);

            vect0.Y = random.NextFloat();
            vect1.Y += (vect0.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            vect1.Y += (emitter.EmitterPosition.Y - origin.Y);

            (*particle).Position.X = transform.A * vect1.X + transform.B * vect1.Y;
            (*particle).Position.Y = transform.C * vect1.X + transform.D * vect1.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // direction

            vect1.X += emitter.DirectionOrigin.X;
            vect1.Y += emitter.DirectionOrigin.Y;

            // A zero vector is not normalized. Such a particle keeps a zero direction, so its
            // speed has no effect and only SpeedInheritance adds velocity.
            if(vect1.X != 0.0f || vect1.Y != 0.0f) {
                Vector2D.Normalize(in vect1, out vect1);
            }

            (*particle).Direction.X = transform.A * vect1.X + transform.B * vect1.Y;
            (*particle).Direction.Y = transform.C * vect1.X + transform.D * vect1.Y;

            // velocity
            random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;

            // From here on, Direction holds a velocity in units per second and is no longer a unit
            // vector.
            float particle_speed = emitter.Speed + emitter.SpeedVariance * random_float_next;
            (*particle).Direction.X *= particle_speed;
            (*particle).Direction.Y *= particle_speed;


            // local dynamic values

            random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random_float_next;

            // Radial and tangential acceleration are fixed per particle here, and StepParticle
            // applies them each step.
            random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random_float_next;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // initialize color

            random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * random_float_next;

            random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * random_float_next;

            random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * random_float_next;

            random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * random_float_next;

            // initialize size

            random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * random_float_next;
            (*particle).RenderSizeX = (*particle).SizeX;

            // rotate

            random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * random_float_next;

            // frame

            random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random_float_next;

            // This FrameSpeed is provisional, because NextKeyFrame, which runs right after
            // InitParticle, overwrites it.
            random_float_next = 1.0f - (float)(random.NextFloat()) * 2.0f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_float_next;
        }

        /// <summary>
        /// frameTime is in milliseconds. Existing particles are advanced or retired first, then
        /// burst and timed emission fill free slots up to the particle limit.
        /// </summary>
        public override unsafe void Update(Evtero.Particles.Emotion.Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // For example, 16 ms gives 0.016 s and a framerate of 62.5, which later turns leftover
            // emission time into a fraction of a frame.
            float timeInSeconds = frameTime * 0.001f;
            float framerate = 1.0f / timeInSeconds;

            // The layer clock drives turbulence evolution for the whole frame.
            layer.ElapsedTime += timeInSeconds;

            // Pins the buffer so raw record pointers stay valid for the whole update.
            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle5750856*) data;

                Evtero.Particles.Emotion.Layer deathLayer = layer.DeathLayer;

                // A single context per frame, shared by every StepParticle call below.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                (*context).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                // The loop runs over the live count, which shrinks when particles are removed.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still before the start of its target keyframe, so
                    // it only needs a physics step.
                    if(ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds)) {
                        StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }else {
                        // The particle crossed a keyframe boundary. False from NextKeyFrame means
                        // it has no keyframe left and it dies.
                        if(!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i])) {
                            // The dying particle seeds a new emitter on the death layer, passing
                            // on its final rendered position, velocity, colour, size and lifetime.
                            ref Evtero.Particles.Emotion.EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            // PrevPosition equals Position, so particles spawned from this emitter
                            // get no path spread in their first frame.
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // ElapsedTime float.MinValue marks a failed probability roll. The
                            // timed emission loop skips such contexts because their time stays
                            // negative.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                            // Swap-remove: the last record fills slot i and the count shrinks, so
                            // the order of particles is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time is taken back off so that the retry through
                            // ProcessLifeTime adds it again and tests it against the new target
                            // keyframe.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Slot i is processed again, whether it now holds a moved particle or the
                        // same particle on its next keyframe. A particle can cross several
                        // keyframes in one frame this way.
                        i--;
                    }
                }

                // Runs once per frame, before any Emit call in the emission loops below.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                Evtero.Particles.Emotion.EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The ParticleLimit is clamped to the buffer capacity, so writes at ParticlesCount
                // stay inside the pinned records.
                uint particle_max_count = (uint) layer.EmitterEnvironment.ParticleLimit;
                if(particle_max_count > layer.Capacity) particle_max_count = layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Pending burst particles, such as a death emitter's initial count, are
                    // emitted at once with delta 0 and are not stepped this frame.
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // If the limit is reached, the rest of EmitParticleCount stays pending for a
                    // later frame.
                    while(emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particle_max_count) {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is the time in seconds between two particles, because it is
                // compared against accumulated seconds. A value of 0 or less disables timed
                // emission.
                float emissionRate = emitterEnvironment.EmissionRate;

                if(emissionRate > 0.0f) {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        float elapsedtime_next = ( emitterContext.ElapsedTime += timeInSeconds );
                        // A context that failed its probability roll never emits over time.
                        if(elapsedtime_next < 0) continue;
                        // A Duration of -1 means the context emits without a time limit.
                        if((emitterEnvironment.Duration != -1.0f && elapsedtime_next > emitterEnvironment.Duration)) continue;

                        // The window check runs only when the window differs from the full span of
                        // 0 to 1. The window is measured against the context's own LifeTime.
                        if(emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f) {
                            float emitStartTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float emitEndTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if(emitterContext.ElapsedTime < emitStartTime || emitterContext.ElapsedTime > emitEndTime) continue;
                        }

                        // EmitCount holds time carried over since the last emitted particle.
                        float emit_time_next = emitterContext.EmitCount + timeInSeconds;

                        // For example, a rate of 0.01 with a carry of 0.005 and a frame of 0.016
                        // gives 0.021. That emits two particles with leftovers of 0.011 and 0.001,
                        // so the first particle is older and is aged and shifted further.
                        while(emit_time_next >= emissionRate && layer.ParticlesCount < particle_max_count) {
                            emit_time_next -= emissionRate;

                            // The leftover, times framerate, is the fraction of a frame since this
                            // particle was due, and it places the particle along the emitter's
                            // path.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emit_time_next * framerate);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emit_time_next);
                            // The retries pass a time of 0 because the leftover time was already
                            // added to the particle's elapsed time.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if(kept) {
                                StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emit_time_next);
                                layer.ParticlesCount++;
                            }
                        }

                        // If the particle limit stopped the loop, the excess is reduced by modulo
                        // so that later frames do not release a backlog in one burst.
                        if(emit_time_next >= emissionRate) emit_time_next %= emissionRate;
                        emitterContext.EmitCount = emit_time_next;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and returns true while the age is still before the
        /// start of the keyframe at KeyFrameIndex, the one the particle is heading to. For example,
        /// LifeTime 2 with StartTimePercent 0.5 gives a boundary at 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, Evtero.Particles.Emotion.KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer scale once per frame, so StepParticle reads them
        /// from the context without rescaling.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in Evtero.Particles.Emotion.PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. Colour, size, rotation and frame move
        /// linearly by the per-second rates set in NextKeyFrame. Then acceleration, velocity and
        /// position are updated, in that order.
        /// </summary>
        protected unsafe void StepParticle(in Evtero.Particles.Emotion.PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            // color

            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            // size

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;

            // angle

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            // frame

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // position

            Vector2D particle_accel = Vector2D.Zero, vect0 = default(Vector2D);

            // Radial acceleration points along Position, away from EmitPosition, and tangential
            // acceleration points along the perpendicular (y, -x). Both are skipped at exactly
            // zero offset, where no direction exists.
            if((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f) {
                Vector2D.Normalize(in (*particle).Position, out vect0);
                Vector2D diff = new Vector2D(vect0.Y, -vect0.X);

                vect0.X *= (*particle).RadialAccel;
                vect0.Y *= (*particle).RadialAccel;

                diff.X *= (*particle).TangentialAccel;
                diff.Y *= (*particle).TangentialAccel;

                particle_accel.X = vect0.X + diff.X;
                particle_accel.Y = vect0.Y + diff.Y;
            }

            particle_accel.X += (*context).Gravity.X;
            particle_accel.Y += (*context).Gravity.Y;

            // The magnetic pull is proportional to the distance from the particle's world position
            // to MagneticPoint.
            float tmp1 = physicsEnvironment.MagneticForce;
            vect0.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * tmp1;
            vect0.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * tmp1;
            Vector2D.Add(in particle_accel, in vect0, out particle_accel);

            // Air resistance acts against the current velocity in proportion to it.
            tmp1 = physicsEnvironment.AirResistance;
            vect0.X = -(*particle).Direction.X * tmp1;
            vect0.Y = -(*particle).Direction.Y * tmp1;

            Vector2D.Add(in particle_accel, in vect0, out particle_accel);

            (*particle).Direction.X += particle_accel.X * timeInSeconds;
            (*particle).Direction.Y += particle_accel.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // The weight grows with the lifetime fraction times BlendAlphaMultiplier. It affects
            // only RenderPosition, so the simulated Position is untouched.
            float alpha = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, alpha, out (*particle).RenderPosition);

            // The turbulence map is sampled at the rendered position, shifted over the layer time
            // by TurbulenceEvolution. Negative coordinates are mirrored by taking absolute values.
            int shiftedVectorX = (int)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * (*context).ElapsedTime);
            int shiftedVectorY = (int)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * (*context).ElapsedTime);
            shiftedVectorX = shiftedVectorX < 0 ? -shiftedVectorX : shiftedVectorX;
            shiftedVectorY = shiftedVectorY < 0 ? -shiftedVectorY : shiftedVectorY;

            int xdiv = shiftedVectorX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int ydiv = shiftedVectorY / physicsEnvironment.TurbulenceMapImageSize.Height;

            // Outside the map, the image tiles in mirrored form, flipping on every odd tile. For
            // example, width 64 and x 70 give tile 1 and remainder 6, which maps to 6 + (63 - 12)
            // = 57.
            int pmImageShiftX = shiftedVectorX - (xdiv * physicsEnvironment.TurbulenceMapImageSize.Width);
            int pmImageShiftY = shiftedVectorY - (ydiv * physicsEnvironment.TurbulenceMapImageSize.Height);
            pmImageShiftX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (pmImageShiftX << 1)) * (xdiv & 1);
            pmImageShiftY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (pmImageShiftY << 1)) * (ydiv & 1);

            // The turbulence fades in over TurbulenceFadeInTime seconds of particle age. For
            // example, an age of 0.25 with a fade-in of 0.5 gives half strength.
            float ivol = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if(ivol > 1.0f) ivol = 1.0f;

            byte* turb_map_image = (byte*)(void*)(IntPtr) physicsEnvironment.TurbulenceMapImage;
            ref readonly var turbulenceMapImageSize = ref physicsEnvironment.TurbulenceMapImageSize;
            // The X component is read at row y and the Y component at the vertically flipped row,
            // both from the same single-byte-per-pixel image.
            vect0.X = (*(turb_map_image + (pmImageShiftX + ((pmImageShiftY * turbulenceMapImageSize.Width)))));
            vect0.Y = (*(turb_map_image + (pmImageShiftX + (((turbulenceMapImageSize.Height - 1 - pmImageShiftY) * turbulenceMapImageSize.Width)))));
            // Multiplying by this factor maps byte 255 to 2 and byte 0 to 0, and subtracting 1
            // gives a range of -1..1.
            Vector2D.Multiply(in vect0, (float)(0.007843138f), out vect0);
            Vector2D.Subtract(in vect0, 1.0f, out vect0);
            // particle_accel is reused here as the turbulence offset. It is added only to
            // RenderPosition, so it does not build up from frame to frame.
            Vector2D.Multiply(in vect0, physicsEnvironment.TurbulenceAffectPosition * ivol, out particle_accel);

            Vector2D.Add(in (*particle).RenderPosition, in particle_accel, out (*particle).RenderPosition);

            float amount = physicsEnvironment.TurbulenceAffectSize * ivol;
            (*particle).RenderSizeX += vect0.X * amount;
            // Negative turbulence on the X component can shrink the rendered size, and the size is
            // clamped at 0.
            if((*particle).RenderSizeX < 0.0f) (*particle).RenderSizeX = 0.0f;
        }

        /// <summary>
        /// Moves a particle to its next keyframe and sets per-second rates so each enabled property
        /// reaches the target keyframe's value, plus variance, exactly when that keyframe starts.
        /// It returns true if the particle continues.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, in Evtero.Particles.Emotion.Emitter emitter, Evtero.Particles.Emotion.KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // On the last keyframe a looping particle restarts at keyframe 0 with elapsed time
            // reset, and otherwise false signals death. A particle with no lifetime dies even with
            // Loopback.
            if((*particle).KeyFrameIndex >= keyframes.Length - 1) {
                // Requiring at least two keyframes keeps the index increment below within the
                // array after a loop reset.
                if(!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0) return false;

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            ref Evtero.Particles.Emotion.KeyFrame2 keyframe0 = ref keyframes[(*particle).KeyFrameIndex];
            // Which properties animate is decided by the flags of the keyframe being left, not the
            // one being entered.
            ParticlesFlags updateFlags = keyframe0.UpdateFlags;

            (*particle).KeyFrameIndex++;

            ref Evtero.Particles.Emotion.KeyFrame2 keyframe1 = ref keyframes[(*particle).KeyFrameIndex];

            float invTime;
            // invTime is one over the time remaining until the target keyframe starts. The
            // particle's elapsed time may already include part of the current frame.
            invTime = 1.0f / (keyframe1.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            float random_value;
            float target_value;

            if((updateFlags & ParticlesFlags.ColorR) != 0) {
                random_value = 1.0f - (float)(random.NextFloat()) * 2.0f;
                // For example, ColorA at 1 with a target of 0 and 0.5 s remaining gives a rate of
                // -2 per second. A channel without its flag gets a rate of 0 and holds its value.
                target_value = keyframe1.Color.R;
                (*particle).DeltaColorR = (target_value + keyframe1.ColorVariance.R * random_value - (*particle).ColorR) * invTime;
            }else {
                (*particle).DeltaColorR = 0.0f;
            }

            if((updateFlags & ParticlesFlags.ColorG) != 0) {
                random_value = 1.0f - (float)(random.NextFloat()) * 2.0f;
                target_value = keyframe1.Color.G;
                (*particle).DeltaColorG = (target_value + keyframe1.ColorVariance.G * random_value - (*particle).ColorG) * invTime;
            }else {
                (*particle).DeltaColorG = 0;
            }

            if((updateFlags & ParticlesFlags.ColorB) != 0) {
                random_value = 1.0f - (float)(random.NextFloat()) * 2.0f;
                target_value = keyframe1.Color.B;
                (*particle).DeltaColorB = (target_value + keyframe1.ColorVariance.B * random_value - (*particle).ColorB) * invTime;
            }else {
                (*particle).DeltaColorB = 0.0f;
            }

            if((updateFlags & ParticlesFlags.ColorA) != 0) {
                random_value = 1.0f - (float)(random.NextFloat()) * 2.0f;
                target_value = keyframe1.Color.A;
                (*particle).DeltaColorA = (target_value + keyframe1.ColorVariance.A * random_value - (*particle).ColorA) * invTime;
            }else {
                (*particle).DeltaColorA = 0.0f;
            }

            // size
            if((updateFlags & ParticlesFlags.SizeX) != 0) {
                random_value = 1.0f - (float)(random.NextFloat()) * 2.0f;
                (*particle).DeltaSizeX = (keyframe1.Size.X + keyframe1.SizeVariance.X * random_value - (*particle).SizeX) * invTime;
            }else {
                (*particle).DeltaSizeX = 0.0f;
            }

            // rotate
            if((updateFlags & ParticlesFlags.Rotate) != 0) {
                random_value = 1.0f - (float)(random.NextFloat()) * 2.0f;
                (*particle).DeltaRotate = (keyframe1.Rotate + keyframe1.RotateVariance * random_value - (*particle).Rotate) * invTime;
            }else {
                (*particle).DeltaRotate = 0.0f;
            }

            // One random value is drawn here whether or not the Frame flag is set, so the random
            // sequence is the same in both cases.
            random_value = 1.0f - (float)(random.NextFloat()) * 2.0f;

            // frame
            if((updateFlags & ParticlesFlags.Frame) != 0) {
                (*particle).FrameSpeed = (keyframe1.Frame + keyframe1.FrameVariance * random_value - (*particle).Frame) * invTime;
            }else {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_value;
            }

            // Reached on every path that did not return false at the last keyframe.
            return true;
        }
    }
}
#pragma warning restore 1591
