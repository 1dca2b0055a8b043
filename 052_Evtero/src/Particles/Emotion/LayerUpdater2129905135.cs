/*
 * Advances a particle layer by one frame and spawns new particles into it, keeping particle data
 * as raw structs in the layer's byte buffer. Update first ages every live particle with
 * ProcessLifeTime, integrating it with StepParticle while it is before its target keyframe and
 * otherwise moving it on with NextKeyFrame or removing it. It then emits from each emitter
 * context, first any pending burst count and then a time-based stream. New particles are built by
 * InitParticle and always handed to NextKeyFrame next, which sets the per-second rates that
 * StepParticle applies. Living particles drive contexts in the birth layer by index, and dying
 * ones add a context to the death layer, so these layers chain emitters through particles.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Update is the only public method besides ParticleSize; the protected members are the steps
    /// it calls on particles laid out as Particle15974472.
    /// </summary>
    public class LayerUpdater2129905135 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, which is the stride of the raw buffer that Update
        /// casts to Particle15974472*.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle15974472);

        /// <summary>
        /// The slot may still hold an old particle, and the Delta fields are not written here, so
        /// callers follow with NextKeyFrame. delta is the fraction of the frame by which the
        /// particle is backdated: 0 places it at the context's current position, 1 at its previous
        /// one.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D randVector, direction;
            ref Emitter emitter = ref layer.Emitter;
            // Maps a NextFloat value in [0,1) to (-1,1], so each variance is applied on both sides
            // of its base value; a lifetime of 2 with variance 0.5 gives 1.5 to 2.5.
            float rand = 1F - (random.NextFloat() * 2);

            (*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * rand);
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            Vector2D deltaPosition = default;
            // Offset back along the context's movement this frame: with Position (10,0),
            // PrevPosition (0,0) and delta 0.25 the particle is emitted at (7.5,0), spreading
            // particles emitted within one frame along the path instead of stacking them.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);

            Vector2D.Add(in emitterContext.Position, in deltaPosition, out (*particle).EmitPosition);

            // The emitter function gives the spawn offset, which becomes both the start position
            // relative to EmitPosition and the basis of the launch direction.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out direction);

            // randVector is kept because the same two random values also pick the color-mask pixel
            // below, so where a particle lands inside the position-variance box matches the part
            // of the mask it samples.
            randVector.X = random.NextFloat();
            // ((r * 2) - 1) spans -1 to 1, so the jitter covers plus or minus PositionVariance on
            // this axis.
            direction.X += ((randVector.X * 2F) - 1F) * emitter.PositionVariance.X;
            // EmitterPosition minus origin places the emitter relative to the origin passed to
            // Update.
            direction.X += emitter.EmitterPosition.X - origin.X;
            randVector.Y = random.NextFloat();
            direction.Y += ((randVector.Y * 2F) - 1F) * emitter.PositionVariance.Y;
            direction.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = (transform.A * direction.X) + (transform.B * direction.Y);
            (*particle).Position.Y = (transform.C * direction.X) + (transform.D * direction.Y);

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Position was already taken from the offset, so shifting by DirectionOrigin here
            // changes only the launch direction, which points along the offset plus
            // DirectionOrigin.
            direction.X += emitter.DirectionOrigin.X;
            direction.Y += emitter.DirectionOrigin.Y;

            // A zero vector is not normalized and stays zero, so the particle gets no launch speed
            // and only what it inherits from the context.
            if (direction.X != 0 || direction.Y != 0)
            {
                Vector2D.Normalize(in direction, out direction);
            }

            (*particle).Direction.X = (transform.A * direction.X) + (transform.B * direction.Y);
            (*particle).Direction.Y = (transform.C * direction.X) + (transform.D * direction.Y);

            // The normalized, transformed direction is scaled by a speed drawn from Speed plus or
            // minus SpeedVariance, turning Direction into a velocity that StepParticle multiplies
            // by seconds.
            rand = 1F - (random.NextFloat() * 2F);
            float speed = emitter.Speed + (emitter.SpeedVariance * rand);

            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // Radial and tangential accelerations are fixed per particle here and applied by
            // StepParticle relative to the particle's offset from EmitPosition.
            rand = 1F - (random.NextFloat() * 2F);
            (*particle).RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * rand);
            rand = 1F - (random.NextFloat() * 2F);
            (*particle).TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * rand);

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Scales each random value to a pixel index: for a 64-pixel-wide mask and randVector.X
            // 0.5 this gives (int)(0.5 * 63) = 31, and the -1 keeps the index inside the row.
            int maskX = (int)(randVector.X * (emitter.ColorMaskImageSize.Width - 1));
            int maskY = (int)(randVector.Y * (emitter.ColorMaskImageSize.Height - 1));

            // The mask is read as row-major 32-bit pixels, so the pixel address is maskX plus
            // maskY rows of Width pixels.
            uint* maskPixel = (uint*)emitter.ColorMaskImage;
            maskPixel += maskX + maskY * emitter.ColorMaskImageSize.Width;

            Color colorMask;
            colorMask.Argb = *maskPixel;

            ColorF colorMaskF;
            // Multiplying by 0.003921569, about 1/255, brings each 0–255 channel into 0–1.
            colorMaskF.R = colorMask.R * 0.003921569F;
            colorMaskF.G = colorMask.G * 0.003921569F;
            colorMaskF.B = colorMask.B * 0.003921569F;
            colorMaskF.A = colorMask.A * 0.003921569F;

            // Each channel is keyframe 0's color times the mask, blended with the parent context's
            // color by ColorInheritance, then jittered. With color 1, mask 0.5, inheritance 0.25
            // and parent 0.2 the result is 0.5 * 0.75 + 0.2 * 0.25 = 0.425 before variance. The
            // mask factor is stored so NextKeyFrame can apply it to later keyframe targets.
            rand = 1F - (random.NextFloat() * 2F);
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = colorMaskF.R;
            (*particle).ColorR *= colorMaskF.R;
            (*particle).ColorR = (*particle).ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * rand;

            rand = 1F - (random.NextFloat() * 2F);
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = colorMaskF.G;
            (*particle).ColorG *= colorMaskF.G;
            (*particle).ColorG = (*particle).ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * rand;

            rand = 1F - (random.NextFloat() * 2F);
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = colorMaskF.B;
            (*particle).ColorB *= colorMaskF.B;
            (*particle).ColorB = (*particle).ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * rand;

            rand = 1F - (random.NextFloat() * 2F);
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = colorMaskF.A;
            (*particle).ColorA *= colorMaskF.A;
            (*particle).ColorA = (*particle).ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * rand;

            // Size follows the color pattern without a mask; RenderSize starts equal to Size and
            // is what child contexts copy.
            rand = 1F - (random.NextFloat() * 2F);
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
            (*particle).RenderSizeX = (*particle).SizeX;

            rand = 1F - (random.NextFloat() * 2F);
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * rand;
            (*particle).RenderSizeY = (*particle).SizeY;

            // Frame and FrameSpeed start from keyframe 0 and the emitter; NextKeyFrame may replace
            // FrameSpeed right after.
            rand = 1F - (random.NextFloat() * 2F);
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rand;

            rand = 1F - (random.NextFloat() * 2F);
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are packed from index 0 to ParticlesCount -
        /// 1, and removals fill the gap from the end.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // 16 ms gives 0.016 s, and delta 62.5 turns a leftover time into a fraction of this
            // frame for InitParticle.
            float timeInSeconds = frameTime * 0.001F;
            float delta = 1F / timeInSeconds;

            // The copy placed in the physics context below therefore holds the layer time
            // including this frame.
            layer.ElapsedTime += timeInSeconds;

            // Pinning the byte array keeps the particle pointers valid for the whole update.
            fixed (byte* particleData = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)particleData;

                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // One context on the stack is filled once per frame and shared by every
                // StepParticle call below.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                // Gravity and wind are scaled by the layer's scale once here rather than per
                // particle.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // The bound is re-read on each pass because removals shrink ParticlesCount.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle, after adding this frame's time, has not reached its
                    // target keyframe's start time.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // Past the target keyframe: NextKeyFrame either sets up the next segment
                        // or reports the end of the particle's life.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // A dying particle drops its birth context and starts a death-layer
                            // context at its final render position, color and size, with
                            // PrevPosition equal to Position so that context's first emissions are
                            // not spread along a path.
                            birthLayer.RemoveEmitter(i);

                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;
                            // The death context starts with the death layer's initial burst and an
                            // empty time accumulator, and inherits the particle's lifetime for its
                            // emission window.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0F : float.MinValue;

                            // Swap-remove: the last particle is copied into slot i and the count
                            // drops, so particle order is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's time so the re-check, which adds it again, tests
                            // the same age against the new keyframe instead of aging the particle
                            // twice.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Re-runs index i, which now holds either the swapped-in particle or the
                        // same particle with a new target; a particle that passes several
                        // keyframes in one frame is moved past each in turn.
                        i--;
                        continue;
                    }

                    // Birth context i is updated from particle i, so the birth layer's contexts
                    // are expected to stay aligned with this array; PrevPosition keeps last
                    // frame's position so child emissions spread along this frame's movement.
                    ref EmitterContext birthEmitterContext = ref birthLayer.EmitterContexts[i];
                    birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                    birthEmitterContext.Position = particles[i].RenderPosition;
                    birthEmitterContext.Direction = particles[i].Direction;
                    birthEmitterContext.Color.R = particles[i].ColorR;
                    birthEmitterContext.Color.G = particles[i].ColorG;
                    birthEmitterContext.Color.B = particles[i].ColorB;
                    birthEmitterContext.Color.A = particles[i].ColorA;
                    birthEmitterContext.Size.X = particles[i].RenderSizeX;
                    birthEmitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // Prepare runs before any InitParticle call of this frame emits through the
                // emitter function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                // The configured limit is clamped to the layer's capacity so writes at
                // particles[ParticlesCount] stay within Capacity slots.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Process initialization and repetition.

                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref EmitterContext emitterInfo = ref emitters[emitterIndex];

                    // Emits the pending burst; if the limit stops it, the rest of
                    // EmitParticleCount stays on the context and is tried again next frame.
                    while (emitterInfo.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // Burst particles are placed at the context's current position (delta 0)
                        // and are not aged this frame.
                        InitParticle(random, layer, ref emitterInfo, in origin, in transform, &particles[layer.ParticlesCount], 0F);
                        // NextKeyFrame must follow InitParticle so the slot's Delta fields and
                        // FrameSpeed are set for the segment toward the next keyframe.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Each new particle appends a birth context, keeping the index alignment
                        // used in the loop above.
                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0;
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0F : float.MinValue;

                        layer.ParticlesCount++;
                        emitterInfo.EmitParticleCount--;
                    }
                }

                // Processing emission.

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // emissionRate is compared against seconds below, so it acts as the time between
                // emitted particles; zero or less turns the stream off.
                float emissionRate = environment.EmissionRate;

                if (emissionRate > 0)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitters[emitterIndex];

                        // The context's own age advances here, and only for layers with a positive
                        // emission rate.
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means no end; otherwise emission stops once the context
                        // is older than Duration.
                        if (environment.Duration == -1 || elapsedTime <= environment.Duration)
                        {
                            // The window check is skipped when it covers the whole life, 0 to 1.
                            // Otherwise, with StartEmitTimePercent 0.2, EndEmitTimePercent 0.8 and
                            // a context LifeTime of 2, emission happens only between 0.4 s and 1.6
                            // s of context age.
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                            {
                                // Time starting and completion of emission.

                                float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    // Skipping leaves EmitCount unchanged, so time outside the
                                    // window does not build up.
                                    continue;
                                }
                            }

                            // EmitCount holds leftover seconds, not a count. With emissionRate
                            // 0.01, a stored 0.005 and a 0.016 s frame this is 0.021, which emits
                            // two particles with remainders 0.011 and 0.001, and 0.001 is stored.
                            float timeRemainder = emitterContext.EmitCount + timeInSeconds;

                            while (timeRemainder >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                timeRemainder -= emissionRate;
                                // timeRemainder is how long before the end of this frame the
                                // particle was emitted; times delta it backdates the spawn point,
                                // so in the example above the first particle starts 0.011 * 62.5 =
                                // 0.6875 of the way back toward PrevPosition.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], timeRemainder * delta);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, timeRemainder);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that is not kept is not counted, so its slot is
                                // overwritten by the next emission.
                                if (kept)
                                {
                                    ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                                    // PrevPosition takes the spawn position before stepping and
                                    // Position the stepped one, so the child context's movement
                                    // covers the particle's partial frame.
                                    birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    // Steps the particle by its leftover time so it is as far
                                    // along as if it had been emitted at that moment.
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], timeRemainder);

                                    birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // A negative head start: when the birth layer next adds a
                                    // frame of the same length, its accumulator equals
                                    // timeRemainder, matching the particle's actual age.
                                    birthEmitterContext.EmitCount = timeRemainder - timeInSeconds;
                                    birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0F : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // Only true when the particle limit stopped the loop; the backlog is
                            // then cut below one interval, so 0.035 with rate 0.01 keeps 0.005 and
                            // the stream does not burst once room frees up.
                            if (timeRemainder >= emissionRate)
                            {
                                timeRemainder %= emissionRate;
                            }

                            emitterContext.EmitCount = timeRemainder;
                        }
                    }
                }
            }
        }

        // Processing particle lifetime.

        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            // keyframes[KeyFrameIndex] is the target keyframe, since NextKeyFrame has already
            // advanced the index. With LifeTime 2 and a target StartTimePercent of 0.5, this stays
            // true until 1 s of age.
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Writes the frame's scaled gravity and wind into the shared context that StepParticle
        /// reads.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        // Particle simulation depending on the physical environment.

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Color, size and frame above change linearly at the rates set by NextKeyFrame.
            // Acceleration starts at zero each step, and the radial and tangential terms exist
            // only when the particle has an offset from EmitPosition.
            Vector2D acceleration = Vector2D.Zero;

            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D normalized = default, right;

                Vector2D.Normalize(in (*particle).Position, out normalized);
                // right is the offset direction turned a quarter turn: an offset (1,0) gives
                // (0,-1), so TangentialAccel pushes sideways around EmitPosition while RadialAccel
                // pushes away from it.
                right = new Vector2D(normalized.Y, -normalized.X);

                normalized.X *= (*particle).RadialAccel;
                normalized.Y *= (*particle).RadialAccel;

                right.X *= (*particle).TangentialAccel;
                right.Y *= (*particle).TangentialAccel;

                acceleration.X = normalized.X + right.X;
                acceleration.Y = normalized.Y + right.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magneticForce;

            // The magnetic pull grows with the distance from the particle's world position,
            // EmitPosition plus Position, to MagneticPoint.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in acceleration, in magneticForce, out acceleration);

            Vector2D airResistance;

            // Air resistance opposes the velocity in proportion to it.
            airResistance.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;

            // Velocity is updated before position, so the position moves with this step's new
            // velocity; wind then shifts the position directly without changing velocity.
            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += context->Wind.X * timeInSeconds;
            (*particle).Position.Y += context->Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // RenderPosition is rebuilt from EmitPosition and Position on every step, so this
            // blend toward BlendPosition and the curve offset below affect only the drawn position
            // and never feed back into the physics. At half its life with multiplier 0.5, blend is
            // 0.25.
            float blend = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, blend, out (*particle).RenderPosition);

            // The same age fraction, 0 at birth and 1 at LifeTime, samples the Bezier curve, whose
            // point is added as an offset to the drawn position.
            float time = (*particle).ElapsedTime / (*particle).LifeTime;
            Vector2D express;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, time, out express);

            Vector2D.Add(in (*particle).RenderPosition, in express, out (*particle).RenderPosition);
        }

        // Setting the next key frame for a particle.

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            // At the last key frame the particle dies unless Loopback restarts it from key frame 0
            // with elapsed time reset. A particle with no lifetime dies even with Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
                {
                    // False tells Update the particle's life is over; no particle fields are
                    // changed in that case.
                    return false;
                }
                else
                {
                    (*particle).KeyFrameIndex = 0;
                    (*particle).ElapsedTime = 0;
                }
            }

            // The flags come from the keyframe being left, so each flag decides whether its
            // channel animates over the segment that starts at that keyframe.
            ref KeyFrame2 currentKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            ref KeyFrame2 nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // delta is one over the seconds left until the next keyframe starts, so each rate
            // below reaches its target exactly then. With ColorA at 1, a target of 0 and 0.5 s
            // left, DeltaColorA becomes (0 - 1) * 2 = -2 per second.
            float delta = 1F / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
            float rand;

            // Random values are drawn only for flagged channels, so the flags change how much of
            // the random sequence each transition uses.
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1F - (random.NextFloat() * 2F);
                // Color targets are multiplied by the mask stored at spawn, so a masked particle
                // keeps its tint through later keyframes.
                float val = nextKeyFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = (val + nextKeyFrame.ColorVariance.R * rand - (*particle).ColorR) * delta;
            }
            else
            {
                (*particle).DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1F - (random.NextFloat() * 2F);
                float val = nextKeyFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = (val + nextKeyFrame.ColorVariance.G * rand - (*particle).ColorG) * delta;
            }
            else
            {
                (*particle).DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1F - (random.NextFloat() * 2F);
                float val = nextKeyFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = (val + nextKeyFrame.ColorVariance.B * rand - (*particle).ColorB) * delta;
            }
            else
            {
                (*particle).DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1F - (random.NextFloat() * 2F);
                float val = nextKeyFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = (val + nextKeyFrame.ColorVariance.A * rand - (*particle).ColorA) * delta;
            }
            else
            {
                (*particle).DeltaColorA = 0;
            }

            // Size targets have no mask; an unflagged channel gets a zero rate and holds its
            // current value.
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1F - (random.NextFloat() * 2F);
                (*particle).DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * rand - (*particle).SizeX) * delta;
            }
            else
            {
                (*particle).DeltaSizeX = 0F;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                rand = 1F - (random.NextFloat() * 2F);
                (*particle).DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * rand - (*particle).SizeY) * delta;
            }
            else
            {
                (*particle).DeltaSizeY = 0F;
            }

            // Drawn whether or not the Frame flag is set, and used by both branches below.
            rand = 1F - (random.NextFloat() * 2F);

            // With the flag, FrameSpeed is set to reach the target frame at the next keyframe;
            // without it, a fresh speed is drawn from the emitter settings.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * rand - (*particle).Frame) * delta;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }

            // KeyFrameIndex now names the next keyframe, which ProcessLifeTime tests the
            // particle's age against.
            return true;
        }
    }
}
