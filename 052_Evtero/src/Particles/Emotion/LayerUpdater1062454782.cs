/*
 * Advances one layer of a 2D particle system each frame and spawns new particles into the layer's
 * raw byte buffer, which is read as an array of Particle5488712 records. Update ages each particle
 * with ProcessLifeTime and moves live ones with StepParticle. When a keyframe segment finishes, it
 * calls NextKeyFrame to start the next segment or, at the end, removes the particle and opens an
 * emitter context on DeathLayer that carries the particle's final state. It then emits pending
 * initial bursts and rate-driven particles, each built by InitParticle and set toward its next
 * keyframe by NextKeyFrame. StepParticle integrates the deltas that NextKeyFrame sets, so
 * NextKeyFrame must run after InitParticle and before any StepParticle.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
    public class LayerUpdater1062454782 : LayerUpdater {
        /// <summary>
        /// Byte size of one particle record; Update walks layer.ParticlesData in steps of this size
        /// by casting the pinned buffer to a Particle5488712 pointer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a fresh particle from the layer's emitter and keyframe 0, with each varied
        /// property drawn as base plus variance times a random factor. delta places the particle
        /// between the context's current position (delta 0) and its previous position (delta 1), so
        /// particles emitted earlier in a frame start nearer where the emitter was then. The Delta
        /// fields and the keyframe target are left for NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta) {
            var position = default(Vector2D);
            var emitPosition = default(Vector2D);
            ref var emitter = ref layer.Emitter;

            // Symmetric random factor, from -1 to 1 when NextFloat yields values from 0 to 1; the
            // same pattern recurs for every varied property below.
            var temp = 1f - random.NextFloat() * 2f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            var prevEmitPosition = default(Vector2D);

            // Emit position
            prevEmitPosition = emitterContext.PrevPosition - emitterContext.Position;
            // Example: Position (10,0), PrevPosition (0,0) and delta 0.8 give an offset of (-8,0),
            // so EmitPosition is (2,0).
            prevEmitPosition = prevEmitPosition * delta;
            (*particle).EmitPosition = emitterContext.Position + prevEmitPosition;

            // The emitter function writes a shape-dependent local offset; Update calls Prepare on
            // it before any emission in the frame.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);

            temp = random.NextFloat();
            // Adds up to PositionVariance either way, then shifts by the emitter's own position
            // relative to origin.
            emitPosition.X += (temp * 2f - 1f) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            // Same for Y; the resulting offset then goes through only the 2x2 linear part of
            // transform, so Position stays an offset from EmitPosition and RenderPosition is their
            // sum.
            temp = random.NextFloat();
            emitPosition.Y += (temp * 2f - 1f) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            (*particle).Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            temp = 1f - random.NextFloat() * 2f;
            var angle = emitter.Angle + emitter.AngleVariance * temp;
            // Angle is in degrees; the unit direction (cos, sin) goes through the same linear
            // transform, so a rotating or mirroring transform turns the launch direction as well
            // as the offset.
            MathHelper.CosSin(MathHelper.ToRadians(angle), out var cos, out var sin);

            position.X = transform.A * cos + transform.B * sin;
            position.Y = transform.C * cos + transform.D * sin;

            temp = 1f - random.NextFloat() * 2f;
            var speed = emitter.Speed + emitter.SpeedVariance * temp;

            // Scaling the transformed unit vector by speed gives the initial velocity stored in
            // Direction, to which the context's direction times SpeedInheritance is added below.
            position.X *= speed;
            position.Y *= speed;

            (*particle).Direction.X = position.X;
            (*particle).Direction.Y = position.Y;

            // Radial and tangential acceleration are fixed per particle here; StepParticle applies
            // them along and across the particle's offset from EmitPosition.
            temp = 1f - random.NextFloat() * 2f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * temp;

            temp = 1f - random.NextFloat() * 2f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * temp;

            (*particle).Direction.X = (*particle).Direction.X + emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y = (*particle).Direction.Y + emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Colour starts as keyframe 0's colour mixed with the context's colour by
            // ColorInheritance, plus variance. Example: ColorInheritance 0.25, keyframe R 100 and
            // context R 200 give 75 + 50 = 125 before variance.
            temp = 1f - random.NextFloat() * 2f;
            (*particle).ColorR = (float)layer.KeyFrames[0].Color.R * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.R * temp;

            temp = 1f - random.NextFloat() * 2f;
            (*particle).ColorG = (float)layer.KeyFrames[0].Color.G * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.G * temp;

            temp = 1f - random.NextFloat() * 2f;
            (*particle).ColorB = (float)layer.KeyFrames[0].Color.B * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.B * temp;

            temp = 1f - random.NextFloat() * 2f;
            (*particle).ColorA = (float)layer.KeyFrames[0].Color.A * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.A * temp;

            // Size uses the same inheritance mix with SizeInheritance; RenderSizeX starts equal to
            // SizeX and is later offset by turbulence in StepParticle.
            temp = 1f - random.NextFloat() * 2f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance + layer.KeyFrames[0].SizeVariance.X * temp;
            (*particle).RenderSizeX = (*particle).SizeX;

            // Frame and FrameSpeed are both varied here; NextKeyFrame may replace FrameSpeed with
            // the rate that reaches the next keyframe's frame.
            temp = 1f - random.NextFloat() * 2f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * temp;

            temp = 1f - random.NextFloat() * 2f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
        }

        /// <summary>
        /// Runs one frame for the layer: ages, steps or retires existing particles, then emits
        /// initial bursts and rate-driven particles up to the particle limit. frameTime is
        /// multiplied by 0.001 into timeInSeconds, which every step below uses.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
            var timeInSeconds = frameTime * 0.001f;
            var invTimeInSeconds = 1f / timeInSeconds;

            // Layer time drives turbulence evolution through the physics context.
            layer.ElapsedTime += timeInSeconds;

            // The buffer is pinned so the particle pointer stays valid for the whole update.
            fixed (byte* particlesData = layer.ParticlesData) {
                var particles = (Particle5488712*)particlesData;
                var deathLayer = layer.DeathLayer;

                var physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                // Gravity and wind are multiplied by scale once per frame instead of once per
                // particle.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // ParticlesCount can shrink inside the loop, so the bound is reread on every
                // iteration.
                for (var i = 0; i < layer.ParticlesCount; ++i) {
                    // False means the particle reached the start time of its target keyframe
                    // during this frame.
                    var processLifeTime = ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds);

                    if (processLifeTime) {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, timeInSeconds);
                    } else {
                        // NextKeyFrame either starts the next segment (true) or reports that the
                        // particle has no keyframes left (false).
                        var nextKeyFrame = NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i);

                        // A finished particle hands its final render position, velocity, colour,
                        // rendered size and lifetime to a new emitter context on DeathLayer, whose
                        // initial burst is the death layer's InitialParticleCount.
                        if (!nextKeyFrame) {
                            // New death emitter
                            ref var emitterContext = ref deathLayer.AddEmitter();

                            // Fill emitter context
                            emitterContext.Position = particles[i].RenderPosition;

                            // With PrevPosition equal to Position, the delta interpolation in
                            // InitParticle places every particle from this context at the death
                            // point.
                            emitterContext.PrevPosition = emitterContext.Position;

                            emitterContext.Direction = particles[i].Direction;

                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;

                            emitterContext.Size.X = particles[i].RenderSizeX;

                            // Update's initial-burst loop does not look at ElapsedTime, so this
                            // burst is not gated by the probability roll below; the roll only
                            // controls rate-driven emission.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0;
                            emitterContext.LifeTime = particles[i].LifeTime;

                            if (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) {
                                emitterContext.ElapsedTime = 0;
                            } else {
                                // float.MinValue stays negative after frame times are added, which
                                // is what the elapsedTime < 0 test in the rate loop checks.
                                emitterContext.ElapsedTime = float.MinValue;
                            }

                            // Swap-remove: the last particle moves into slot i, and the i -= 1
                            // below makes the loop process that moved particle next. If i was the
                            // last slot, it copies onto itself and the loop ends.
                            layer.ParticlesCount -= 1;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else {
                            // ProcessLifeTime adds timeInSeconds again on the retry, so this
                            // cancels it and the same age is tested against the new target
                            // keyframe; a particle can pass several short segments in one frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Repeats index i, either for the same particle with its new segment or
                        // for the particle swapped in.
                        i -= 1;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // Emission writes at index ParticlesCount, so the limit is clamped to Capacity to
                // keep ParticlesCount at or below it.
                var particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particlesLimit > layer.Capacity) {
                    particlesLimit = (uint)layer.Capacity;
                }

                for (var i = 0; i < layer.EmittersCount; ++i) {
                    ref var emitterContext = ref emitterContexts[i];

                    // Burst particles are placed at the context's current position (delta 0); when
                    // the limit is reached, the remainder stays in EmitParticleCount for later
                    // frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit) {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0);

                        // Sets the per-second deltas toward keyframe 1; burst particles are not
                        // aged or stepped in the frame they are born.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        layer.ParticlesCount += 1;
                        emitterContext.EmitParticleCount -= 1;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;

                // rate is the time between emissions, compared against accumulated time below; a
                // non-positive rate turns off rate-driven emission.
                var rate = emitterEnvironment.EmissionRate;

                if (rate > 0) {
                    for (var i = 0; i < layer.EmittersCount; ++i) {
                        ref var emitterContext = ref emitterContexts[i];
                        var elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Duration -1 means no end; otherwise emission stops once the context's
                        // elapsed time passes Duration.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration) {
                            var emitTime = default(float);

                            // A window other than the default 0 to 1 limits emission to part of
                            // the context's LifeTime. Example: LifeTime 2, start 0.25 and end 0.5
                            // allow emission only while ElapsedTime is from 0.5 to 1.0. A skipped
                            // context keeps its stored leftover time.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1) {
                                emitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                var endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < emitTime || emitterContext.ElapsedTime > endTime) {
                                    continue;
                                }
                            }

                            // EmitCount holds the leftover time carried from the previous frame;
                            // this frame's time is added to it.
                            emitTime = (emitterContext.EmitCount + timeInSeconds);

                            // Example: rate 0.01, frame 0.05 and no leftover emit particles with
                            // remaining times 0.04, 0.03, 0.02 and so on; the first gets delta 0.8
                            // and starts 80% of the way back toward PrevPosition.
                            while (emitTime >= rate && layer.ParticlesCount < particlesLimit) {
                                emitTime -= rate;

                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitTime * invTimeInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                var processLifeTime = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitTime);
                                while (!processLifeTime && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    processLifeTime = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);

                                if (processLifeTime) {
                                    // Steps the survivor once by its whole leftover time, so a
                                    // particle emitted 0.04 s before the frame's end starts 0.04 s
                                    // along its motion.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, emitTime);

                                    layer.ParticlesCount += 1;
                                }
                            }

                            // This holds only when the particle limit stopped the loop; the
                            // backlog is cut to less than one interval, so a full layer does not
                            // release a burst later.
                            if (emitTime >= rate) {
                                emitTime %= rate;
                            }

                            emitterContext.EmitCount = emitTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and returns true while the age is before the start
        /// of its target keyframe, KeyFrameIndex, which NextKeyFrame has already advanced. Example:
        /// LifeTime 2 and a target StartTimePercent of 0.5 keep it true until the age reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            (*particle).ElapsedTime += timeInSeconds;

            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Multiplies gravity and wind by the layer's scale into the per-frame context that
        /// StepParticle reads.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
            context->Gravity = scale * environment.Gravity;
            context->Wind = scale * environment.Wind;
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds: linear colour, size and frame changes from
        /// the NextKeyFrame deltas, then acceleration, velocity and position, then a blend toward
        /// BlendPosition and a turbulence offset on the render position and size. Velocity is
        /// updated before position, so the new velocity already moves the particle in this step.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds) {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            var accel = Vector2D.Zero;

            // Radial and tangential acceleration need a direction from the emit point, so a
            // particle exactly at its EmitPosition gets neither, and a zero vector is never
            // normalised.
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0) {
                var positionVector = default(Vector2D);

                Vector2D.Normalize(in (*particle).Position, out positionVector);

                // (y, -x) is the normalised offset turned a quarter turn, so TangentialAccel acts
                // across the radius.
                var tangentVector = new Vector2D(positionVector.Y, -positionVector.X);

                positionVector *= (*particle).RadialAccel;
                tangentVector *= (*particle).TangentialAccel;

                accel.X = positionVector.X + tangentVector.X;
                accel.Y = positionVector.Y + tangentVector.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            // The magnetic pull grows with the distance from the particle's absolute position,
            // EmitPosition plus Position, to MagneticPoint, scaled by MagneticForce.
            var particleDirection = physicsEnvironment.MagneticPoint - (*particle).EmitPosition - (*particle).Position;
            particleDirection *= physicsEnvironment.MagneticForce;

            accel += particleDirection;

            // Air resistance is a drag proportional to the current velocity and opposite to it.
            particleDirection.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            particleDirection.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;

            // After the total acceleration is applied, wind shifts position directly instead of
            // velocity, so it moves particles at a steady rate without building speed.
            accel += particleDirection;

            (*particle).Direction.X += accel.X * timeInSeconds;
            (*particle).Direction.Y += accel.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += context->Wind.X * timeInSeconds;
            (*particle).Position.Y += context->Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Blend position
            var blendProportion = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // blendProportion grows with age; with BlendAlphaMultiplier 1 it runs from 0 at birth
            // to 1 at the end of LifeTime. Position itself is unchanged, so the blend never feeds
            // back into the physics.
            var renderPosition = (*particle).RenderPosition;

            Vector2D.Mix(in renderPosition, physicsEnvironment.BlendPosition, blendProportion, out renderPosition);

            (*particle).RenderPosition.X = renderPosition.X;
            (*particle).RenderPosition.Y = renderPosition.Y;

            // Turbulence
            var x = (int)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            var y = (int)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Coordinates are truncated to integers and made non-negative, so the turbulence map
            // is mirrored around zero.
            if (x < 0) {
                x = -x;
            }

            if (y < 0) {
                y = -y;
            }

            // The map is tiled: nX and nY are tile indices, and phase and frequency are the column
            // and row inside a tile.
            var nX = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            var nY = y / physicsEnvironment.TurbulenceMapImageSize.Height;
            var phase = x - nX * physicsEnvironment.TurbulenceMapImageSize.Width;
            var frequency = y - nY * physicsEnvironment.TurbulenceMapImageSize.Height;

            // Odd tiles are mirrored by reflecting the column to Width - 1 - phase. Example: width
            // 4 and x 5 give tile 1 and column 1, reflected to 2.
            phase += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (phase << 1)) * (nX & 1);
            frequency += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (frequency << 1)) * (nY & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of age and stays at
            // full strength after that.
            var fade = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (fade > 1) {
                fade = 1;
            }

            unsafe {
                var map = (byte*)physicsEnvironment.TurbulenceMapImage;

                // The X component is read at row frequency and the Y component at the vertically
                // mirrored row, both in column phase of a map indexed row by row with Width bytes
                // per row.
                var turbulence = new Vector2D(
                    (map + phase)[frequency * physicsEnvironment.TurbulenceMapImageSize.Width],
                    (map + phase)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - frequency) * physicsEnvironment.TurbulenceMapImageSize.Width]
                );

                // Maps a byte from 0..255 to -1..1: 0 gives -1 and 255 gives 1.
                turbulence *= 1f / 255f * 2f;
                turbulence -= Vector2D.One;

                var offset = turbulence * (physicsEnvironment.TurbulenceAffectPosition * fade);

                // The offset is added to the blended render position, so turbulence is never
                // stored in Position.
                renderPosition = renderPosition + offset;

                (*particle).RenderPosition.X = renderPosition.X;
                (*particle).RenderPosition.Y = renderPosition.Y;

                // The X turbulence also changes the rendered size, clamped at zero; SizeX is
                // untouched, so the change lasts only until the next step recomputes RenderSizeX.
                var size = physicsEnvironment.TurbulenceAffectSize * fade;

                (*particle).RenderSizeX += turbulence.X * size;

                if ((*particle).RenderSizeX < 0) {
                    (*particle).RenderSizeX = 0;
                }
            }
        }

        /// <summary>
        /// Starts the particle's next keyframe segment: advances KeyFrameIndex and sets per-second
        /// deltas so each flagged channel reaches the target keyframe's value, plus variance,
        /// exactly at the target's start time. Returns false without changing the particle when no
        /// further segment exists.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle) {
            // At the last keyframe the particle dies unless the emitter loops and it has a
            // lifetime, in which case it restarts at keyframe 0 with its time reset.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1) {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0) {
                    return false;
                }

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            // After this, KeyFrameIndex names the target keyframe that ProcessLifeTime tests.
            var startIndex = (*particle).KeyFrameIndex++;

            ref var start = ref keyframes[startIndex];
            var flags = start.UpdateFlags;
            var end = keyframes[(*particle).KeyFrameIndex];

            // Reciprocal of the time left until the target's start. Example: LifeTime 2, target
            // StartTimePercent 0.5 and age 0.2 give 1/0.8 = 1.25, so red going from 100 to 200
            // changes by 125 per second and arrives after 0.8 s.
            var invelapsed = 1f / (end.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
            var temp = 0f;
            var embedded = 0f;

            // Flags come from the starting keyframe and values from the target; a channel that is
            // not flagged gets a zero delta and holds its value for the segment.
            if ((flags & ParticlesFlags.ColorR) != 0) {
                temp = 1f - random.NextFloat() * 2f;
                embedded = end.Color.R;
                (*particle).DeltaColorR = (embedded + end.ColorVariance.R * temp - (*particle).ColorR) * invelapsed;
            } else {
                (*particle).DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0) {
                temp = 1f - random.NextFloat() * 2f;
                embedded = end.Color.G;
                (*particle).DeltaColorG = (embedded + end.ColorVariance.G * temp - (*particle).ColorG) * invelapsed;
            } else {
                (*particle).DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0) {
                temp = 1f - random.NextFloat() * 2f;
                embedded = end.Color.B;
                (*particle).DeltaColorB = (embedded + end.ColorVariance.B * temp - (*particle).ColorB) * invelapsed;
            } else {
                (*particle).DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0) {
                temp = 1f - random.NextFloat() * 2f;
                embedded = end.Color.A;
                (*particle).DeltaColorA = (embedded + end.ColorVariance.A * temp - (*particle).ColorA) * invelapsed;
            } else {
                (*particle).DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0) {
                temp = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeX = (end.Size.X + end.SizeVariance.X * temp - (*particle).SizeX) * invelapsed;
            } else {
                (*particle).DeltaSizeX = 0f;
            }

            // One random draw is taken whichever branch runs, so the number of draws does not
            // depend on the Frame flag.
            temp = 1f - random.NextFloat() * 2f;
            // With the Frame flag, FrameSpeed becomes the rate that reaches the target frame;
            // without it, a fresh random emitter speed is used.
            if ((flags & ParticlesFlags.Frame) != 0) {
                (*particle).FrameSpeed = (end.Frame + end.FrameVariance * temp - (*particle).Frame) * invelapsed;
            } else {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
            }

            return true;
        }
    }
}
