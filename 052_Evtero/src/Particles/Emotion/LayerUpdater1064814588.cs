/*
 * Runs a particle layer whose particles live as raw Particle7848008 records in the layer's byte
 * buffer. Update ages and moves each live particle, advances expired ones to their next keyframe
 * or removes them, then spawns new ones from each emitter context: first pending burst counts,
 * then at the emission rate. InitParticle seeds a particle from the emitter with random spread per
 * field. NextKeyFrame then sets per-second change rates toward the next keyframe, and StepParticle
 * applies those rates plus forces and turbulence. A new particle must pass through InitParticle
 * and NextKeyFrame before StepParticle runs, because StepParticle reads the rates NextKeyFrame
 * writes.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
    public unsafe class LayerUpdater1064814588 : LayerUpdater {
        /// <summary>
        /// Update casts ParticlesData to Particle7848008*, so the buffer is read in strides of this
        /// many bytes.
        /// </summary>
        public override int ParticleSize => sizeof (Particle7848008);
        
        
        protected unsafe void InitParticle (XorshiftRandom random, Emitter emitter,
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle,
            float delta) {
            {
                // 1 - 2r maps r = 0 to 1, r = 0.5 to 0 and r = 1 to -1, so a variance setting V
                // spreads a value over base ± V.
                var variance = 1f - random.NextFloat () * 2f;

                // Example: LifeTime 2 and LifeTimeVariance 0.5 with variance -0.4 gives 2 + 0.5 *
                // -0.4 = 1.8 seconds.
                particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * variance);
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            Vector2D prevPosition;
            // The emit point lies between the current and previous emitter positions: delta 0
            // gives Position and delta 1 gives PrevPosition. With Position (10,0), PrevPosition
            // (0,0) and delta 0.25 the result is (7.5,0). This spreads rate-spawned particles
            // along the emitter's path over the frame.
            Vector2D.Subtract (in emitterContext.PrevPosition, in emitterContext.Position, out prevPosition);
            Vector2D.Multiply (in prevPosition, delta, out prevPosition);
            Vector2D.Add (in emitterContext.Position, in prevPosition, out particle->EmitPosition);
            // The emitter's function supplies the base spawn offset. Position variance and the
            // emitter's offset from origin are then added per axis.
            emitter.Function.Function (random, emitter, out var basePosition);
            Vector2D positionVariance;
            positionVariance.X = random.NextFloat ();
            // Unlike the 1 - 2r form used elsewhere, (2r - 1) maps r = 0 to -1.
            basePosition.X += ((positionVariance.X * 2f) - 1f) * emitter.PositionVariance.X;
            basePosition.X += emitter.EmitterPosition.X - origin.X;
            positionVariance.Y = random.NextFloat ();
            basePosition.Y += ((positionVariance.Y * 2f) - 1f) * emitter.PositionVariance.Y;
            basePosition.Y += emitter.EmitterPosition.Y - origin.Y;
            // Position is a local offset passed through the 2x2 transform with no translation. The
            // drawn point is always EmitPosition + Position.
            particle->Position.X = ((transform.A * basePosition.X) + (transform.B * basePosition.Y));
            particle->Position.Y = ((transform.C * basePosition.X) + (transform.D * basePosition.Y));
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            var directionVariance = 1f - (random.NextFloat () * 2f);

            // The angle is in degrees. The unit direction goes through the same transform, so a
            // scaling transform also scales the launch speed.
            MathHelper.CosSin (MathHelper.ToRadians (emitter.Angle + (emitter.AngleVariance * directionVariance)),
                out var angleX, out var angleY);
            particle->Direction.X = (transform.A * angleX) + (transform.B * angleY);
            particle->Direction.Y = (transform.C * angleX) + (transform.D * angleY);
            directionVariance = 1f - (random.NextFloat () * 2f);
            var speed = (emitter.Speed + (emitter.SpeedVariance * directionVariance));
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            directionVariance = 1f - (random.NextFloat () * 2f);
            // Radial and tangential accelerations are fixed per particle here. StepParticle
            // applies them relative to the particle's local Position.
            particle->RadialAccel = (emitter.RadialAccel + (emitter.RadialAccelVariance * directionVariance));
            
            directionVariance = 1f - (random.NextFloat () * 2f);
            particle->TangentialAccel = (emitter.TangentialAccel + (emitter.TangentialAccelVariance * directionVariance));
            // Inherited emitter motion is added after the speed scaling, so SpeedInheritance is
            // not multiplied by the particle's speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            {
                var variance = 1f - (random.NextFloat () * 2f);
                // Each channel blends keyframe 0 with the emitter context by ColorInheritance and
                // then adds variance. For example, inheritance 0.25, keyframe R 1 and context R
                // 0.2 give 0.75 + 0.05 = 0.8. This requires KeyFrames to have at least one entry.
                particle->ColorR =
                    emitter.KeyFrames [0].Color.R * (1f - emitter.ColorInheritance) +
                    emitterContext.Color.R * emitter.ColorInheritance;
                particle->ColorR += emitter.KeyFrames [0].ColorVariance.R * variance;

                variance = 1f - (random.NextFloat () * 2f);
                particle->ColorG =
                    emitter.KeyFrames [0].Color.G * (1f - emitter.ColorInheritance) +
                    emitterContext.Color.G * emitter.ColorInheritance;
                particle->ColorG += emitter.KeyFrames [0].ColorVariance.G * variance;

                variance = 1f - (random.NextFloat () * 2f);
                particle->ColorB =
                    emitter.KeyFrames [0].Color.B * (1f - emitter.ColorInheritance) +
                    emitterContext.Color.B * emitter.ColorInheritance;
                particle->ColorB += emitter.KeyFrames [0].ColorVariance.B * variance;

                variance = 1f - (random.NextFloat () * 2f);
                particle->ColorA =
                    emitter.KeyFrames [0].Color.A * (1f - emitter.ColorInheritance) +
                    emitterContext.Color.A * emitter.ColorInheritance;
                particle->ColorA += emitter.KeyFrames [0].ColorVariance.A * variance;

                variance = 1f - (random.NextFloat () * 2f);
                particle->SizeX =
                    emitter.KeyFrames [0].Size.X * (1f - emitter.SizeInheritance) +
                    emitterContext.Size.X * emitter.SizeInheritance;
                particle->SizeX += emitter.KeyFrames [0].SizeVariance.X * variance;
                // RenderSize starts equal to Size. Turbulence in StepParticle only offsets the
                // render copy, so the base size keeps its keyframe path.
                particle->RenderSizeX = particle->SizeX;

                variance = 1f - (random.NextFloat () * 2f);
                particle->SizeY =
                    emitter.KeyFrames [0].Size.Y * (1f - emitter.SizeInheritance) +
                    emitterContext.Size.Y * emitter.SizeInheritance;
                particle->SizeY += emitter.KeyFrames [0].SizeVariance.Y * variance;
                particle->RenderSizeY = particle->SizeY;

                variance = 1f - (random.NextFloat () * 2f);
                particle->Rotate = emitter.KeyFrames [0].Rotate +
                                    emitter.KeyFrames [0].RotateVariance * variance;

                variance = 1f - (random.NextFloat () * 2f);
                particle->Frame = emitter.KeyFrames [0].Frame +
                                    emitter.KeyFrames [0].FrameVariance * variance;

                variance = 1f - (random.NextFloat () * 2f);
                // This is only a starting rate; NextKeyFrame, which callers run right after,
                // overwrites FrameSpeed.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }
        }

        
        public override void Update (Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            float frameTime) {
            // frameTime is in milliseconds: 16 ms becomes 0.016 s. inv_delta turns leftover spawn
            // time into a fraction of the frame.
            var delta = frameTime        * 0.001f;
            var inv_delta    = 1f / delta;

            fixed (
                byte* particlesData = layer.ParticlesData
            ) {
                var particles   = (Particle7848008*)particlesData;
                var description = layer.Emitter;

                for (var i = 0 ; i < layer.ParticlesCount ; i++) {
                    // True while the particle's age is still inside its current keyframe segment.
                    if (ProcessLifeTime (particles + i, description.KeyFrames, delta)) {
                        //Move forward through time
                        StepParticle (description, particles + i, delta);
                    }
                    else {
                        //Particle has expired(reached the end of it's life), remove it or cycle it around.
                        if (!NextKeyFrame (random, description, particles + i)) {
                            //No cycle, remove it
                            layer.ParticlesCount--;
                            // Swap-remove: the last particle moves into slot i, so order is not
                            // kept and the moved particle is processed through the i-- below.
                            particles [i] = particles [layer.ParticlesCount];
                        }
                        else
                        {
                            // NextKeyFrame either kept the age or reset it to 0 on loopback.
                            // Subtracting delta cancels the delta ProcessLifeTime adds again when
                            // slot i is reprocessed. This lets a particle cross several short
                            // keyframes in one frame.
                            particles[i].ElapsedTime -= delta;
                        }

                        // Reprocess the same slot, which now holds either the advanced particle or
                        // the one swapped in.
                        i--;
                    }
                }

                var emitterContexts = layer.EmitterContexts;
                // The spawn cap is ParticleLimit clamped to the buffer Capacity. A negative limit
                // such as -1 casts to 4294967295 and is then clamped.
                var emitterCount    = (uint)description.ParticleLimit;

                if (emitterCount > layer.Capacity) {
                    emitterCount = (uint)layer.Capacity;
                }

                // Bursts spawn with delta 0 at the emitter's current position. Anything not
                // spawned because of the cap stays in EmitParticleCount for a later frame.
                for (var i = 0 ; i < layer.EmittersCount ; i++) {
                    ref var emitterContext = ref emitterContexts [i];
                    while ((emitterContext.EmitParticleCount) > 0 &&
                           (layer.ParticlesCount < emitterCount)) {
                        InitParticle (random, description, ref emitterContext,
                            origin, transform, particles + layer.ParticlesCount,
                            0f);
                        NextKeyFrame (random, description, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate acts as seconds between particles: counter collects time and each
                // spawn spends one interval.
                var emissionRate = description.EmissionRate;

                if (emissionRate > 0f) {
                    
                    for (var i = 0 ; i < layer.EmittersCount ; i++) {
                        ref var emitterContext = ref emitterContexts [i];

                        // The context's age advances every frame, even outside the emission
                        // window. A Duration of -1 means no time limit.
                        emitterContext.ElapsedTime += delta;
                        if ((description.Duration != -1f) &&
                            emitterContext.ElapsedTime > description.Duration) {
                            continue;
                        }

                        // The window is a fraction of the context lifetime. For example, 0.1 and
                        // 0.9 of 10 s emit only from 1 s up to, but not including, 9 s.
                        var startEmitTime = description.StartEmitTimePercent *
                                            emitterContext.LifeTime;
                        var endEmitTime = description.EndEmitTimePercent *
                                          emitterContext.LifeTime;

                        if (emitterContext.ElapsedTime < startEmitTime ||
                            emitterContext.ElapsedTime >= endEmitTime) {
                            continue;
                        }

                        // Example: rate 0.01, EmitCount 0.005 and delta 0.016 give counter 0.021.
                        // That spawns two particles, at leftovers 0.011 and 0.001.
                        var counter = emitterContext.EmitCount + delta;
                        while (counter >= emissionRate &&
                               layer.ParticlesCount < emitterCount) {
                            counter -= emissionRate;
                            // Leftover time as a fraction of the frame: 0.011 / 0.016 ≈ 0.69.
                            // Older spawns sit nearer the emitter's previous position.
                            var counterDelta = counter * inv_delta;

                            InitParticle (random, description, ref emitterContext,
                                origin,
                                transform, particles + layer.ParticlesCount, counterDelta);
                            NextKeyFrame (random, description,
                                particles + layer.ParticlesCount);

                            //Move particle forward in time for time since it's creation
                            if (ProcessLifeTime (particles + layer.ParticlesCount,
                                description.KeyFrames, counter)) {
                                StepParticle (description,
                                    particles + layer.ParticlesCount,
                                    counter);
                                layer.ParticlesCount++;
                            }
                        }

                        // When the cap stopped spawning, whole unspent intervals are dropped so
                        // they do not burst out later. For example, 0.035 % 0.01 leaves 0.005.
                        if (counter >= emissionRate) {
                            counter %= emissionRate;
                        }

                        emitterContext.EmitCount = counter;
                    }
                }
            }
        }

        
        /// <summary>
        /// The segment ends at the target keyframe's StartTimePercent times LifeTime. With LifeTime
        /// 2 and 0.5, it returns false once the age reaches 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime (Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames [particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// The Delta fields are per-second rates set by NextKeyFrame, so each property moves
        /// linearly toward its keyframe target.
        /// </summary>
        protected unsafe void StepParticle (Emitter description, Particle7848008* particle, float timeInSeconds) {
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

            Vector2D totalAccelleration = Vector2D.Zero, accelleration, velocitydefference;
            // Radial and tangential pushes need a direction from the local origin, so they are
            // skipped when the particle sits exactly on it. left turns the unit normal a quarter
            // turn: (1,0) becomes (0,-1).
            if (particle->Position.X != 0 || particle->Position.Y != 0) {            
                Vector2D.Normalize(in particle->Position, out Vector2D normal);
                Vector2D left = new Vector2D(normal.Y, -normal.X);
                normal.X *= particle->RadialAccel; normal.Y *= particle->RadialAccel;
                left.X *= particle->TangentialAccel; left.Y *= particle->TangentialAccel;

                totalAccelleration.X = normal.X + left.X;
                totalAccelleration.Y = normal.Y + left.Y;
            }

            totalAccelleration.X += description.Gravity.X;
            totalAccelleration.Y += description.Gravity.Y;

            // The magnetic pull grows linearly with the distance from the particle's world point
            // (EmitPosition + Position) to MagneticPoint.
            accelleration.X = ((description.MagneticPoint.X - particle->EmitPosition.X -
                                particle->Position.X) * description.MagneticForce);
            accelleration.Y = ((description.MagneticPoint.Y - particle->EmitPosition.Y -
                                particle->Position.Y) * description.MagneticForce);

            Vector2D.Add(in totalAccelleration, in accelleration, out totalAccelleration);

            // Air resistance is linear drag against the current velocity.
            velocitydefference.X = -particle->Direction.X * description.AirResistance;
            velocitydefference.Y = -particle->Direction.Y * description.AirResistance;

            Vector2D.Add(in totalAccelleration, in velocitydefference, out totalAccelleration);

            particle->Direction.X += totalAccelleration.X * timeInSeconds;
            particle->Direction.Y += totalAccelleration.Y * timeInSeconds;

            // The damping exponent is the step in whole milliseconds, truncated. A 16.7 ms step
            // with Viscosity 0.99 gives 0.99^16 ≈ 0.85.
            var viscosity    = MathHelper.Power (description.Viscosity, (int)(timeInSeconds * 1000));

            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;


            // Wind moves Position directly, so viscosity and drag do not reduce it.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;


            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend grows with age. At age 1 of 2 s with BlendAlphaMultiplier 0.5 it is 0.25.
            // Only RenderPosition is blended toward BlendPosition; Position keeps the simulated
            // value.
            var frameMix = (particle->ElapsedTime / particle->LifeTime) *
                            description.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, frameMix,
                out particle->RenderPosition);

            Vector2D turbulenceCoord;
            // These are normalized coordinates inside TurbulenceArea. Turbulence applies only when
            // both fall in [0,1).
            turbulenceCoord.X = (particle->RenderPosition.X - description.TurbulenceArea.X) /
                                description.TurbulenceArea.Width;
            turbulenceCoord.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) /
                                description.TurbulenceArea.Height;

            if (turbulenceCoord.X >= 0 && turbulenceCoord.Y >= 0 &&
                turbulenceCoord.X < 1f && turbulenceCoord.Y < 1f) {
                // The turbulence effect ramps from 0 to full over TurbulenceFadeInTime seconds of
                // particle age.
                var mix = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (mix > 1f) {
                    mix = 1f;
                }

                // The map is read as one byte per pixel, row-major, with
                // TurbulenceMapImageSize.Width bytes per row.
                var    data  = (byte*)description.TurbulenceMapImage;

                // On a 64x64 map at (0.5, 0.25) this reads index 32 + 16 * 64 = 1056. The second
                // read swaps the axes, giving 16 + 32 * 64 = 2064, so the Y offset uses a
                // different sample.
                var turbulencePower =
                    (float)data [
                        (int)(turbulenceCoord.X * description.TurbulenceMapImageSize.Width) +
                        (int)(turbulenceCoord.Y * description.TurbulenceMapImageSize.Height) *
                        description.TurbulenceMapImageSize.Width];
                var turbulencePower2 =
                    (float)data [
                        (int)(turbulenceCoord.Y * description.TurbulenceMapImageSize.Width) +
                        (int)(turbulenceCoord.X * description.TurbulenceMapImageSize.Height) *
                        description.TurbulenceMapImageSize.Width];

                // Multiplying by 1/255 maps a byte of 0..255 to 0..1. The next step maps that to
                // -1..1, so byte 0 gives -1 and byte 255 gives 1.
                turbulencePower *= 0.003921569f;
                turbulencePower2 *= 0.003921569f;

                turbulenceCoord.X = (turbulencePower * 2) - 1;
                turbulenceCoord.Y = (turbulencePower2 * 2) - 1;

                Vector2D.Multiply(in turbulenceCoord,
                    description.TurbulenceAffectPosition * mix,
                    out turbulenceCoord);
                Vector2D.Add(in particle->RenderPosition, in turbulenceCoord,
                    out particle->RenderPosition);

                // Size uses the same samples, scaled by TurbulenceAffectSize. Render sizes are
                // clamped at 0 so a negative push cannot flip them.
                var turbulenceMix = description.TurbulenceAffectSize * mix;
                turbulencePower = ((turbulencePower * 2) - 1) * turbulenceMix;
                particle->RenderSizeX += turbulencePower;
                if (particle->RenderSizeX < 0) {
                    particle->RenderSizeX = 0f;
                }

                turbulencePower2 = ((turbulencePower2 * 2) - 1) * turbulenceMix;
                particle->RenderSizeY += turbulencePower2;
                if (particle->RenderSizeY < 0) {
                    particle->RenderSizeY = 0f;
                }
            }
        }

        
        /// <summary>
        /// Advances the particle to its next keyframe and sets the per-second rates that reach that
        /// keyframe's values at its start time. On the last keyframe it wraps to keyframe 0 with
        /// age 0 when Loopback is set. Otherwise it returns false and the caller removes the
        /// particle.
        /// </summary>
        protected unsafe bool NextKeyFrame (XorshiftRandom random, Emitter emitter, Particle7848008* particle) {
            //a check incase it gets called somewhere it shouldn't
            if (particle->KeyFrameIndex >= (emitter.KeyFrames.Length - 1))
            {
                //don't cycle around, we're done here
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            // The flags of the keyframe being left choose which properties animate during the
            // coming segment.
            ref var previous = ref emitter.KeyFrames [particle->KeyFrameIndex];
            var flags = previous.UpdateFlags;

            particle->KeyFrameIndex++;
            ref var current = ref emitter.KeyFrames [particle->KeyFrameIndex];

            // This is the reciprocal of the seconds left until the target keyframe. For example,
            // target alpha 0, current alpha 1, segment end 1.5 s and age 0.5 s give a rate of -1
            // per second.
            var remainingTime =
                1f / ((current.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);

            float variance, next;
            #region COLOR

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                //Apply random variance to the ending color, this is how color is randomized over time
                variance = 1f - (random.NextFloat () * 2f);
                next = current.Color.R;

                particle->DeltaColorR = ((next + (current.ColorVariance.R * variance)) -
                                            particle->ColorR) * remainingTime;
            }
            else
            {
                // With the flag clear, this channel stays constant for the segment.
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - (random.NextFloat () * 2f);
                next = current.Color.G;

                particle->DeltaColorG = ((next + (current.ColorVariance.G * variance)) -
                                            particle->ColorG) * remainingTime;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - (random.NextFloat () * 2f);
                next = current.Color.B;

                particle->DeltaColorB = ((next + (current.ColorVariance.B * variance)) -
                                            particle->ColorB) * remainingTime;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - (random.NextFloat () * 2f);
                next = current.Color.A;

                particle->DeltaColorA = ((next + (current.ColorVariance.A * variance)) -
                                            particle->ColorA) * remainingTime;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }
            #endregion
            #region SIZE

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - (random.NextFloat () * 2f);

                particle->DeltaSizeX = ((current.Size.X + (current.SizeVariance.X * variance)) -
                                        particle->SizeX) * remainingTime;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1f - (random.NextFloat () * 2f);

                particle->DeltaSizeY = ((current.Size.Y + (current.SizeVariance.Y * variance)) -
                                        particle->SizeY) * remainingTime;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }
            #endregion
            #region ROTATION

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1f - (random.NextFloat () * 2f);

                particle->DeltaRotate = ((current.Rotate + (current.RotateVariance * variance)) -
                                            particle->Rotate) * remainingTime;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }
            #endregion
            #region FRAME
            // Unlike the other properties, this variance is drawn whether or not the Frame flag is
            // set, because both branches use it.
            variance = 1f - (random.NextFloat () * 2f);

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // The frame rate becomes the speed that lands on the target frame at the segment's
                // end. Without the flag, it falls back to the emitter's base speed plus variance.
                particle->FrameSpeed = ((current.Frame + (current.FrameVariance * variance)) -
                                        particle->Frame) * remainingTime;
            }
            else
            {
                particle->FrameSpeed =
                    emitter.FrameSpeed + (emitter.FrameSpeedVariance * variance);
            }
            #endregion
            // True tells Update that the particle has a new segment and should be processed again.
            return true;
        }
    }
}
