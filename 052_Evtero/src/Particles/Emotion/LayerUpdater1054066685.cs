namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// ParticleSize is the stride, in bytes, that the layer uses for each Particle13877320 in
    /// ParticlesData.
    /// </summary>
    public class LayerUpdater1054066685 : LayerUpdater
    {
        public override unsafe int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// delta says how far back along the emitting context's last move the particle starts. 0
        /// uses the current position and 1 uses the previous one. The initial burst passes 0, and
        /// rate emission passes a fraction of the frame.
        /// </summary>
        protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in global::Evtero.Vector2D origin, in global::Evtero.Matrix2D transform, Particle13877320* particle, float delta)
        {
            global::Evtero.Vector2D emitrand = default;
            global::Evtero.Vector2D localPosition;
            // Each variance draw maps a NextFloat value r to 1 - 2r, so r in 0..1 gives a factor
            // from 1 down to -1, applied symmetrically around the base value. The variable is
            // reused for every randomized property below, with a fresh draw each time.
            float _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            (*particle).LifeTime = (
                emitter.LifeTime + (
                    emitter.LifeTimeVariance * _Variance22
                )
            );
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;
            {
                global::Evtero.Vector2D _Temporary16 = default;
                // EmitPosition = Position + (PrevPosition - Position) * delta. For example, with
                // delta 0.25 the particle starts a quarter of the way back toward where the
                // context was last frame, which spreads particles emitted in one frame along the
                // path instead of stacking them.
                global::Evtero.Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out _Temporary16);
                global::Evtero.Vector2D.Multiply(in _Temporary16, delta, out _Temporary16);
                global::Evtero.Vector2D.Add(in emitterContext.Position, in _Temporary16, out (*particle).EmitPosition);
            }
            // emitter.Function supplies the base local offset before jitter and the emitter offset
            // are added.
            emitter.Function.Function(random, emitter, out localPosition);
            // The random value is kept in emitrand rather than used inline, because the same value
            // later picks the color-mask column, which ties a particle's mask color to where it
            // landed inside the position-variance box.
            emitrand.X = random.NextFloat();
            localPosition.X += (
                (
                    emitrand.X * 2f - 1f
                ) * emitter.PositionVariance.X
            );
            // The emitter position is taken relative to origin, so the transform below acts around
            // origin.
            localPosition.X += (
                emitter.EmitterPosition.X - origin.X
            );
            // The Y jitter is stored the same way and later picks the color-mask row.
            emitrand.Y = random.NextFloat();
            localPosition.Y += (
                (
                    emitrand.Y * 2f - 1f
                ) * emitter.PositionVariance.Y
            );
            // After the loop over both axes, localPosition is untransformed. The next lines apply
            // only the 2x2 part of the transform (A B / C D), with no translation. Position
            // therefore stays an offset from EmitPosition, and RenderPosition is their sum.
            localPosition.Y += (
                emitter.EmitterPosition.Y - origin.Y
            );
            (*particle).Position.X = (
                transform.A * localPosition.X + transform.B * localPosition.Y
            );
            (*particle).Position.Y = (
                transform.C * localPosition.X + transform.D * localPosition.Y
            );
            (*particle).RenderPosition.X = (
                (*particle).EmitPosition.X + (*particle).Position.X
            );
            (*particle).RenderPosition.Y = (
                (*particle).EmitPosition.Y + (*particle).Position.Y
            );
            // The launch angle is in degrees with its own variance, and the same 2x2 transform
            // rotates or scales the unit direction so it matches the transformed offsets.
            float dirSin;
            float dirCos;
            _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            Evtero.Utils.MathHelper.CosSin(
                Evtero.Utils.MathHelper.ToRadians(
                    emitter.Angle + (
                        emitter.AngleVariance * _Variance22
                    )
                ), out dirCos, out dirSin);
            (*particle).Direction.X = (
                transform.A * dirCos + transform.B * dirSin
            );
            (*particle).Direction.Y = (
                transform.C * dirCos + transform.D * dirSin
            );
            // Direction becomes a velocity by scaling the unit direction by the varied speed.
            _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            // The varied speed also scales any stretch in the transform, because the transform was
            // applied to the unit vector first.
            float _Temporary21 = (
                emitter.Speed + (
                    emitter.SpeedVariance * _Variance22
                )
            );
            (*particle).Direction.X *= _Temporary21;
            (*particle).Direction.Y *= _Temporary21;
            // Radial and tangential accelerations are fixed per particle here and used by
            // StepParticle on every step.
            _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            (*particle).RadialAccel = (
                emitter.RadialAccel + (
                    emitter.RadialAccelVariance * _Variance22
                )
            );
            // After the tangential value, the context's own velocity is added, scaled by
            // SpeedInheritance, so 0 ignores the parent motion and 1 adds all of it.
            _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            (*particle).TangentialAccel = (
                emitter.TangentialAccel + (
                    emitter.TangentialAccelVariance * _Variance22
                )
            );
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Mask coordinates use size - 1 so a random value below 1 stays inside the image. For
            // example, a width of 64 and emitrand.X of 0.5 gives column 31.
            int _Temporary4 = (int)(emitrand.X * (emitter.ColorMaskImageSize.Width - 1));
            // The row uses the Y jitter value in the same way as the column uses the X value.
            int _MaskY1 = (int)(emitrand.Y * (emitter.ColorMaskImageSize.Height - 1));
            // System.UInt32
            var _ColorMaskImage = (uint*)emitter.ColorMaskImage;
            // The pixel is addressed row-major in uint units: column + row * Width.
            _ColorMaskImage += _Temporary4 + (_MaskY1 * emitter.ColorMaskImageSize.Width);
            // Evtero.Utils.Color
            Color _ColorMask;
            // The packed pixel is split into 8-bit channels through Color.
            _ColorMask.Argb = *_ColorMaskImage;
            // Evtero.Utils.ColorF
            ColorF _Temporary6;
            // Channels are rescaled from 0..255 to 0..1 so they can multiply float colors.
            _Temporary6.R = _ColorMask.R * (1f / 255f);
            _Temporary6.G = _ColorMask.G * (1f / 255f);
            _Temporary6.B = _ColorMask.B * (1f / 255f);
            _Temporary6.A = _ColorMask.A * (1f / 255f);
            // Each channel starts from keyframe 0's color times the mask, is blended with the
            // context color by ColorInheritance, and then gets variance. For example, color 1.0,
            // mask 0.5, inheritance 0.25 and context 0.2 give 0.5 * 0.75 + 0.2 * 0.25 = 0.425. The
            // mask is stored so later keyframe targets get the same tint.
            _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            (*particle).ColorR = emitter.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = _Temporary6.R;
            (*particle).ColorR *= _Temporary6.R;
            (*particle).ColorR = ((*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance);
            (*particle).ColorR += emitter.KeyFrames[0].ColorVariance.R * _Variance22;
            // The green channel follows the same steps as red, with its own variance draw.
            _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            (*particle).ColorG = emitter.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = _Temporary6.G;
            (*particle).ColorG *= _Temporary6.G;
            (*particle).ColorG = ((*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance);
            (*particle).ColorG += emitter.KeyFrames[0].ColorVariance.G * _Variance22;
            // The blue channel follows the same steps as red, with its own variance draw.
            _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            (*particle).ColorB = emitter.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = _Temporary6.B;
            (*particle).ColorB *= _Temporary6.B;
            (*particle).ColorB = ((*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance);
            (*particle).ColorB += emitter.KeyFrames[0].ColorVariance.B * _Variance22;
            // The alpha channel follows the same steps as red, with its own variance draw.
            _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            (*particle).ColorA = emitter.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = _Temporary6.A;
            (*particle).ColorA *= _Temporary6.A;
            (*particle).ColorA = ((*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance);
            (*particle).ColorA += emitter.KeyFrames[0].ColorVariance.A * _Variance22;
            // Size uses the same inheritance blend as color, but without a mask. RenderSizeX
            // mirrors SizeX.
            _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            (*particle).SizeX = emitter.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += emitter.KeyFrames[0].SizeVariance.X * _Variance22;
            (*particle).RenderSizeX = (*particle).SizeX;
            // The starting animation frame is keyframe 0's frame plus variance.
            _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            (*particle).Frame = (
                emitter.KeyFrames[0].Frame + (
                    emitter.KeyFrames[0].FrameVariance * _Variance22
                )
            );
            // The initial frame speed comes from the emitter's base value and its variance.
            _Variance22 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );
            (*particle).FrameSpeed = (
                emitter.FrameSpeed + (
                    emitter.FrameSpeedVariance * _Variance22
                )
            );
        }

        /// <summary>
        /// frameTime is in milliseconds. All lifetimes, rates and velocities below use seconds.
        /// </summary>
        public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            float frameTimeInSeconds = frameTime * 0.001f;
            // _UpdateRate is frames per second. Multiplying leftover seconds by it gives the
            // fraction of a frame, which InitParticle uses as delta.
            float _UpdateRate = 1f / frameTimeInSeconds;
            // The buffer is pinned so particles can be accessed as typed pointers into the byte
            // array.
            fixed (byte* dataStart = layer.ParticlesData)
            {
                var particle_ = (Particle13877320*)dataStart;
                var birthLayer = layer.BirthLayer;
                var emitter = layer.Emitter;

                // ProcessLifeTime returns false when the particle has reached its current target
                // keyframe. The particle then either advances to the next keyframe or is removed,
                // and the same index is processed again.
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    if (ProcessLifeTime(particle_ + particleIndex, emitter.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(emitter, particle_ + particleIndex, frameTimeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, emitter, particle_ + particleIndex))
                        {
                            // The particle's context is indexed by particleIndex in the birth
                            // layer, so RemoveEmitter gets that same index. The last particle is
                            // then copied into the freed slot and the count shrinks.
                            birthLayer.RemoveEmitter(particleIndex);
                            layer.ParticlesCount--;
                            particle_[particleIndex] = particle_[layer.ParticlesCount];
                        }
                        else
                        {
                            // The retry calls ProcessLifeTime again and adds the frame time a
                            // second time, so the time is taken back out first to avoid counting
                            // it twice.
                            particle_[particleIndex].ElapsedTime -= frameTimeInSeconds;
                        }
                        // Decrementing the index cancels the loop increment. If the removed
                        // particle was the last one, the index then equals the new count and the
                        // loop ends.
                        particleIndex--;
                        continue;
                    }

                    ref var emitterContext = ref birthLayer.EmitterContexts[particleIndex];
                    // PrevPosition is saved before Position is overwritten. InitParticle
                    // interpolates between the two for emission from this particle.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particle_[particleIndex].RenderPosition;
                    emitterContext.Direction = particle_[particleIndex].Direction;
                    emitterContext.Color.R = particle_[particleIndex].ColorR;
                    emitterContext.Color.G = particle_[particleIndex].ColorG;
                    emitterContext.Color.B = particle_[particleIndex].ColorB;
                    emitterContext.Color.A = particle_[particleIndex].ColorA;
                    emitterContext.Size.X = particle_[particleIndex].SizeX;
                }

                // These are this layer's own emitter contexts, separate from
                // birthLayer.EmitterContexts, which belong to the particles being created.
                var cresult1 = layer.EmitterContexts;

                // The effective limit is the smaller of the emitter's ParticleLimit and the buffer
                // capacity, so writes at ParticlesCount stay within the buffer.
                var emitterMaxParticles1 = (uint)(emitter.ParticleLimit);
                if (emitterMaxParticles1 > layer.Capacity)
                    emitterMaxParticles1 = layer.Capacity;

                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitter_ = ref cresult1[i];

                    // The initial burst emits one particle per iteration. When the limit stops the
                    // loop, the leftover EmitParticleCount carries over to later frames.
                    while ((emitter_.EmitParticleCount > 0) && (layer.ParticlesCount < emitterMaxParticles1))
                    {
                        InitParticle(random, emitter, ref emitter_, origin, transform, particle_ + layer.ParticlesCount, 0);
                        // NextKeyFrame sets the rates toward keyframe 1. Its result is not checked
                        // here.
                        NextKeyFrame(random, emitter, particle_ + layer.ParticlesCount);

                        {
                            // The new context starts with PrevPosition equal to Position, so
                            // particles it emits with any delta start at the same point.
                            ref var newContext = ref birthLayer.AddEmitter();
                            newContext.Position = particle_[layer.ParticlesCount].RenderPosition;
                            newContext.PrevPosition = newContext.Position;
                            newContext.Direction = particle_[layer.ParticlesCount].Direction;
                            newContext.Color.R = particle_[layer.ParticlesCount].ColorR;
                            newContext.Color.G = particle_[layer.ParticlesCount].ColorG;
                            newContext.Color.B = particle_[layer.ParticlesCount].ColorB;
                            newContext.Color.A = particle_[layer.ParticlesCount].ColorA;
                            newContext.Size.X = particle_[layer.ParticlesCount].SizeX;
                            newContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                            newContext.EmitCount = 0;
                            newContext.LifeTime = particle_[layer.ParticlesCount].LifeTime;
                            // Under the rate loop below, a context whose ElapsedTime is
                            // float.MinValue never reaches a StartEmitTimePercent window of zero
                            // or more, because adding milliseconds does not change a float that
                            // large. EmitProbability therefore decides whether the context ever
                            // emits by rate.
                            newContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0 : float.MinValue;
                        }

                        layer.ParticlesCount++;

                        emitter_.EmitParticleCount--;
                    }
                }

                // EmissionRate acts as the interval in seconds between emitted particles. Zero or
                // less disables rate emission.
                var emitRate1 = emitter.EmissionRate;
                if (emitRate1 > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitter_ = ref cresult1[i];

                        var time = (emitter_.ElapsedTime += frameTimeInSeconds);

                        // A Duration of -1 means the context has no time limit.
                        if ((emitter.Duration != -1) && (time > emitter.Duration))
                            continue;

                        // Emission is limited to a fraction window of the context's LifeTime. For
                        // example, LifeTime 2, start 0.25 and end 0.75 allow emission from 0.5 s
                        // up to, but not including, 1.5 s.
                        var time1 = emitter.StartEmitTimePercent * emitter_.LifeTime;
                        var time2 = emitter.EndEmitTimePercent * emitter_.LifeTime;

                        if ((emitter_.ElapsedTime >= time1) && (emitter_.ElapsedTime < time2))
                        {
                            // EmitCount carries unspent time between frames. For example, with a
                            // leftover of 0.004, a frame of 0.016 and a rate of 0.01, the total is
                            // 0.02 and two particles are emitted.
                            var elapsedTime = emitter_.EmitCount + frameTimeInSeconds;

                            while ((elapsedTime >= emitRate1) && (layer.ParticlesCount < emitterMaxParticles1))
                            {
                                // After the subtraction, elapsedTime is how long ago within this
                                // frame the particle was due. It is used both to place the
                                // particle back along the context's path and to age and step it by
                                // that amount.
                                elapsedTime -= emitRate1;

                                InitParticle(random, emitter, ref emitter_, origin, transform, particle_ + layer.ParticlesCount, elapsedTime * _UpdateRate);
                                NextKeyFrame(random, emitter, particle_ + layer.ParticlesCount);

                                // A particle that is already past its first target keyframe gets
                                // no context and is not counted, so the next emission overwrites
                                // its slot.
                                if (ProcessLifeTime(particle_ + layer.ParticlesCount, emitter.KeyFrames, elapsedTime))
                                {
                                    {
                                        ref var newContext = ref birthLayer.AddEmitter();
                                        // PrevPosition is taken before the catch-up step, so this
                                        // context has a real last-move vector for interpolation.
                                        newContext.PrevPosition = particle_[layer.ParticlesCount].RenderPosition;
                                        StepParticle(emitter, particle_ + layer.ParticlesCount, elapsedTime);
                                        newContext.Position = particle_[layer.ParticlesCount].RenderPosition;
                                        newContext.Direction = particle_[layer.ParticlesCount].Direction;
                                        newContext.Color.R = particle_[layer.ParticlesCount].ColorR;
                                        newContext.Color.G = particle_[layer.ParticlesCount].ColorG;
                                        newContext.Color.B = particle_[layer.ParticlesCount].ColorB;
                                        newContext.Color.A = particle_[layer.ParticlesCount].ColorA;
                                        newContext.Size.X = particle_[layer.ParticlesCount].SizeX;
                                        newContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                                        // The new context's accumulator starts at the leftover
                                        // time minus one frame.
                                        newContext.EmitCount = elapsedTime - frameTimeInSeconds;
                                        newContext.LifeTime = particle_[layer.ParticlesCount].LifeTime;
                                        newContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0 : float.MinValue;
                                    }

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stops emission early, whole intervals are discarded
                            // so the backlog does not come out as a burst later. For example,
                            // 0.035 with a rate of 0.01 keeps 0.005.
                            if (elapsedTime >= emitRate1)
                                elapsedTime %= emitRate1;
                            emitter_.EmitCount = elapsedTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe being approached. The particle stays in the current
        /// segment while its age is below that keyframe's StartTimePercent * LifeTime. For example,
        /// LifeTime 2 and start 0.5 end the segment at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Color and size change linearly at the per-second rates set by NextKeyFrame, and the
        /// frame advances at FrameSpeed.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle13877320* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            Vector2D _Temporary2 = Evtero.Utils.Vector2D.Zero, _Temporary4, _Temporary5;
            float _Ratio1, _Temporary1;
            Evtero.Utils.Vector2D direction1 = default;

            // At zero offset there is no outward direction to normalize, so a particle at its emit
            // point gets no radial or tangential push.
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Evtero.Utils.Vector2D.Normalize(in (*particle).Position, out direction1);

                // (y, -x) is the normalized offset turned by a right angle, which gives the
                // tangential direction.
                Vector2D _Temporary3 = new Vector2D(
                    direction1.Y, -direction1.X
                );


                direction1.X *= (*particle).RadialAccel;
                direction1.Y *= (*particle).RadialAccel;

                _Temporary3.X *= (*particle).TangentialAccel;
                _Temporary3.Y *= (*particle).TangentialAccel;

                _Temporary2.X = direction1.X + _Temporary3.X;
                _Temporary2.Y = direction1.Y + _Temporary3.Y;
            }
            // Gravity is a constant acceleration added whether or not the radial branch ran.
            _Temporary2.X += description.Gravity.X;
            _Temporary2.Y += description.Gravity.Y;

            // The magnetic pull is proportional to the vector from the particle's absolute
            // position (EmitPosition + Position) to MagneticPoint.
            _Temporary4.X = (description.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * description.MagneticForce;
            _Temporary4.Y = (description.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * description.MagneticForce;
            global::Evtero.Vector2D.Add(in _Temporary2, in _Temporary4, out _Temporary2);
            // Air resistance is an acceleration opposite to the velocity and proportional to it.
            _Temporary5.X = -(*particle).Direction.X * description.AirResistance;
            _Temporary5.Y = -(*particle).Direction.Y * description.AirResistance;
            global::Evtero.Vector2D.Add(in _Temporary2, in _Temporary5, out _Temporary2);

            (*particle).Direction.X += _Temporary2.X * timeInSeconds;
            (*particle).Direction.Y += _Temporary2.Y * timeInSeconds;

            // Viscosity is applied once per whole millisecond, with truncation. For example, 0.99
            // over 16.7 ms becomes 0.99^16, which is about 0.851.
            _Temporary1 = global::Evtero.Utils.MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            (*particle).Direction.X *= _Temporary1;
            (*particle).Direction.Y *= _Temporary1;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += description.Wind.X * timeInSeconds;
            (*particle).Position.Y += description.Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            // The blend ratio grows linearly with age, from 0 at birth to BlendAlphaMultiplier at
            // the end of life. RenderPosition is rebuilt from EmitPosition + Position on every
            // step, so earlier blending does not build up.
            _Ratio1 = (*particle).ElapsedTime / (*particle).LifeTime * description.BlendAlphaMultiplier;
            global::Evtero.Vector2D.Mix(in (*particle).RenderPosition, in description.BlendPosition, _Ratio1, out (*particle).RenderPosition);
        }

        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, Emitter emitter, Particle13877320* particle)
        {
            // At the last keyframe, a looping emitter restarts from keyframe 0 with its time
            // reset. A particle with no lifetime ends even with Loopback.
            if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                // The loop restart needs at least two keyframes, because the index is advanced to
                // 1 right after the reset.
                if (emitter.Loopback == false || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0)
                    return false;

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            // The flags of the keyframe being left decide which properties change over the coming
            // segment. Cleared flags hold those properties constant.
            ref KeyFrame2 lastKeyFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];
            ParticlesFlags flags = lastKeyFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            // KeyFrame2
            float Temporary10, _Variance21, _Temporary24, _Temporary27, _Temporary30, _Temporary33;
            ref KeyFrame2 newKeyFrame = ref emitter.KeyFrames[(*particle).KeyFrameIndex];

            // Temporary10 is one over the seconds remaining until the new keyframe starts, so each
            // delta reaches its target exactly when the segment ends. For example, ColorR 0.2
            // moving to 0.8 with 1 s left gives 0.6 per second.
            Temporary10 = 1f / (newKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            // System.Single
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                // Random values are drawn only for flagged channels, so the flags change how many
                // values each call takes from random.
                _Variance21 = (
                    1f - (
                        random.NextFloat() * 2f
                    )
                );
                // Targets are tinted by the mask stored at spawn, as the starting color was.
                _Temporary24 = newKeyFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = ((_Temporary24 + (newKeyFrame.ColorVariance.R * _Variance21) - (*particle).ColorR) * Temporary10);
            }
            else
            {
                (*particle).DeltaColorR = 0;
            }

            // System.Single
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                _Variance21 = (
                    1f - (
                        random.NextFloat() * 2f
                    )
                );
                // Green uses the same mask-tinted target as red.
                _Temporary27 = newKeyFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = ((_Temporary27 + (newKeyFrame.ColorVariance.G * _Variance21) - (*particle).ColorG) * Temporary10);
            }
            else
            {
                (*particle).DeltaColorG = 0;
            }

            // System.Single
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                _Variance21 = (
                    1f - (
                        random.NextFloat() * 2f
                    )
                );
                // Blue uses the same mask-tinted target as red.
                _Temporary30 = newKeyFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = ((_Temporary30 + (newKeyFrame.ColorVariance.B * _Variance21) - (*particle).ColorB) * Temporary10);
            }
            else
            {
                (*particle).DeltaColorB = 0;
            }

            // System.Single
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                _Variance21 = (
                    1f - (
                        random.NextFloat() * 2f
                    )
                );
                // Alpha uses the same mask-tinted target as red.
                _Temporary33 = newKeyFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = ((_Temporary33 + (newKeyFrame.ColorVariance.A * _Variance21) - (*particle).ColorA) * Temporary10);
            }
            else
            {
                (*particle).DeltaColorA = 0;
            }

            // System.Single
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                // Size targets are not masked.
                _Variance21 = (
                    1f - (
                        random.NextFloat() * 2f
                    )
                );
                (*particle).DeltaSizeX = ((newKeyFrame.Size.X + (newKeyFrame.SizeVariance.X * _Variance21) - (*particle).SizeX) * Temporary10);
            }
            else
            {
                (*particle).DeltaSizeX = 0;
            }

            // This draw happens whatever the flags are, and it serves either the frame target or
            // the fallback speed.
            _Variance21 = (
                1f - (
                    random.NextFloat() * 2f
                )
            );

            // System.Single
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = ((newKeyFrame.Frame + (newKeyFrame.FrameVariance * _Variance21) - (*particle).Frame) * Temporary10);
            }
            else
            {
                (*particle).FrameSpeed = (emitter.FrameSpeed + (emitter.FrameSpeedVariance * _Variance21));
            }

            // Returning true means the particle now has a later keyframe to approach.
            return true;
        }
    }
}
