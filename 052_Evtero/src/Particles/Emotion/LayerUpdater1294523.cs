/*
 * Advances one particle layer per frame: live particles are aged, moved and taken through their
 * keyframes, those that run out are removed, and each emitter context releases new particles at a
 * fixed interval. Each live particle i drives the birth layer's emitter context i with its
 * position, velocity, color and size, and a particle that ends hands its final state to a new
 * emitter context on the death layer. Update is the entry point; InitParticle, NextKeyFrame,
 * ProcessLifeTime and StepParticle each edit one particle in place through a pointer into the
 * pinned ParticlesData buffer. Gravity scaled by the layer scale is computed once per frame into a
 * stack context shared by every step.
 */
namespace Evtero.Particles.Emotion;

using Evtero.Utils;

public unsafe class LayerUpdater1294523 : LayerUpdater
{
    /// <summary>
    /// Byte size of one particle record; Update reads ParticlesData as packed Particle1294344
    /// records, so this must agree with that struct.
    /// </summary>
    public override int ParticleSize
        => sizeof(Particle1294344);

    /// <summary>
    /// Fills a fresh particle from the layer's emitter settings and one emitter context. delta is
    /// the share of the frame by which the particle's release comes before the frame's end, and it
    /// places EmitPosition that far back from Position toward PrevPosition; for example, delta 0.75
    /// puts it three quarters of the way back.
    /// </summary>
    protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1294344* particle, float delta)
    {
        ref var emitter = ref layer.Emitter;
        // Each random draw r becomes 1 − 2r, a signed factor for the variances below; with r in
        // [0,1) it lies in (−1, 1]. The draws run in a fixed order, so reordering them changes
        // every particle made from the same seed.
        var positionOffset = 1.0f - (random.NextFloat() * 2.0f);

        // Example: LifeTime 2 and LifeTimeVariance 0.5 give a life from just above 1.5 up to 2.5
        // seconds.
        particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * positionOffset);
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0.0f;

        Vector2D relativePosition = default;
        // Position + (PrevPosition − Position) × delta interpolates between the context's last two
        // positions, so particles released during one frame of a moving emitter spread along its
        // path instead of bunching at its current point.
        Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out relativePosition);
        Vector2D.Multiply(in relativePosition, delta, out relativePosition);
        Vector2D.Add(in emitterContext.Position, in relativePosition, out particle->EmitPosition);

        // Emit gives the shape offset; Update calls Prepare on the same parameters once per frame
        // before any Emit.
        layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var offset);

        var rand = random.NextFloat();
        // Jitter within ±PositionVariance, then the offset is made relative to origin.
        offset.X += ((rand * 2.0f) - 1.0f) * emitter.PositionVariance.X;
        offset.X += emitter.EmitterPosition.X - origin.X;

        rand = random.NextFloat();
        offset.Y += ((rand * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
        offset.Y += emitter.EmitterPosition.Y - origin.Y;

        // Only the offset goes through the 2×2 transform (A B / C D); EmitPosition does not, and
        // Position stays relative to EmitPosition for the particle's whole life.
        particle->Position.X = (transform.A * offset.X) + (transform.B * offset.Y);
        particle->Position.Y = (transform.C * offset.X) + (transform.D * offset.Y);

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        positionOffset = 1.0f - (random.NextFloat() * 2.0f);
        // Angle and AngleVariance are in degrees. The two components are put through the same
        // transform as the offset and then scaled by speed, so Direction is a velocity in units
        // per second.
        MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * positionOffset)), out float sin, out float cos);
        particle->Direction.X = (transform.A * sin) + (transform.B * cos);
        particle->Direction.Y = (transform.C * sin) + (transform.D * cos);

        positionOffset = 1.0f - (random.NextFloat() * 2.0f);
        var speed = emitter.Speed + emitter.SpeedVariance * positionOffset;
        particle->Direction.X *= speed;
        particle->Direction.Y *= speed;

        positionOffset = 1.0f - (random.NextFloat() * 2.0f);
        // Initial color and size come from keyframe 0 plus its variance, each channel with its own
        // draw, so the layer needs at least one keyframe.
        particle->ColorR = layer.KeyFrames[0].Color.R;
        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * positionOffset;

        positionOffset = 1.0f - (random.NextFloat() * 2.0f);
        particle->ColorG = layer.KeyFrames[0].Color.G;
        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * positionOffset;

        positionOffset = 1.0f - (random.NextFloat() * 2.0f);
        particle->ColorB = layer.KeyFrames[0].Color.B;
        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * positionOffset;

        positionOffset = 1.0f - (random.NextFloat() * 2.0f);
        particle->ColorA = layer.KeyFrames[0].Color.A;
        particle->ColorA += layer.KeyFrames[0].ColorVariance.A * positionOffset;

        positionOffset = 1.0f - (random.NextFloat() * 2.0f);
        particle->SizeX = layer.KeyFrames[0].Size.X;
        particle->SizeX += layer.KeyFrames[0].SizeVariance.X * positionOffset;
    }

    /// <summary>
    /// frameTime is in milliseconds. Live particles are handled first and new ones emitted after,
    /// so a newborn is stepped only by its own leftover time in the frame of its birth.
    /// </summary>
    public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
    {
        var timeInSeconds = frameTime * 0.001f;
        // Inverse frame length in seconds, used to turn a leftover time into a frame share for
        // InitParticle; a zero frameTime makes it infinite.
        var deltaTime = 1.0f / timeInSeconds;
        layer.ElapsedTime += timeInSeconds;

        fixed (byte* particles = layer.ParticlesData)
        {
            var particles1294344 = (Particle1294344*)particles;
            var birthLayer = layer.BirthLayer;
            var deathLayer = layer.DeathLayer;

            var psContext = stackalloc PhysicsEnvironmentContext[1];
            psContext->ElapsedTime = layer.ElapsedTime;

            TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, psContext);

            // Both i and ParticlesCount change inside the loop: a removed particle is replaced by
            // the last one and slot i is visited again, so every live particle is handled once.
            for (var i = 0; i < layer.ParticlesCount; i++)
            {
                if (ProcessLifeTime(&particles1294344[i], layer.KeyFrames, timeInSeconds))
                {
                    StepParticle(in layer.PhysicsEnvironment, psContext, &particles1294344[i], timeInSeconds);

                    // Birth-layer context i follows particle i; PrevPosition keeps the position
                    // from before this step, giving the segment InitParticle interpolates along
                    // when such a context emits.
                    ref var emitter = ref birthLayer.EmitterContexts[i];
                    emitter.PrevPosition = emitter.Position;
                    emitter.Position = particles1294344[i].RenderPosition;
                    emitter.Direction = particles1294344[i].Direction;
                    emitter.Color.R = particles1294344[i].ColorR;
                    emitter.Color.G = particles1294344[i].ColorG;
                    emitter.Color.B = particles1294344[i].ColorB;
                    emitter.Color.A = particles1294344[i].ColorA;
                    emitter.Size.X = particles1294344[i].RenderSizeX;
                }
                else if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles1294344[i]))
                {
                    particles1294344[i].ElapsedTime -= timeInSeconds;
                    // The keyframe advanced, so the same particle is processed again; its
                    // frame time is taken back first, so ProcessLifeTime adds it only once.
                    --i;
                }
                else
                {
                    // The particle has no next keyframe: its birth-layer context is dropped and
                    // its final state seeds a new death-layer context, with PrevPosition equal to
                    // Position so its emissions start from one point.
                    birthLayer.RemoveEmitter(i);
                    ref var emitter = ref deathLayer.AddEmitter();
                    emitter.Position = particles1294344[i].RenderPosition;
                    emitter.PrevPosition = emitter.Position;
                    emitter.Direction = particles1294344[i].Direction;
                    emitter.Color.R = particles1294344[i].ColorR;
                    emitter.Color.G = particles1294344[i].ColorG;
                    emitter.Color.B = particles1294344[i].ColorB;
                    emitter.Color.A = particles1294344[i].ColorA;
                    emitter.Size.X = particles1294344[i].RenderSizeX;
                    emitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                    emitter.EmitCount = 0.0f;
                    emitter.LifeTime = particles1294344[i].LifeTime;
                    // A draw at or below EmitProbability starts the context at 0; otherwise
                    // float.MinValue keeps it negative however much frame time is added. Example:
                    // EmitProbability 0.25 lets about one in four contexts emit.
                    emitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                    // Swap-remove: the last particle moves into slot i and --i makes the loop
                    // handle it, since it has not been processed this frame; when i was the last
                    // slot, the loop ends.
                    --layer.ParticlesCount;
                    particles1294344[i] = particles1294344[layer.ParticlesCount];
                    --i; continue;
                }
            }

            layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

            var emitterContexts = layer.EmitterContexts;
            // Emission stops at the lower of ParticleLimit and Capacity; a negative ParticleLimit
            // wraps to a large uint in the cast and so ends at Capacity.
            var maxParticlesCount = (uint)layer.EmitterEnvironment.ParticleLimit;
            if (maxParticlesCount > layer.Capacity) maxParticlesCount = layer.Capacity;

            ref var environment = ref layer.EmitterEnvironment;
            var emissionRate = environment.EmissionRate;
            // EmissionRate is the time between particles; at zero or below nothing is emitted,
            // which also keeps the while loop below from running without end.
            if (emissionRate <= 0.0f) return;

            for (var i = 0; i < layer.EmittersCount; ++i)
            {
                ref var emitter = ref emitterContexts[i];
                var time = emitter.ElapsedTime += timeInSeconds;
                // A context that failed its probability roll never emits over time.
                if (time < 0) continue;

                // Duration −1 means no limit; otherwise a context stops emitting once its elapsed
                // time passes Duration.
                if (environment.Duration != -1.0f && time > environment.Duration) continue;
                // With the default window of 0 to 1 the check is skipped. Otherwise emission is
                // limited to that share of the context's LifeTime, e.g. 0.2 and 0.8 of 5 seconds
                // allow 1 to 4 seconds. Skipped frames leave EmitCount unchanged, so time outside
                // the window accrues no particles.
                if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                {
                    var startTimeInSeconds = environment.StartEmitTimePercent * emitter.LifeTime;
                    var endTimeInSeconds = environment.EndEmitTimePercent * emitter.LifeTime;
                    if (emitter.ElapsedTime < startTimeInSeconds || emitter.ElapsedTime > endTimeInSeconds) continue;
                }

                // EmitCount carries time left over from earlier frames. Example: EmitCount 0.005,
                // frame 0.02 and rate 0.01 give dt 0.025; particles are made at leftovers 0.015
                // and 0.005, with delta 0.75 and 0.25, and 0.005 is carried on.
                var dt = emitter.EmitCount + timeInSeconds;
                while (dt >= emissionRate && layer.ParticlesCount < maxParticlesCount)
                {
                    dt -= emissionRate;

                    InitParticle(random, layer, ref emitter, in origin, in transform, &particles1294344[layer.ParticlesCount], dt * deltaTime);
                    // Called once to set deltas towards keyframe 1 before the first step; a layer
                    // with one keyframe gets no deltas.
                    NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles1294344[layer.ParticlesCount]);

                    // The new particle is aged by its leftover time. If that passes a keyframe, it
                    // moves on to its next keyframe as a live particle does, and it is not counted
                    // only when NextKeyFrame ends it.
                    bool kept = ProcessLifeTime(&particles1294344[layer.ParticlesCount], layer.KeyFrames, dt);
                    while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles1294344[layer.ParticlesCount]))
                        kept = ProcessLifeTime(&particles1294344[layer.ParticlesCount], layer.KeyFrames, 0);
                    if (kept)
                    {
                        // The birth context's PrevPosition is the spawn point and its Position is
                        // taken after the first step, so it spans the newborn's motion over dt.
                        ref var birthEmitter = ref birthLayer.AddEmitter();
                        birthEmitter.PrevPosition = particles1294344[layer.ParticlesCount].RenderPosition;

                        StepParticle(in layer.PhysicsEnvironment, psContext, &particles1294344[layer.ParticlesCount], dt);

                        birthEmitter.Position = particles1294344[layer.ParticlesCount].RenderPosition;
                        birthEmitter.Direction = particles1294344[layer.ParticlesCount].Direction;
                        birthEmitter.Color.R = particles1294344[layer.ParticlesCount].ColorR;
                        birthEmitter.Color.G = particles1294344[layer.ParticlesCount].ColorG;
                        birthEmitter.Color.B = particles1294344[layer.ParticlesCount].ColorB;
                        birthEmitter.Color.A = particles1294344[layer.ParticlesCount].ColorA;
                        birthEmitter.Size.X = particles1294344[layer.ParticlesCount].RenderSizeX;
                        birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        // Stored as dt minus the frame time, zero or below when dt lies within
                        // this frame; adding one frame time back gives the newborn's age dt.
                        birthEmitter.EmitCount = dt - timeInSeconds;
                        birthEmitter.LifeTime = particles1294344[layer.ParticlesCount].LifeTime;
                        birthEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        ++layer.ParticlesCount;
                    }
                }

                // dt is still at least one interval only when the particle limit stopped the loop;
                // the backlog is cut to under one interval so later frames do not release a burst.
                if (dt >= emissionRate)
                    dt %= emissionRate;

                emitter.EmitCount = dt;
            }
        }
    }

    /// <summary>
    /// Ages the particle and reports whether it is still before the start time of keyframe
    /// KeyFrameIndex, which after NextKeyFrame is the keyframe being moved toward. Example:
    /// LifeTime 2 and StartTimePercent 0.5 keep it true while ElapsedTime is under 1 second. A
    /// false result makes the caller try NextKeyFrame.
    /// </summary>
    protected bool ProcessLifeTime(Particle1294344* particle, KeyFrame2[] keyFrames, float timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;
        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }
    /// <summary>
    /// Scales gravity by the layer scale once per frame into the shared context read by every
    /// StepParticle.
    /// </summary>
    protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
        Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
    }

    /// <summary>
    /// Applies one step: colors and size move by their per-second deltas, velocity gains gravity,
    /// and position then moves with the updated velocity. Example: velocity 0, gravity 10 and step
    /// 0.1 give velocity 1 and a move of 0.1.
    /// </summary>
    protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1294344* particle, float timeInSeconds)
    {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;

        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        // RenderSizeX is the size Update copies into emitter contexts; here it equals SizeX.
        particle->RenderSizeX = particle->SizeX;

        Vector2D acc = Vector2D.Zero;
        acc.X += context->Gravity.X;
        acc.Y += context->Gravity.Y;

        particle->Direction.X += acc.X * timeInSeconds;
        particle->Direction.Y += acc.Y * timeInSeconds;

        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        // RenderPosition is rebuilt from EmitPosition plus Position on every step.
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
    }

    /// <summary>
    /// Moves the particle to its next keyframe and sets per-second deltas that reach that
    /// keyframe's values, plus variance, at its start time. Returns false only when the particle is
    /// on the last keyframe and cannot loop back, which makes Update remove it.
    /// </summary>
    protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1294344* particle)
    {
        if (particle->KeyFrameIndex >= (keyframes.Length - 1))
        {
            // Looping needs Loopback, two or more keyframes and a positive LifeTime. It restarts
            // at keyframe 0 with ElapsedTime 0 but keeps the current color and size, so the next
            // segment runs from them toward keyframe 1.
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                return false;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
        }

        ref var pkeyframe = ref keyframes[particle->KeyFrameIndex];
        // Which channels change in a segment comes from the keyframe being left, not the one being
        // reached.
        var pupdateFlags = pkeyframe.UpdateFlags;
        particle->KeyFrameIndex++;

        ref var keyframe = ref keyframes[particle->KeyFrameIndex];
        // Inverse of the time left until the target keyframe starts. Example: ColorR 0.2, target
        // 1.0 with no variance, target start 0.5 × LifeTime 2 = 1.0 s and ElapsedTime 0.6 give
        // DeltaColorR (1.0 − 0.2) / 0.4 = 2 per second.
        var deltaTime = 1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
        float position;

        if (pupdateFlags.HasFlag(ParticlesFlags.ColorR))
        {
            position = 1.0f - (random.NextFloat() * 2.0f);
            var targetColor = keyframe.Color.R;
            particle->DeltaColorR = (targetColor + (keyframe.ColorVariance.R * position) - particle->ColorR) * deltaTime;
        }
        else
        {
            // A channel without its flag holds its value through the segment; only flagged
            // channels consume a random draw.
            particle->DeltaColorR = 0.0f;
        }

        if (pupdateFlags.HasFlag(ParticlesFlags.ColorG))
        {
            position = 1.0f - (random.NextFloat() * 2.0f);
            var targetColor = keyframe.Color.G;
            particle->DeltaColorG = (targetColor + (keyframe.ColorVariance.G * position) - particle->ColorG) * deltaTime;
        }
        else
        {
            particle->DeltaColorG = 0.0f;
        }

        if (pupdateFlags.HasFlag(ParticlesFlags.ColorB))
        {
            position = 1.0f - (random.NextFloat() * 2.0f);
            var targetColor = keyframe.Color.B;
            particle->DeltaColorB = (targetColor + (keyframe.ColorVariance.B * position) - particle->ColorB) * deltaTime;
        }
        else
        {
            particle->DeltaColorB = 0.0f;
        }

        if (pupdateFlags.HasFlag(ParticlesFlags.ColorA))
        {
            position = 1.0f - (random.NextFloat() * 2.0f);
            var targetColor = keyframe.Color.A;
            particle->DeltaColorA = (targetColor + (keyframe.ColorVariance.A * position) - particle->ColorA) * deltaTime;
        }
        else
        {
            particle->DeltaColorA = 0.0f;
        }

        if (pupdateFlags.HasFlag(ParticlesFlags.SizeX))
        {
            position = 1.0f - (random.NextFloat() * 2.0f);
            particle->DeltaSizeX = (keyframe.Size.X + (keyframe.SizeVariance.X * position) - particle->SizeX) * deltaTime;
        }
        else
        {
            particle->DeltaSizeX = 0.0f;
        }

        return true;
    }
}
