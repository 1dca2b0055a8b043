/*
 * Advances one particle layer by one frame: it ages and moves live particles, retires those that
 * run out of keyframes, and spawns new ones from the layer's emitter contexts. Particles sit as
 * fixed-size structs packed in the layer's byte buffer, which is pinned and addressed by pointer,
 * and removal swaps the last particle into the freed slot so the array stays dense up to
 * ParticlesCount. Update calls ProcessLifeTime to age a particle against its target keyframe,
 * StepParticle to integrate colour, size, frame and motion, and NextKeyFrame to pick the next
 * keyframe and compute per-second deltas that reach it, while InitParticle seeds new particles. A
 * retired particle leaves an emitter context in the death layer carrying its position, velocity,
 * colour, size and lifetime. Emission runs first as bursts from each context's pending count, then
 * over time at one particle per EmissionRate seconds, and both are capped by the particle limit
 * and the buffer capacity.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Works on a layer whose ParticlesData holds Particle7585864 structs back to back, with the
    /// stride reported by ParticleSize.
    /// </summary>
    public class LayerUpdater1064551934 : LayerUpdater
    {
        public override unsafe int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, keyframe 0 and the emitter context.
        /// Each randomised value uses t = 1 - 2r for a draw r, so r = 0 gives +1 and r = 1 gives
        /// -1, and adds variance * t to the base value. Deltas are left untouched and KeyFrameIndex
        /// is 0, so every caller here runs NextKeyFrame right after.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle7585864* particle,
            float delta)
        {
            float t;
            ref Emitter emitter = ref layer.Emitter;

            t = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D emitVelocity = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 uses the
            // current position and delta 0.25 starts the particle a quarter of the way back along
            // the emitter's last move, spreading particles spawned in one step along the path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitVelocity);
            Vector2D.Multiply(in emitVelocity, delta, out emitVelocity);
            Vector2D.Add(in emitterContext.Position, in emitVelocity, out particle->EmitPosition);

            Vector2D position;
            float rotateX, rotateY;
            Vector2D positionVariance = default;

            // The shape offset from the emitter function gets a uniform jitter per axis, where a
            // draw of 0 gives -PositionVariance and 1 gives +PositionVariance, and then the
            // emitter's own offset relative to origin.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            positionVariance.X = random.NextFloat();
            position.X += (positionVariance.X * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            positionVariance.Y = random.NextFloat();
            position.Y += (positionVariance.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform is applied, so Position is an offset from
            // EmitPosition rather than a world point, and RenderPosition adds the two.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            t = 1f - random.NextFloat() * 2f;
            // Angle is in degrees, and the unit direction goes through the same matrix, so a
            // transform that scales also scales the launch speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * t), out rotateX, out rotateY);
            particle->Direction.X = transform.A * rotateX + transform.B * rotateY;
            particle->Direction.Y = transform.C * rotateX + transform.D * rotateY;

            t = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * t;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            t = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;

            t = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;

            // The inherited emitter velocity is added after speed scaling, so SpeedInheritance 1
            // adds the full context direction whatever Speed is.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            t = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // This is a linear blend of the keyframe 0 colour and the context colour: Color.R 1,
            // context 0.2 and ColorInheritance 0.25 give 0.8 before variance. The same pattern
            // repeats for G, B, A and both size axes.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance)
                + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t;

            t = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance)
                + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;

            t = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance)
                + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t;

            t = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance)
                + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * t;

            t = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance)
                + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
            // RenderSize starts equal to Size, and StepParticle rebuilds it from Size on every
            // step before adding turbulence.
            particle->RenderSizeX = particle->SizeX;

            t = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance)
                + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * t;
            particle->RenderSizeY = particle->SizeY;

            t = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t;

            t = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
        }

        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            // frameTime is in milliseconds, so 16 gives a step of 0.016 s.
            float timeAtSeconds = frameTime * 0.001f;
            // This reciprocal of the step turns leftover emit time into the delta InitParticle
            // takes: 0.004 s left of a 0.016 s step gives 0.25.
            float fps60TimeAtSeconds = 1f / timeAtSeconds;
            layer.ElapsedTime += timeAtSeconds;

            // The buffer is pinned so the particle pointers stay valid. They are valid only inside
            // this block.
            fixed (byte* pdata = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)pdata;
                Layer deathLayer = layer.DeathLayer;
                // One physics context on the stack holds the layer's total elapsed time and the
                // gravity and wind scaled by scale. Every StepParticle call in this update shares
                // it.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                // i is decremented after a retire or a keyframe change so the same slot runs
                // again. After a swap the slot holds the former last particle, and after a
                // keyframe change it holds the same particle with new deltas.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // This is true while the particle, with this step's time added, is still short
                    // of its target keyframe's start time.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeAtSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeAtSeconds);
                    }
                    else
                    {
                        // False means no next keyframe exists and the particle does not loop, so
                        // it is retired.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The retired particle becomes an emitter in the death layer. It
                            // starts at its final render position and has no movement, since
                            // PrevPosition equals Position, and it passes on its velocity, colour
                            // and render size as inheritance sources.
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
                            // The death emitter gets an initial burst of InitialParticleCount and
                            // the particle's lifetime, which scales that layer's start and end
                            // emit window.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // float.MinValue is so negative that adding frame times never makes it
                            // non-negative. The burst loop here does not check ElapsedTime, so a
                            // failed roll still gets its burst.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability
                                ? 0f
                                : float.MinValue;
                            // This is a swap-remove: the last particle moves into slot i, so
                            // particle order is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The step's time is taken back so ProcessLifeTime adds it once more
                            // when the slot is reprocessed against the new keyframe. After a loop
                            // reset this briefly makes ElapsedTime negative, and the re-add brings
                            // it back to zero.
                            particles[i].ElapsedTime -= timeAtSeconds;
                        }
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit wraps to a large uint in this cast, which leaves
                // Capacity as the cap.
                uint emitParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (emitParticleLimit > layer.Capacity) emitParticleLimit = layer.Capacity;

                // In the burst, each context spends its pending count at delta 0. Whatever the
                // limit blocks stays in EmitParticleCount for later updates.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0
                        && layer.ParticlesCount < emitParticleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform,
                            &particles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var emitterEnv = ref layer.EmitterEnvironment;
                // EmissionRate is used as seconds per particle: EmitCount accumulates time, and
                // each whole EmissionRate spent emits one particle. Zero or less turns timed
                // emission off.
                var emitRate = emitterEnv.EmissionRate;
                if (emitRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsed = emitterContext.ElapsedTime += timeAtSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsed < 0) continue;
                        // A Duration of -1 means the context emits for as long as it lives.
                        // Otherwise it emits only while its elapsed time is within Duration.
                        if (emitterEnv.Duration == -1f || elapsed <= emitterEnv.Duration)
                        {
                            // The window check is skipped for the default 0 to 1 range. Otherwise
                            // emission is limited to StartEmitTimePercent through
                            // EndEmitTimePercent of the context's LifeTime, so 0.2 and 0.5 of 2 s
                            // give 0.4 to 1.0 s. Skipped steps do not add to EmitCount.
                            if (emitterEnv.StartEmitTimePercent != 0f
                                || emitterEnv.EndEmitTimePercent != 1f)
                            {
                                float startAt = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                                float endAt = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startAt
                                    || emitterContext.ElapsedTime > endAt)
                                {
                                    continue;
                                }
                            }

                            // Example: EmissionRate 0.01, EmitCount 0.005 and a 0.016 s step give
                            // 0.021. Two particles come out with 0.011 and then 0.001 left, and
                            // 0.001 carries over.
                            float incEmitCount = emitterContext.EmitCount + timeAtSeconds;
                            while (incEmitCount >= emitRate
                                && layer.ParticlesCount < emitParticleLimit)
                            {
                                incEmitCount -= emitRate;
                                // After the subtraction, incEmitCount is how long ago this
                                // particle was due, so earlier particles get a larger delta and
                                // are aged longer below.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform,
                                    &particles[layer.ParticlesCount], incEmitCount * fps60TimeAtSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, incEmitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], incEmitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // When the limit stopped the loop, whole periods are dropped so no
                            // backlog builds up: 0.035 with rate 0.01 keeps 0.005.
                            if (incEmitCount >= emitRate)
                            {
                                incEmitCount %= emitRate;
                            }
                            emitterContext.EmitCount = incEmitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and compares the age with the start time of keyframe
        /// KeyFrameIndex, which after NextKeyFrame is the keyframe being moved toward. For example,
        /// lifetime 2 s and StartTimePercent 0.5 keep the particle until age 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime
                < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Only gravity and wind are scaled, each axis by its own factor. The magnetic point, blend
        /// position and turbulence use raw values.
        /// </summary>
        protected unsafe void TransformPhysicsParameters
            (in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            context->Gravity.X = scale.X * environment.Gravity.X;
            context->Gravity.Y = scale.Y * environment.Gravity.Y;
            context->Wind.X = scale.X * environment.Wind.X;
            context->Wind.Y = scale.Y * environment.Wind.Y;
        }

        /// <summary>
        /// Advances one particle by timeInSeconds with explicit integration. It changes colour,
        /// size and frame linearly, feeds acceleration into velocity and then the new velocity and
        /// wind into position. It then applies blend and turbulence, which only touch
        /// RenderPosition and RenderSize, are rebuilt each step and never feed back into Position
        /// or Direction.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle7585864* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D newAcceleration = Vector2D.Zero;
            Vector2D radial = default;
            // Position is the offset from EmitPosition, so radial acceleration pushes along the
            // line from the emit point, outward for a positive RadialAccel. At exactly zero offset
            // there is no direction, so both terms are skipped.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out radial);
                // This vector is perpendicular to the radial direction: radial (1, 0) gives
                // tangential (0, -1).
                var tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                newAcceleration.X = radial.X + tangential.X;
                newAcceleration.Y = radial.Y + tangential.Y;
            }

            newAcceleration.X += context->Gravity.X;
            newAcceleration.Y += context->Gravity.Y;

            // The pull toward MagneticPoint grows linearly with the distance from the particle's
            // unblended world position, like a spring.
            Vector2D magneticForce = default;
            magneticForce.X = (physicsEnvironment.MagneticPoint.X
                - particle->EmitPosition.X
                - particle->Position.X)
                * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y
                - particle->EmitPosition.Y
                - particle->Position.Y)
                * physicsEnvironment.MagneticForce;

            Vector2D.Add(in newAcceleration, in magneticForce, out newAcceleration);

            Vector2D airResistance = default;
            // This is linear drag opposite to the current velocity.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in newAcceleration, in airResistance, out newAcceleration);

            // Velocity is updated first, so the position step below uses the new velocity.
            particle->Direction.X += newAcceleration.X * timeInSeconds;
            particle->Direction.Y += newAcceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly instead of accelerating it, so it leaves no lasting
            // velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend factor grows with age: ElapsedTime 1 of LifeTime 2 with multiplier 0.5
            // gives 0.25.
            float blendAlphaFactor
                = particle->ElapsedTime
                / particle->LifeTime
                * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D blendPosition = physicsEnvironment.BlendPosition;
            Vector2D.Mix(in particle->RenderPosition,
                in blendPosition,
                blendAlphaFactor,
                out particle->RenderPosition);

            // The sample point in the turbulence map is the render position shifted by
            // TurbulenceEvolution times the layer's total elapsed time, so the field scrolls over
            // time.
            int tx = (int)(particle->RenderPosition.X
                + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int ty = (int)(particle->RenderPosition.Y
                + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // The absolute value mirrors negative coordinates onto positive ones.
            tx = tx < 0 ? -tx : tx;
            ty = ty < 0 ? -ty : ty;
            // These give the tile index and the position within the tile on each axis.
            int xx = tx / physicsEnvironment.TurbulenceMapImageSize.Width;
            int xy = ty / physicsEnvironment.TurbulenceMapImageSize.Height;
            tx = tx - xx * physicsEnvironment.TurbulenceMapImageSize.Width;
            ty = ty - xy * physicsEnvironment.TurbulenceMapImageSize.Height;

            // Odd tiles are mirrored, so tx becomes Width - 1 - tx. With Width 64, a coordinate of
            // 70 gives tile 1 and remainder 6, which becomes 57, so neighbouring tiles meet
            // without a seam.
            tx += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (tx << 1)) * (xx & 1);
            ty += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (ty << 1)) * (xy & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime of particle age and is capped
            // at full strength.
            float factor = particle->ElapsedTime
                / physicsEnvironment.TurbulenceFadeInTime;
            if (factor > 1)
            {
                factor = 1;
            }

            // The map is read as one byte per texel, row by row with Width bytes per row.
            var turbulenceImage = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulence = default;
            turbulence.X = turbulenceImage[tx + ty
                * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Y reads the vertically flipped texel of the same map, so one map yields two
            // different components.
            turbulence.Y = turbulenceImage[tx + ((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - ty)
                * physicsEnvironment.TurbulenceMapImageSize.Width)];
            // Bytes map onto -1 to 1: 0 gives -1 and 255 gives 1.
            Vector2D.Multiply(in turbulence, 2f / 255f, out turbulence);
            Vector2D.Subtract(in turbulence, 1f, out turbulence);

            Vector2D offset = default;
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * factor, out offset);
            Vector2D.Add(in particle->RenderPosition, in offset, out particle->RenderPosition);

            // RenderSize was reset from Size above, so size turbulence does not accumulate, and
            // negative results are clamped to zero.
            float affectSize = physicsEnvironment.TurbulenceAffectSize * factor;
            particle->RenderSizeX += turbulence.X * affectSize;
            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0f;
            }

            particle->RenderSizeY += turbulence.Y * affectSize;
            if (particle->RenderSizeY < 0)
            {
                particle->RenderSizeY = 0f;
            }
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas so each flagged value
        /// reaches the next keyframe's value plus variance by that keyframe's start time. It
        /// returns false only when no next keyframe exists. Current values are not reset on a loop,
        /// so a looping particle moves from where it is toward keyframe 1.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // At the last keyframe, looping restarts at keyframe 0 with age reset; otherwise the
            // particle is finished. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // Flags come from the keyframe being left, and targets come from the one being
            // entered.
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex++];
            ParticlesFlags flags = keyFrame.UpdateFlags;

            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
            // This is the reciprocal of the time left until the next keyframe: lifetime 2 s,
            // StartTimePercent 0.5 and age 0.2 s give 1/0.8. ColorR 0.2 with a target of 1.0 then
            // gets DeltaColorR of 1.0 per second.
            float timeFactor = 1f / (next.StartTimePercent * particle->LifeTime
                - particle->ElapsedTime);

            // An unflagged channel gets a zero delta and holds its value until a later keyframe
            // changes it.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float target = next.Color.R;
                particle->DeltaColorR = (target
                    + next.ColorVariance.R * variance - particle->ColorR) * timeFactor;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float target = next.Color.G;
                particle->DeltaColorG = (target
                    + next.ColorVariance.G * variance - particle->ColorG) * timeFactor;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float target = next.Color.B;
                particle->DeltaColorB = (target
                    + next.ColorVariance.B * variance - particle->ColorB)
                    * timeFactor;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float target = next.Color.A;
                particle->DeltaColorA = (target
                    + next.ColorVariance.A * variance - particle->ColorA) * timeFactor;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (
                    next.Size.X
                        + next.SizeVariance.X * variance - particle->SizeX)
                    * timeFactor;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (
                    next.Size.Y
                        + next.SizeVariance.Y * variance - particle->SizeY)
                    * timeFactor;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }

            // This value is drawn before the branch, so one draw is taken whichever branch runs.
            // Without the Frame flag, the frame speed is re-rolled from the emitter settings
            // instead of aimed at a target frame.
            float spinVariance = 1f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (
                    next.Frame
                        + next.FrameVariance * spinVariance
                        - particle->Frame)
                    * timeFactor;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed
                    + emitter.FrameSpeedVariance * spinVariance;
            }

            return true;
        }
    }
}
