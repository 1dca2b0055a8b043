/*
 * Simulates one layer of particles. Each particle is a fixed-size struct stored in the layer's raw
 * byte buffer, and Update reads and writes that buffer through a pointer. Update first ages every
 * live particle. Particles still inside their key frame segment are stepped with StepParticle; the
 * others either start the next segment through NextKeyFrame or are removed by swapping in the last
 * particle. It then emits particles, first the ones queued per emitter context and then new ones
 * at the emitter's rate. Each new particle is built by InitParticle and given its first segment by
 * NextKeyFrame. Particles are only ever added at index ParticlesCount, and ParticlesCount is
 * capped at both ParticleLimit and layer Capacity.
 */
using System.Runtime.CompilerServices;

using Evtero.Utils;





namespace Evtero.Particles.Emotion
{
    /**
     * <summary>Default particle system layer updater.</summary>
     */
    public class LayerUpdater1064552444 : LayerUpdater
    {



        /// <summary>
        /// Update reads layer.ParticlesData as an array of this struct, so this byte size is the
        /// stride that buffer has to be laid out with.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);



        /// <summary>
        /// Fills every base field of a newly emitted particle from the emitter settings plus random
        /// variance. It leaves the per-second deltas to NextKeyFrame, so callers must call
        /// NextKeyFrame right after this. Here delta is the fraction of the frame between the
        /// current and previous emitter positions; for example, 0.25 places the emit point a
        /// quarter of the way back toward PrevPosition.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle7585864* particle,
            float delta
        )
        {

            // Offset from the emit point, before the transform is applied.
            Vector2D pos;

            // Maps a random value r to 1 - 2r, so for r in [0,1] the factor runs from +1 down to
            // -1; each base value below is then spread by up to its variance in either direction.
            float rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D emitPos = default;
            // Computes EmitPosition as Position + (PrevPosition - Position) * delta. This spaces
            // particles emitted within one frame along the emitter's path instead of stacking them
            // at its current position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPos);
            Vector2D.Multiply(in emitPos, delta, out emitPos);
            Vector2D.Add(in emitterContext.Position, in emitPos, out particle->EmitPosition);
            
            // The emitter's shape function supplies the starting offset, which is then jittered
            // and shifted by the emitter position relative to origin.
            emitter.Function.Function(random, emitter, out pos);
        
            float rady;
        
            rady = random.NextFloat();
        
            pos.X += (rady * 2.0f - 1.0f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;
            rady = random.NextFloat();
        
            pos.Y += (rady * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies only the 2x2 part of the transform, with no translation, because Position is
            // an offset that is later added to EmitPosition.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
            
            // RenderPosition is what gets drawn; StepParticle rebuilds it each step from
            // EmitPosition + Position before adding blend and turbulence.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The emission angle in degrees is randomized, converted to radians and turned into a
            // unit vector, which is rotated by the same transform and then scaled by the speed.
            rnd = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(
                MathHelper.ToRadians(emitter.Angle +
                    emitter.AngleVariance * rnd),
                out float cosVar, out float sinVar
            );

            particle->Direction.X = transform.A * cosVar + transform.B * sinVar;
            particle->Direction.Y = transform.C * cosVar + transform.D * sinVar;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Speed scales the unit direction, so Direction holds velocity in units per second
            // from here on.
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel +
                emitter.RadialAccelVariance * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel +
                emitter.TangentialAccelVariance * rnd;
            
            // The inherited emitter velocity is added after the speed scaling, so SpeedInheritance
            // 1 adds the full emitter direction regardless of Speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Each channel mixes key frame 0 with the emitter context's color by ColorInheritance
            // and then adds variance. For example, inheritance 0.25, key value 1 and context value
            // 0 give 0.75 before variance. KeyFrames must have at least one entry.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * rnd;
            
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * rnd;
            
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * rnd;
            
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * rnd;
            
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Size uses the same inheritance blend as color, with SizeInheritance as the weight.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * rnd;
            // The render size starts equal to the simulated size; turbulence later perturbs only
            // the render copy.
            particle->RenderSizeX = particle->SizeX;
            
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * rnd;
            particle->RenderSizeY = particle->SizeY;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Starting frame comes from key frame 0. The frame speed below can be replaced by
            // NextKeyFrame when the segment interpolates Frame.
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;

        }






        /// <summary>
        /// Advances all particles by one frame and then emits. frameTime is in milliseconds. Both
        /// loops write new particles at index ParticlesCount, so the count must be increased only
        /// after a slot is fully set up.
        /// </summary>
        public override unsafe void Update(
            Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform,
            float frameTime
        )
        {

            // Converts milliseconds to seconds; deltaTimeInv converts leftover emission time into
            // the frame fraction that InitParticle expects.
            float deltaTime = frameTime * 0.001f;
            float deltaTimeInv = 1.0f / deltaTime;

            // Pins the managed byte buffer so it can be indexed as a particle array for the whole
            // update.
            fixed (byte* particles_ = layer.ParticlesData)
            {

                Particle7585864* particles = (Particle7585864*) particles_;

                Emitter emitter = layer.Emitter;

                // ParticlesCount changes inside this loop, so the bound is read again on every
                // pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {

                    // Adds deltaTime to the particle's age; it returns true while the particle is
                    // still before the end of its current segment.
                    if (ProcessLifeTime(&particles[i], emitter.KeyFrames, deltaTime))
                    {

                        StepParticle(emitter, &particles[i], deltaTime);

                    }
                    else
                    {
                        // Try to animate to next key frame
                        if (!NextKeyFrame(random, emitter, &particles[i]))
                        {
                            // Replace the dead particle with the last one
                            layer.ParticlesCount--;
                            // Swap-remove: order is not kept, and the moved particle, not yet aged
                            // this frame, is then processed in slot i.
                            particles[i] = particles[layer.ParticlesCount];

                        }
                        else
                        {
                            // Undoes the age increase, because the i-- below makes ProcessLifeTime
                            // add deltaTime again to the same slot. The retry then checks the same
                            // age against the new segment's end.
                            particles[i].ElapsedTime -= deltaTime;
                        }

                        // Process the same slot again
                        i--;
                    }

                }

                // Now particle emitting
                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // Capping the limit at Capacity keeps every write at particles[ParticlesCount]
                // inside the buffer. A negative ParticleLimit cast to uint becomes very large and
                // so also ends up at Capacity.
                uint particleLimit = (uint) emitter.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // First emit all particles that emittent in the emitter
                // Because emitter functions can be random
                // Drift functions can move particles a good distance
                // I found that is visual better when we at first
                // emitting prepared particles, not the new ones
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Taken by reference so that decrementing EmitParticleCount and advancing time
                    // are stored back into the array.
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 &&
                        layer.ParticlesCount < particleLimit
                    )
                    {

                        // Queued particles use delta 0, so they start at the emitter's current
                        // position and are not aged this frame.
                        InitParticle(
                            random, emitter, ref emitterContext, origin, transform,
                            &particles[layer.ParticlesCount], 0
                        );

                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);


                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }

                }

                // EmissionRate is the time in seconds between emissions, not a count per second;
                // zero or less turns off timed emission.
                float emissionRate = emitter.EmissionRate;
                if (emissionRate > 0.0f)
                {

                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // Each context's age grows by deltaTime even when it emits nothing this
                        // frame.
                        float elapsedTime = emitterContext.ElapsedTime =
                            emitterContext.ElapsedTime + deltaTime;

                        // A Duration of -1 means no time limit.
                        if (emitter.Duration != -1 && elapsedTime > emitter.Duration)
                        {
                            continue;
                        }

                        // The emission window is a share of the context's lifetime; for example,
                        // 0.2 and 0.8 of 5 seconds allow emission from 1 s up to but not including
                        // 4 s.
                        float startEmitTimeInSeconds =
                            emitter.StartEmitTimePercent * emitterContext.LifeTime;

                        float endEmitTimeInSeconds =
                            emitter.EndEmitTimePercent * emitterContext.LifeTime;

                        // Skipping here also leaves EmitCount unchanged, so leftover time is kept
                        // until emission resumes.
                        if (emitterContext.ElapsedTime < startEmitTimeInSeconds ||
                            emitterContext.ElapsedTime >= endEmitTimeInSeconds
                        ) {

                            continue;

                        }

                        // EmitCount holds leftover time from earlier frames. For example, leftover
                        // 0.05 s, deltaTime 0.2 s and rate 0.1 s give 0.25. That emits one
                        // particle with 0.15 s of leftover time, then another with 0.05 s.
                        float emitTime = emitterContext.EmitCount + deltaTime;

                        while (emitTime >= emissionRate &&
                            layer.ParticlesCount < particleLimit
                        ) {

                            // Emit new particle
                            emitTime = emitTime - emissionRate;
                            // After subtraction, emitTime is how long ago in this frame the
                            // particle was born. Dividing by deltaTime gives the path fraction; in
                            // the example, 0.15 / 0.2 = 0.75 of the way back toward PrevPosition.
                            InitParticle(
                                random, emitter, ref emitterContext, origin, transform,
                                &particles[layer.ParticlesCount], emitTime * deltaTimeInv
                            );

                            NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
                            
                            // Ages the new particle by the time since its birth. If that already
                            // passes its first segment end, ParticlesCount is not increased, so
                            // the slot is reused and the particle is dropped.
                            if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emitTime))
                            {

                                StepParticle(emitter, &particles[layer.ParticlesCount], emitTime);

                                layer.ParticlesCount++;
                            }

                        }

                        // Only true when the particle limit stopped the loop. Reducing the
                        // remainder below one interval stops a backlog from bursting out later;
                        // for example, 0.35 with rate 0.1 becomes 0.05.
                        if (emitTime >= emissionRate)
                        {
                            emitTime%=emissionRate;
                        }

                        emitterContext.EmitCount = emitTime;
                    }
                }
            }
        }






        /**
         * <summary>
         * Core function to update particle with it delta time
         *
         * If particle reach the end of its current key frame, function returns false
         * That is a signal to move to the next key frame or remove the particle
         * </summary>
         */
        protected unsafe bool ProcessLifeTime(
            Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds
        ) {

            // The current segment ends at the start time of the key frame at KeyFrameIndex, which
            // NextKeyFrame has already moved to the target frame. For example, LifeTime 2 and
            // StartTimePercent 0.5 end it at 1 second.
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);

        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. Color and size change linearly by the deltas
        /// from NextKeyFrame. Velocity gains radial, tangential, gravity, magnetic and
        /// air-resistance acceleration, is damped by viscosity, and then moves Position. The render
        /// position and size are rebuilt each step, so blend and turbulence offsets never build up
        /// in Position or Size.
        /// </summary>
        protected unsafe void StepParticle(
            Emitter description, Particle7585864* particle, float timeInSeconds
        ) {
            // Color

            particle->ColorR = particle->ColorR + particle->DeltaColorR * timeInSeconds;
            particle->ColorG = particle->ColorG + particle->DeltaColorG * timeInSeconds;
            particle->ColorB = particle->ColorB + particle->DeltaColorB * timeInSeconds;
            particle->ColorA = particle->ColorA + particle->DeltaColorA * timeInSeconds;

            // Size

            particle->SizeX = particle->SizeX + particle->DeltaSizeX * timeInSeconds;
            // Resetting the render size each step discards the previous step's turbulence change.
            particle->RenderSizeX = particle->SizeX;

            particle->SizeY = particle->SizeY + particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            // Frame

            particle->Frame = particle->Frame + timeInSeconds * particle->FrameSpeed;

            // Acceleration
            Vector2D acc = Vector2D.Zero;

            // Radial acceleration
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {

                // Radial and tangential acceleration need a direction away from the emit point, so
                // they are skipped when the offset is exactly zero.
                Vector2D normRadial = default;
                Vector2D.Normalize(in particle->Position, out normRadial);

                // (y, -x) is the radial direction turned 90 degrees, giving the tangential axis.
                Vector2D normTangential = new Vector2D(normRadial.Y, -normRadial.X);

                normRadial.X *= particle->RadialAccel;
                normRadial.Y *= particle->RadialAccel;

                normTangential.X *= particle->TangentialAccel;
                normTangential.Y *= particle->TangentialAccel;

                acc.X = normRadial.X + normTangential.X;
                acc.Y = normRadial.Y + normTangential.Y;

            }

            // Gravity is added as a constant acceleration, whatever the particle's position.
            acc.X += description.Gravity.X;
            acc.Y += description.Gravity.Y;

            // Magnetic acceleration

            Vector2D magtmp;

            // The magnetic pull grows linearly with the distance from the particle's simulated
            // position, EmitPosition + Position, to MagneticPoint.
            magtmp.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            magtmp.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

            Vector2D.Add(in acc, in magtmp, out acc);

            // Air resistance
            Vector2D airResistance;

            // Air resistance is a deceleration proportional to the current velocity, opposite to
            // it.
            airResistance.X = -(particle->Direction.X) * description.AirResistance;
            airResistance.Y = -(particle->Direction.Y) * description.AirResistance;

            Vector2D.Add(in acc, in airResistance, out acc);

            // Set direction
            particle->Direction.X += acc.X * timeInSeconds;
            // Velocity is updated before position, so the acceleration of this step already
            // affects this step's movement.
            particle->Direction.Y += acc.Y * timeInSeconds;

            // Viscosity is a damping factor per millisecond, raised to the number of whole
            // milliseconds in the step; a 16.9 ms step uses exponent 16.
            float viscosity = MathHelper.Power(
                description.Viscosity, (int) (timeInSeconds * 1000.0f)
            );

            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            // Apply direction to the particle
            particle->Position.X += particle->Direction.X * timeInSeconds;
            // Wind shifts position directly without changing velocity, so it never builds up in
            // Direction.
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            // The render position is rebuilt from the simulated position before the visual offsets
            // are applied.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with age; at half the lifetime and a multiplier of 1 it is
            // 0.5.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;

            // Pulls the drawn position toward BlendPosition by that weight. Only RenderPosition
            // changes, so the simulation path is unaffected.
            Vector2D.Mix(
                in particle->RenderPosition, in description.BlendPosition, blendAlpha,
                out particle->RenderPosition
            );

            Vector2D infPos;

            // Converts the render position to coordinates relative to the turbulence area, where 0
            // to 1 on both axes is inside it.
            infPos.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            infPos.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            // Turbulence applies only inside the half-open area.
            if (infPos.X >= 0 && infPos.Y >= 0 && infPos.X < 1.0f && infPos.Y < 1.0f)
            {
                // Turbulence strength rises linearly over TurbulenceFadeInTime seconds of particle
                // age and is then capped at full strength.
                float factor = particle->ElapsedTime / description.TurbulenceFadeInTime;
                
                if (factor > 1)
                {
                    factor = 1;
                }

                // The map is read as one byte per texel, in rows of TurbulenceMapImageSize.Width
                // bytes.
                byte* image = (byte*) (void*) description.TurbulenceMapImage;

                // First sample at (x, y) in the map.
                float value = (float) image[(int) (infPos.X * description.TurbulenceMapImageSize.Width) + (int) (infPos.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                // Second sample with the roles of x and y swapped, giving a second value for the Y
                // axis.
                float value2 = (float) image[(int) (infPos.Y * description.TurbulenceMapImageSize.Width) + (int) (infPos.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];

                // Scales the bytes to 0 to 1.
                value *= 1 / 255.0f;
                value2 *= 1 / 255.0f;

                // Maps each sample to -1 to 1; byte 255 gives +1 and byte 0 gives -1.
                infPos.X = value * 2.0f - 1.0f;
                infPos.Y = value2 * 2.0f - 1.0f;

                // The offset is at most TurbulenceAffectPosition in each axis, scaled by the
                // fade-in factor.
                Vector2D.Multiply(in infPos, description.TurbulenceAffectPosition * factor, out infPos);
                Vector2D.Add(in particle->RenderPosition, in infPos, out particle->RenderPosition);

                // The same samples also change the drawn size, scaled by TurbulenceAffectSize and
                // the fade-in factor.
                float realTurbulenceSize = description.TurbulenceAffectSize * factor;
                value = value * 2.0f - 1.0f;
                value *= realTurbulenceSize;
                particle->RenderSizeX += value;
                // Render sizes are clamped at zero so a strong negative sample cannot make them
                // negative.
                if (particle->RenderSizeX < 0)
                {
                    particle->RenderSizeX = 0;
                }

                value2 = value2 * 2.0f - 1.0f;
                value2 *= realTurbulenceSize;
                particle->RenderSizeY += value2;
                if (particle->RenderSizeY < 0)
                {
                    particle->RenderSizeY = 0;
                }
            }
        }

        /// <summary>
        /// Starts the next key frame segment by storing per-second changes. These changes make each
        /// flagged value reach the target key frame, plus variance, exactly when the segment ends.
        /// Returns false when the last key frame is reached and the emitter does not loop, or when
        /// there are fewer than two key frames.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7585864* particle)
        {

            // If last keyframe, then loop back or let the particle die
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {

                // Looping needs at least two key frames and a positive lifetime; otherwise the
                // particle ends here.
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                // Get first KeyFrame Index
                particle->KeyFrameIndex = 0;
                // Resetting the age makes the loop's segment times count from zero again.
                particle->ElapsedTime = 0;

            }

            // The update flags of the key frame being left decide which values change during this
            // segment.
            ref KeyFrame2 keyFrameStart = ref emitter.KeyFrames[particle->KeyFrameIndex];
            ParticlesFlags flags = keyFrameStart.UpdateFlags;

            particle->KeyFrameIndex++;

            float invKeyFrameSpan;

            // First we calculate current key frame ending time
            ref KeyFrame2 keyFrameEnd = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The span is the target frame's end time minus the current age, so values reach their
            // target exactly at the segment end. For example, LifeTime 2, target 0.5 and age 0.2
            // give a span of 0.8 s, and a change from 0.2 to 1.0 gives a delta of 1.0 per second.
            invKeyFrameSpan = 1.0f / (keyFrameEnd.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                float rnd = 1.0f - random.NextFloat() * 2.0f;
                float argb = keyFrameEnd.Color.R;

                // Variance is drawn again at each key frame, so each particle gets its own target
                // value.
                particle->DeltaColorR = (argb + keyFrameEnd.ColorVariance.R * rnd - particle->ColorR) * invKeyFrameSpan;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                float rnd = 1.0f - random.NextFloat() * 2.0f;
                float argb = keyFrameEnd.Color.G;

                particle->DeltaColorG = (argb + keyFrameEnd.ColorVariance.G * rnd - particle->ColorG) * invKeyFrameSpan;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                float rnd = 1.0f - random.NextFloat() * 2.0f;
                float argb = keyFrameEnd.Color.B;

                particle->DeltaColorB = (argb + keyFrameEnd.ColorVariance.B * rnd - particle->ColorB) * invKeyFrameSpan;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                float rnd = 1.0f - random.NextFloat() * 2.0f;
                float argb = keyFrameEnd.Color.A;

                particle->DeltaColorA = (argb + keyFrameEnd.ColorVariance.A * rnd - particle->ColorA) * invKeyFrameSpan;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float rnd = 1.0f - random.NextFloat() * 2.0f;
                float xy = keyFrameEnd.Size.X;

                particle->DeltaSizeX = (xy + keyFrameEnd.SizeVariance.X * rnd - particle->SizeX) * invKeyFrameSpan;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                float rnd = 1.0f - random.NextFloat() * 2.0f;
                float xy = keyFrameEnd.Size.Y;

                particle->DeltaSizeY = (xy + keyFrameEnd.SizeVariance.Y * rnd - particle->SizeY) * invKeyFrameSpan;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            // Drawn before the flag test, so one random value is used up either way and the random
            // sequence stays the same.
            float rndFs = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrameEnd.Frame + keyFrameEnd.FrameVariance * rndFs - particle->Frame) * invKeyFrameSpan;
            }
            else
            {
                // Without Frame interpolation, frame speed is drawn again from the emitter's base
                // speed and variance.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rndFs;
            }


            // Also returned after looping back to the first key frame.
            return true;
        }
    }
}
