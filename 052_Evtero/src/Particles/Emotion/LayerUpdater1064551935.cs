/*
 * Runs one frame of a keyframed 2D particle layer whose particles live in a pinned byte buffer and
 * drive emitters in a birth layer and a death layer. Update first ages each live particle: it
 * steps the physics until the particle reaches its target keyframe, then picks the next segment or
 * kills it. Living particles copy their state into the birth-layer emitter at the same index, and
 * dying ones spawn a death-layer emitter. New particles then come from this layer's own emitters,
 * first as pending bursts and then at a fixed interval. NextKeyFrame sets per-second deltas that
 * StepParticle applies until ProcessLifeTime reports the target keyframe reached.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Treats layer.ParticlesData as a packed array of Particle7585864, so ParticleSize must match
    /// that struct for the buffer to be sized and indexed correctly.
    /// </summary>
    public unsafe class LayerUpdater1064551935 : LayerUpdater
    {
        public override int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Fills a new particle from the emitter settings and keyframe 0. Each randomised property
        /// takes its own draw f = 1 - 2r, which maps r from 0..1 to 1..-1, so a value spreads by up
        /// to plus or minus its variance. Keyframe deltas are not set here, and callers run
        /// NextKeyFrame right after.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D offset;

            ref var emitter = ref layer.Emitter;

            // LifeTime 2 with LifeTimeVariance 0.5 gives a lifetime between 1.5 and 2.5 seconds.
            var f = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * f;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D offset2, emitterOffset;
            // Places the emit point on the emitter's path during this frame: delta 0 uses the
            // current position and delta 1 the previous one. With delta 0.72 the point lies 72% of
            // the way back toward PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out offset2);
            Vector2D.Multiply(in offset2, delta, out offset2);
            Vector2D.Add(in emitterContext.Position, in offset2, out particle->EmitPosition);
            // The emitter function supplies a shape offset, which is then jittered and shifted by
            // the emitter position relative to origin before the transform is applied.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitterOffset);

            offset.X = random.NextFloat();
            // (r*2 - 1) spreads the jitter evenly between -PositionVariance and +PositionVariance
            // on each axis.
            emitterOffset.X += (offset.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitterOffset.X += emitter.EmitterPosition.X - origin.X;

            offset.Y = random.NextFloat();
            emitterOffset.Y += (offset.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitterOffset.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position holds the offset from EmitPosition after the 2x2 transform (A B / C D) is
            // applied. The physics later works on this offset while EmitPosition stays fixed.
            particle->Position.X = transform.A * emitterOffset.X + transform.B * emitterOffset.Y;
            particle->Position.Y = transform.C * emitterOffset.X + transform.D * emitterOffset.Y;
            
            // RenderPosition is the absolute point used for drawing and for driving child
            // emitters.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            f = 1.0f - random.NextFloat() * 2.0f;
            // The unit vector for the jittered angle goes through the same transform as the
            // position offset, so emission direction follows the layer's rotation and scale.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * f), out var y, out var x);
            particle->Direction.X = transform.A * y + transform.B * x;
            particle->Direction.Y = transform.C * y + transform.D * x;

            f = 1.0f - random.NextFloat() * 2.0f;
            var speed = emitter.Speed + emitter.SpeedVariance * f;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            f = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * f;

            f = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * f;

            // Adds a share of the parent emitter's velocity after speed scaling, so
            // SpeedInheritance 0 ignores the parent's motion and 1 adds it in full.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            f = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends keyframe 0's colour with the parent emitter's colour by ColorInheritance
            // before variance is added. With R 1.0, parent R 0.0 and inheritance 0.25 this gives
            // 0.75, plus or minus ColorVariance.R.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * f;

            f = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * f;

            f = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * f;

            f = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * f;

            f = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * f;
            // The render size starts equal to the logical size, and turbulence in StepParticle
            // adjusts only the render copy.
            particle->RenderSizeX = particle->SizeX;

            f = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * f;
            particle->RenderSizeY = particle->SizeY;

            f = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * f;

            f = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * f;
        }

        /// <summary>
        /// Works in three passes over shared state: aging and removal, burst emission, then rate
        /// emission. ParticlesCount and the birth layer's emitters must grow and shrink together,
        /// because particle i is paired with birthLayer.EmitterContexts[i].
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, and all timing below is in seconds.
            var deltaTime = frameTime * 0.001f;
            var invDelta = 1.0f / deltaTime;
            layer.ElapsedTime += deltaTime;

            // Pins the byte buffer so raw particle pointers stay valid for the whole update.
            fixed (byte* particlesPointer = layer.ParticlesData)
            {
                var particles = (Particle7585864*)particlesPointer;
                var birthLayer = layer.BirthLayer;
                var deathLayer = layer.DeathLayer;

                // A single stack-allocated context holds this frame's layer time and scaled
                // gravity and wind, and every StepParticle call shares it.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // The loop bound is re-read each pass because removal shrinks ParticlesCount
                // inside the loop.
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still short of its target keyframe, so it just
                    // moves forward by deltaTime.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], deltaTime);
                    }
                    else
                    {
                        // The target keyframe was reached, so either a new segment is set up or
                        // the particle dies when no keyframe follows and it cannot loop.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Drops the birth-layer emitter that was paired with this particle.
                            birthLayer.RemoveEmitter(i);

                            // A dying particle starts a death-layer emitter at its last rendered
                            // position, velocity, colour and size, with a pending burst of
                            // InitialParticleCount.
                            ref var context = ref deathLayer.AddEmitter();
                            context.Position = particles[i].RenderPosition;
                            context.PrevPosition = context.Position;
                            context.Direction = particles[i].Direction;
                            context.Color.R = particles[i].ColorR;
                            context.Color.G = particles[i].ColorG;
                            context.Color.B = particles[i].ColorB;
                            context.Color.A = particles[i].ColorA;
                            context.Size.X = particles[i].RenderSizeX;
                            context.Size.Y = particles[i].RenderSizeY;
                            context.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            context.EmitCount = 0;
                            context.LifeTime = particles[i].LifeTime;
                            // An emitter that loses the EmitProbability roll starts at
                            // float.MinValue, so its accumulated age never becomes non-negative
                            // and it never emits by rate.
                            context.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            // Swap-remove: the last particle moves into slot i and the count
                            // drops, keeping the array dense without shifting.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's aging, because the particle is processed again
                            // at the same index and ProcessLifeTime would otherwise add deltaTime
                            // twice.
                            particles[i].ElapsedTime -= deltaTime;
                        }
                        // Revisits slot i, which now holds either the same particle on its new
                        // keyframe or the particle swapped in from the end.
                        i--;
                        continue;
                    }

                    // Moves the paired birth emitter along with the particle. Keeping the old
                    // position as PrevPosition lets child emission interpolate along the path.
                    ref var emitterContext = ref birthLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].RenderSizeX;
                    emitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // Lets the emitter function set up from its parameters before any InitParticle
                // call uses it in this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of the configured limit and the buffer capacity, so
                // writes at particles[ParticlesCount] stay inside the buffer.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitterContexts[i];
                    // Pending burst particles are emitted until the burst is spent or the cap is
                    // hit. Any count left over stays in EmitParticleCount for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // Delta 0 places burst particles at the emitter's current position.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        // Sets up the first keyframe segment. Its result is ignored, so the
                        // particle is counted even when no segment follows.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        ref var context = ref birthLayer.AddEmitter();
                        context.Position = particles[layer.ParticlesCount].RenderPosition;
                        context.PrevPosition = context.Position;
                        context.Direction = particles[layer.ParticlesCount].Direction;
                        context.Color.R = particles[layer.ParticlesCount].ColorR;
                        context.Color.G = particles[layer.ParticlesCount].ColorG;
                        context.Color.B = particles[layer.ParticlesCount].ColorB;
                        context.Color.A = particles[layer.ParticlesCount].ColorA;
                        context.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        context.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        context.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        context.EmitCount = 0;
                        context.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        context.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var environment = ref layer.EmitterEnvironment;

                // emissionRate is an interval in seconds between particles, and 0 or less turns
                // rate emission off.
                var emissionRate = environment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        // Emitter age accumulates here. An emitter whose age started at
                        // float.MinValue stays negative and is skipped below.
                        var elapsedTime = emitterContext.ElapsedTime += deltaTime;
                        if (elapsedTime < 0) continue;
                        // Duration -1 means the emitter emits for as long as it lives. Otherwise
                        // it stops once its age passes Duration.
                        if (environment.Duration == -1.0f || elapsedTime <= environment.Duration)
                        {
                            // The emit window is a fraction of the emitter's lifetime and is
                            // checked only when it differs from the full 0..1 range. While outside
                            // it, EmitCount is not advanced.
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                            {
                                var minTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                var maxTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < minTime || emitterContext.ElapsedTime > maxTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries leftover seconds between frames. With a carry of
                            // 0.03, deltaTime 0.25 and rate 0.1, tempTime is 0.28 and two
                            // particles are emitted, leaving 0.18 and then 0.08.
                            var tempTime = emitterContext.EmitCount + deltaTime;

                            while (tempTime >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                tempTime -= emissionRate;

                                // After the subtraction, tempTime is how long before the frame's
                                // end this particle was born. With tempTime 0.18 and deltaTime
                                // 0.25 the emit point is 72% of the way back along the emitter's
                                // path.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], tempTime * invDelta);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, tempTime);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // If the particle is not kept, ParticlesCount is unchanged and the
                                // next emission reuses the same slot.
                                if (kept)
                                {
                                    ref var context = ref birthLayer.AddEmitter();
                                    // The child emitter's previous position is the spawn point,
                                    // and its current position is where the particle ends up after
                                    // its leftover time of motion.
                                    context.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], tempTime);
                                    context.Position = particles[layer.ParticlesCount].RenderPosition;
                                    context.Direction = particles[layer.ParticlesCount].Direction;
                                    context.Color.R = particles[layer.ParticlesCount].ColorR;
                                    context.Color.G = particles[layer.ParticlesCount].ColorG;
                                    context.Color.B = particles[layer.ParticlesCount].ColorB;
                                    context.Color.A = particles[layer.ParticlesCount].ColorA;
                                    context.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    context.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    context.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Starting the carry at tempTime - deltaTime means the child
                                    // emitter's accumulated time equals the particle's real age,
                                    // tempTime, once one full deltaTime is added.
                                    context.EmitCount = tempTime - deltaTime;
                                    context.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    context.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the cap stopped emission, this drops the backlog to less than
                            // one interval so it does not burst out later. Rate 0.1 and tempTime
                            // 0.35 leave 0.05.
                            if (tempTime >= emissionRate)
                            {
                                tempTime %= emissionRate;
                            }

                            // The remainder carries into the next frame's interval timing.
                            emitterContext.EmitCount = tempTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and checks it against the start time of the keyframe it is heading
        /// toward. KeyFrameIndex names that target, not the segment's start. With LifeTime 2 and
        /// StartTimePercent 0.5 it returns true until ElapsedTime reaches 1.0.
        /// </summary>
        protected bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the caller's scale, once per frame.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Colour, size and frame move linearly by the
        /// deltas from NextKeyFrame, motion follows the forces, and blend and turbulence then
        /// adjust only the render position and size.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            // Deltas are per second, so after the time left to the keyframe each value lands on
            // the target that NextKeyFrame chose.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration;
            acceleration = Vector2D.Zero;

            // Radial and tangential acceleration need a direction from the emit point, so they are
            // skipped while the offset is zero, where normalising is undefined.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out var t);
                // (t.Y, -t.X) is t turned a quarter turn, so tangential acceleration acts at right
                // angles to the radial direction.
                var o = new Vector2D(t.Y, -t.X);

                t.X *= particle->RadialAccel;
                t.Y *= particle->RadialAccel;

                o.X *= particle->TangentialAccel;
                o.Y *= particle->TangentialAccel;

                acceleration.X = t.X + o.X;
                acceleration.Y = t.Y + o.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D pathA;
            // The magnetic pull grows with distance from the particle's unblended position,
            // EmitPosition + Position, to MagneticPoint.
            pathA.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            pathA.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in pathA, out acceleration);

            Vector2D surfaceB;
            // Drag grows with velocity and always opposes it.
            surfaceB.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            surfaceB.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in surfaceB, out acceleration);

            // Velocity is updated before position, so the position step below uses the new
            // velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and is not added to velocity, so it never builds up
            // speed.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // Rebuilt from the physics state each step, so blend and turbulence offsets from
            // earlier steps never accumulate.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with the fraction of lifetime used, times
            // BlendAlphaMultiplier.
            var blendProgress = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendProgress, out particle->RenderPosition);

            // Turbulence lookup coordinates drift with layer time by TurbulenceEvolution and are
            // taken as absolute integers.
            var mapX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            var mapY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            mapX = mapX < 0 ? -mapX : mapX;
            mapY = mapY < 0 ? -mapY : mapY;
            // doubleX counts whole map widths, and subtracting them leaves the remainder within
            // one tile.
            var doubleX = mapX / physicsEnvironment.TurbulenceMapImageSize.Width;
            var doubleY = mapY / physicsEnvironment.TurbulenceMapImageSize.Height;
            mapX = mapX - doubleX * physicsEnvironment.TurbulenceMapImageSize.Width;
            mapY = mapY - doubleY * physicsEnvironment.TurbulenceMapImageSize.Height;
            // Odd tiles are mirrored so the map repeats without seams. For width 64, coordinate 70
            // gives tile 1 and remainder 6, which flips to 63 - 6 = 57, while 130 gives tile 2 and
            // stays at 2.
            mapX = mapX + (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (mapX << 1)) * (doubleX & 1);
            mapY = mapY + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (mapY << 1)) * (doubleY & 1);

            // Turbulence ramps in over TurbulenceFadeInTime seconds of particle age and then stays
            // at full strength.
            var fadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeIn > 1.0f) fadeIn = 1.0f;

            var ptr = (byte*)new IntPtr(physicsEnvironment.TurbulenceMapImage);
            Vector2D vec;
            // X is sampled at row mapY, and Y at the vertically mirrored row Height - 1 - mapY of
            // the same column, with rows Width bytes long.
            vec.X = (ptr + mapX)[mapY * physicsEnvironment.TurbulenceMapImageSize.Width];
            vec.Y = (ptr + mapX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - mapY) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Maps byte 0..255 to -1..1, so 255 becomes 1 and 0 becomes -1.
            Vector2D.Multiply(in vec, 1.0f / 127.5f, out vec);
            Vector2D.Subtract(in vec, 1.0f, out vec);

            Vector2D turb;
            // Turbulence is added to the render position only, so it does not feed back into the
            // physics.
            Vector2D.Multiply(in vec, physicsEnvironment.TurbulenceAffectPosition * fadeIn, out turb);
            Vector2D.Add(in particle->RenderPosition, in turb, out particle->RenderPosition);

            var sizeMul = physicsEnvironment.TurbulenceAffectSize * fadeIn;
            particle->RenderSizeX += vec.X * sizeMul;
            if (particle->RenderSizeX < 0) particle->RenderSizeX = 0.0f;

            particle->RenderSizeY += vec.Y * sizeMul;
            if (particle->RenderSizeY < 0) particle->RenderSizeY = 0.0f;
        }

        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // At the last keyframe the particle either dies (returns false) or restarts from
            // keyframe 0 with its age reset, when Loopback is set. A particle with no lifetime
            // dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The update flags of the keyframe being left decide which properties change during
            // the segment that starts now.
            ref var currKeyframe = ref keyframes[particle->KeyFrameIndex];
            var flags = currKeyframe.UpdateFlags;

            // After the increment, KeyFrameIndex names the target keyframe that ProcessLifeTime
            // tests against.
            particle->KeyFrameIndex++;

            float temp, timeMultiplier, prop;
            ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];
            // timeMultiplier is 1 over the seconds left until the target keyframe starts. With
            // LifeTime 2, StartTimePercent 0.5 and elapsed 0.2, 0.8 seconds remain.
            timeMultiplier = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // A flagged property gets a rate that reaches a randomised target on time. ColorR 0.2
            // heading to 1.0 over 0.8 seconds gives 1.0 per second. An unflagged property gets a
            // rate of 0 and holds its value.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                prop = nextKeyframe.Color.R;
                particle->DeltaColorR = (prop + nextKeyframe.ColorVariance.R * temp - particle->ColorR) * timeMultiplier;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                prop = nextKeyframe.Color.G;
                particle->DeltaColorG = (prop + nextKeyframe.ColorVariance.G * temp - particle->ColorG) * timeMultiplier;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                prop = nextKeyframe.Color.B;
                particle->DeltaColorB = (prop + nextKeyframe.ColorVariance.B * temp - particle->ColorB) * timeMultiplier;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                prop = nextKeyframe.Color.A;
                particle->DeltaColorA = (prop + nextKeyframe.ColorVariance.A * temp- particle->ColorA) * timeMultiplier;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * temp - particle->SizeX) * timeMultiplier;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                temp = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (nextKeyframe.Size.Y + nextKeyframe.SizeVariance.Y * temp - particle->SizeY) * timeMultiplier;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }

            // One draw is made whatever the Frame flag, so the number of draws is the same in both
            // branches.
            temp = 1.0f - random.NextFloat() * 2.0f;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * temp - particle->Frame) * timeMultiplier;
            }
            else
            {
                // Without the Frame flag the animation speed is rolled again from the emitter
                // settings instead of being fitted to a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
            }

            return true;
        }
    }
}
