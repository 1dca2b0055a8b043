/*
 * Advances one particle layer each frame and feeds a child layer. Live particles are aged and
 * stepped through keyframe segments, then moved by radial, tangential, curve and turbulence-map
 * physics. Each one's position, velocity, color and size are copied into the birth layer's emitter
 * context of the same index. Particles that finish their last keyframe are swap-removed along with
 * that context. Afterwards every emitter context of this layer spends accumulated time on new
 * particles at a fixed interval: InitParticle seeds each one, NextKeyFrame sets its first segment,
 * and each kept particle gets a new birth-layer context that inherits its state.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1091813497 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads ParticlesData as a packed array of this
        /// struct.
        /// </summary>
        public override int ParticleSize { get { return sizeof(Particle1294408); } }

        /// <summary>
        /// Seeds a new particle from the layer's emitter and keyframe 0. Each `1 - 2r` draw spreads
        /// a base value by up to plus or minus its variance. The draws are taken in a fixed order,
        /// so reordering them changes every particle produced from a given random seed. The delta
        /// argument is the fraction of this frame that lies after the particle's emission moment,
        /// and it places the particle between the emitter's previous and current positions.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1294408* particle, float delta)
        {
            Vector2D randomPosition, position;
            ref Emitter emitter = ref layer.Emitter;

            float variance = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // EmitPosition = Position + (PrevPosition - Position) * delta, so 0 gives the
            // emitter's current point and 1 its previous one; e.g. (0,0) now, (10,0) before and
            // delta 0.25 give (2.5,0). This spreads particles emitted within one frame along the
            // emitter's path instead of stacking them.
            Vector2D remPosition = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out remPosition);
            Vector2D.Multiply(in remPosition, delta, out remPosition);
            Vector2D.Add(in emitterContext.Position, in remPosition, out particle->EmitPosition);

            // The emitter function gives a local offset; position variance and the emitter's
            // offset from origin are added per axis before the transform is applied.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            randomPosition.X = random.NextFloat();
            position.X += (randomPosition.X * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            randomPosition.Y = random.NextFloat();
            position.Y += (randomPosition.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so Position is a rotated and scaled
            // offset relative to EmitPosition, not an absolute point.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            variance = 1f - random.NextFloat() * 2f;
            float sin, cos;

            // The launch angle is in degrees. Its unit vector goes through the same matrix as the
            // position and is then scaled by the speed, so Direction holds a velocity in units per
            // second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out cos, out sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            variance = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Radial and tangential accelerations are fixed per particle here; StepParticle
            // applies them relative to the particle's offset from its emit point.
            variance = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // Starting color and size come from keyframe 0 plus variance; NextKeyFrame then
            // derives per-second deltas toward keyframe 1 from these values.
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
        }

        /// <summary>
        /// Runs one frame in two phases: first all live particles are advanced or removed, then
        /// emitters add new particles. frameTime is in milliseconds and is converted to seconds.
        /// The child layer's contexts are written in both phases, and particle i is read together
        /// with birth-layer context i, so the two must stay paired by index.
        /// </summary>
        public override void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            float delta = frameTime * 0.001f;
            float deltaInverse = 1.0f / delta;

            layer.ElapsedTime += delta;

            fixed (byte* bytes = layer.ParticlesData)
            {
                Particle1294408* particles = (Particle1294408*)bytes;
                Layer birthlayer = layer.BirthLayer;

                // Per-frame physics state lives on the stack; its ElapsedTime is the layer's total
                // age and drives the scrolling of the turbulence-map sample point.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds delta and reports whether the particle is still before
                    // the start of its current target keyframe; only then is it stepped.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], delta);
                    }
                    else
                    {
                        // The current segment is over. A dead particle is replaced by the last one
                        // and its birth-layer context is removed; a particle moved to a new
                        // keyframe has delta taken back. Either way, i-- makes the same slot run
                        // again. The moved-in particle gets its own frame, and the advanced
                        // particle gets delta re-added, so its age rises by delta only once while
                        // being tested against the new keyframe.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            birthlayer.RemoveEmitter(i);
                            layer.ParticlesCount--;

                            // Swap-remove keeps the live particles packed in [0, ParticlesCount);
                            // if i was the last slot the copy is onto itself and the loop then
                            // ends.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= delta;
                        }

                        i--;

                        continue;
                    }
                    
                    ref EmitterContext birthEmitter = ref birthlayer.EmitterContexts[i];
                    
                    // PrevPosition keeps last frame's point so the child layer's InitParticle can
                    // interpolate emission positions along the path covered this frame.
                    birthEmitter.PrevPosition = birthEmitter.Position;
                    birthEmitter.Position = particles[i].RenderPosition;
                    birthEmitter.Direction = particles[i].Direction;
                    
                    birthEmitter.Color.R = particles[i].ColorR;
                    birthEmitter.Color.G = particles[i].ColorG;
                    birthEmitter.Color.B = particles[i].ColorB;
                    birthEmitter.Color.A = particles[i].ColorA;

                    // Only the X size is passed on, and it is taken after turbulence rather than
                    // from the raw SizeX.
                    birthEmitter.Size.X = particles[i].RenderSizeX;
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Emission stops at whichever is smaller, the configured limit or the layer
                // capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the number of seconds between two emissions from one
                // context. Zero or negative ends the frame with no emission, after the particle
                // updates above have already run.
                float emissionRateInverse = environment.EmissionRate;

                if (emissionRateInverse <= 0)
                {
                    return;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext context = ref emitterContexts[i];
                    float ElapsedTime = context.ElapsedTime += delta;
                    // A context that failed its probability roll never emits over time.
                    if (ElapsedTime < 0)
                    {
                        continue;
                    }

                    // A Duration of -1 means no time limit; otherwise a context stops emitting
                    // once its own age passes Duration.
                    if (environment.Duration != -1 && ElapsedTime > environment.Duration)
                    {
                        continue;
                    }

                    // The emit window is a fraction of the context's LifeTime, and the check is
                    // skipped at the defaults 0 and 1. E.g. LifeTime 2 with 0.25 and 0.5 allows
                    // emission only at ages 0.5 to 1.0. A context skipped by any of these checks
                    // keeps its old EmitCount, so time outside the window is not banked.
                    if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                    {
                        float start = environment.StartEmitTimePercent * context.LifeTime;
                        float end = environment.EndEmitTimePercent * context.LifeTime;

                        if (context.ElapsedTime < start || context.ElapsedTime > end)
                        {
                            continue;
                        }
                    }

                    // EmitCount carries unspent time from earlier frames. Worked case: interval
                    // 0.01, EmitCount 0.005 and delta 0.02 give 0.025. Two particles are emitted
                    // with 0.015 and then 0.005 left, i.e. at frame fractions 0.75 and 0.25, and
                    // 0.005 is carried over.
                    float remainingTime = context.EmitCount + delta;

                    while (remainingTime >= emissionRateInverse && layer.ParticlesCount < particleLimit)
                    {
                        remainingTime -= emissionRateInverse;

                        // After the subtraction, remainingTime is how long before the frame end
                        // this particle was born, so remainingTime * deltaInverse is the fraction
                        // InitParticle uses to interpolate its emit position.
                        InitParticle(
                            random, layer, ref emitterContexts[i], in origin, in transform,
                            &particles[layer.ParticlesCount], remainingTime * deltaInverse);

                        // Sets the first segment's deltas; the result is not checked here because
                        // the loop below handles a particle that ends at once.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // The new particle is aged by its leftover time. If that passes a keyframe,
                        // it moves on to its next keyframe as a live particle does, and it is not
                        // counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, remainingTime);
                        while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                            kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                        if (kept == true)
                        {
                            // PrevPosition is taken before the partial step and Position after it,
                            // so the child layer's first interpolation covers the motion made
                            // during the leftover time.
                            ref EmitterContext childContext = ref birthlayer.AddEmitter();
                            childContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                            
                            StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], remainingTime);

                            childContext.Position = particles[layer.ParticlesCount].RenderPosition;
                            childContext.Direction = particles[layer.ParticlesCount].Direction;
                            
                            childContext.Color.R = particles[layer.ParticlesCount].ColorR;
                            childContext.Color.G = particles[layer.ParticlesCount].ColorG;
                            childContext.Color.B = particles[layer.ParticlesCount].ColorB;
                            childContext.Color.A = particles[layer.ParticlesCount].ColorA;

                            childContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                            
                            // EmitCount is set to remainingTime - delta. After the next frame's
                            // delta of the same length is added, it equals remainingTime, the
                            // particle's age at this frame's end, so the child's rate timer counts
                            // from the particle's birth.
                            childContext.EmitParticleCount = birthlayer.EmitterEnvironment.InitialParticleCount;
                            childContext.EmitCount = remainingTime - delta;
                            // LifeTime lets the child's emit window be measured against this
                            // particle's lifetime.
                            childContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                            // When the probability roll fails, a float.MinValue start time keeps
                            // this child's elapsed time below zero, so the rate loop skips it and
                            // it emits nothing by rate.
                            childContext.ElapsedTime = random.NextFloat() <= birthlayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            layer.ParticlesCount++;
                        }
                    }

                    // A full interval can remain only when the particle limit stopped the loop.
                    // The backlog is cut below one interval so it does not burst once room frees
                    // up; e.g. interval 0.01 and 0.037 left become 0.007.
                    if (remainingTime >= emissionRateInverse)
                    {
                        remainingTime %= emissionRateInverse;
                    }

                    emitterContexts[i].EmitCount = remainingTime;
                }
            }
        }

        /// <summary>
        /// Ages the particle and returns true while it is still before the start of the keyframe it
        /// is heading to, at StartTimePercent of its LifeTime; e.g. LifeTime 2 and StartTimePercent
        /// 0.5 keep it in the segment until age 1.
        /// </summary>
        protected bool ProcessLifeTime(Particle1294408* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            
        }

        /// <summary>
        /// Advances one particle by timeInSeconds in order: linear color and size change, then
        /// velocity and position, then render-only offsets from the environment's curve and
        /// turbulence map. RenderPosition and RenderSizeX are rebuilt from Position and SizeX on
        /// each call, so those render offsets never build up across frames.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1294408* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            Vector2D acceleration = Vector2D.Zero, turbulence;

            // Radial acceleration points along the particle's offset from its emit point and
            // tangential acceleration along its perpendicular; a zero offset has no direction, so
            // both are skipped there.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D normal;

                Vector2D.Normalize(in particle->Position, out normal);

                Vector2D up = new Vector2D(normal.Y, -normal.X);

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;

                up.X *= particle->TangentialAccel;
                up.Y *= particle->TangentialAccel;

                acceleration.X = normal.X + up.X;
                acceleration.Y = normal.Y + up.Y;
            }

            // Velocity is updated before position, so the position step already uses this call's
            // acceleration.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // t runs over the particle's whole life, from 0 at birth to 1 at LifeTime, and picks a
            // point on the environment's cubic Bezier curve that is added as a render offset.
            float t = particle->ElapsedTime / particle->LifeTime;

            Vector2D.CubicBezierInterpolation(
                in physicsEnvironment.StartPoint,
                in physicsEnvironment.CPoint1,
                in physicsEnvironment.CPoint2,
                in physicsEnvironment.EndPoint,
                t, out turbulence);

            Vector2D.Add(particle->RenderPosition, turbulence, out particle->RenderPosition);

            // The turbulence sample point is the render position shifted by TurbulenceEvolution
            // times the layer's age, which scrolls the map over time. It is truncated to whole
            // pixels and mirrored to non-negative values.
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime),
                y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            // Mirror tiling reduces x into one tile width and flips it on odd tiles. E.g. with
            // width 100, x 250 is tile 2 and becomes 50; x 130 is tile 1, so 30 becomes 30 + (99 -
            // 60) = 69, the same as 99 - 30.
            int countX = x / physicsEnvironment.TurbulenceMapImageSize.Width,
                countY = y / physicsEnvironment.TurbulenceMapImageSize.Height;

            x -= countX * physicsEnvironment.TurbulenceMapImageSize.Width;
            y -= countY * physicsEnvironment.TurbulenceMapImageSize.Height;

            x += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (x << 1)) * (countX & 1);
            y += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (y << 1)) * (countY & 1);
            
            // Turbulence ramps in linearly over TurbulenceFadeInTime seconds of the particle's age
            // and stays at full strength after that.
            float fadeInPercent = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (fadeInPercent > 1.0f)
            {
                fadeInPercent = 1.0f;
            }

            // The map is read as one byte per pixel in row-major order. The X sample is at (x, y)
            // and the Y sample at the vertically flipped row, so both axes come from the same
            // image.
            byte* bytesImage = (byte*)(void*)physicsEnvironment.TurbulenceMapImage;

            
            turbulence.X = bytesImage[x + y * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulence.Y = bytesImage[x + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - y) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Bytes 0..255 are mapped to [-1, 1]: 0 gives -1, 255 gives 1 and 128 gives about
            // 0.004.
            Vector2D.Multiply(turbulence, 2.0f / 255.0f, out turbulence);
            Vector2D.Subtract(turbulence, 1.0f, out turbulence);

            Vector2D.Multiply(turbulence, physicsEnvironment.TurbulenceAffectPosition * fadeInPercent, out Vector2D affectPosition);
            Vector2D.Add(particle->RenderPosition, affectPosition, out particle->RenderPosition);

            // Size turbulence uses only the X sample and is clamped so the rendered size does not
            // go negative.
            float affectSize = physicsEnvironment.TurbulenceAffectSize * fadeInPercent;

            particle->RenderSizeX += turbulence.X * affectSize;

            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas so color and size
        /// reach that keyframe's values, plus fresh variance, at its start time; returns false only
        /// when the particle should die.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1294408* particle)
        {
            // At the last keyframe the particle either dies or, with Loopback, restarts from
            // keyframe 0 with its age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                // After a loop the particle keeps its current color and size; only the index and
                // age restart, so the new segment runs from those values toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags of the keyframe being left decide which channels animate during the
            // segment; channels without a flag get zero delta and hold their value. Random draws
            // happen only for flagged channels, so the flags also shift the random sequence.
            ref KeyFrame2 last = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = last.UpdateFlags;

            particle->KeyFrameIndex++;

            float inverseDeltaTime, variance, color;
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

            // inverseDeltaTime is one over the time left until the target keyframe starts. E.g.
            // LifeTime 2, target StartTimePercent 0.5 and age 0.2 give 1 / 0.8 = 1.25, so ColorA
            // going from 1 to 0 gets DeltaColorA -1.25 per second.
            inverseDeltaTime = 1f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                color = keyFrame.Color.R;
                particle->DeltaColorR = (color + keyFrame.ColorVariance.R * variance - particle->ColorR) * inverseDeltaTime;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                color = keyFrame.Color.G;
                particle->DeltaColorG = (color + keyFrame.ColorVariance.G * variance - particle->ColorG) * inverseDeltaTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                color = keyFrame.Color.B;
                particle->DeltaColorB = (color + keyFrame.ColorVariance.B * variance - particle->ColorB) * inverseDeltaTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                color = keyFrame.Color.A;
                particle->DeltaColorA = (color + keyFrame.ColorVariance.A * variance - particle->ColorA) * inverseDeltaTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * variance - particle->SizeX) * inverseDeltaTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            return true;
        }
    }
}
