/*
 * Advances a particle layer once per frame with the same keyframe and emission scheme but no
 * linked layers: live particles age, move and advance through keyframes, those without a next
 * keyframe are removed, and emitter contexts release new particles at fixed intervals. Motion has
 * no acceleration; instead each step displaces the drawn position and size by a sample from a
 * turbulence map read as one byte per pixel, tiled in mirror fashion and faded in over each
 * particle's age. Update drives InitParticle, NextKeyFrame, ProcessLifeTime and StepParticle, each
 * of which edits one particle in place inside the pinned ParticlesData buffer.
 */
namespace Evtero.Particles.Emotion;

using Evtero.Utils;

public unsafe class LayerUpdater18071608 : LayerUpdater
{
    /// <summary>
    /// Must match Particle1294344, since Update reads ParticlesData as records of that struct.
    /// </summary>
    public override int ParticleSize => sizeof(Particle1294344);

    /// <summary>
    /// Sets life, a spawn point interpolated by delta between the context's Position and
    /// PrevPosition, the transformed offset, the velocity, and keyframe-0 color and size, each with
    /// a signed variance.
    /// </summary>
    protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1294344* particle, float delta)
    {
        ref var emitter = ref layer.Emitter;
        // Each draw r is turned into 1 − 2r; the fixed order of draws makes results repeat for a
        // given seed.
        var positionOffset = 1.0f - (random.NextFloat() * 2.0f);

        particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * positionOffset);
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0.0f;

        Vector2D relativePosition = default;
        Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out relativePosition);
        Vector2D.Multiply(in relativePosition, delta, out relativePosition);
        Vector2D.Add(in emitterContext.Position, in relativePosition, out particle->EmitPosition);

        // Emit relies on the Prepare call Update makes once per frame before emitting.
        layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var offset);

        var rand = random.NextFloat();
        offset.X += ((rand * 2.0f) - 1.0f) * emitter.PositionVariance.X;
        offset.X += emitter.EmitterPosition.X - origin.X;

        rand = random.NextFloat();
        offset.Y += ((rand * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
        offset.Y += emitter.EmitterPosition.Y - origin.Y;

        particle->Position.X = (transform.A * offset.X) + (transform.B * offset.Y);
        particle->Position.Y = (transform.C * offset.X) + (transform.D * offset.Y);

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        positionOffset = 1.0f - (random.NextFloat() * 2.0f);
        // Angle is in degrees; the direction goes through the same transform as the offset before
        // speed scales it into a velocity.
        MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * positionOffset)), out float sin, out float cos);
        particle->Direction.X = (transform.A * sin) + (transform.B * cos);
        particle->Direction.Y = (transform.C * sin) + (transform.D * cos);

        positionOffset = 1.0f - (random.NextFloat() * 2.0f);
        var speed = emitter.Speed + emitter.SpeedVariance * positionOffset;
        particle->Direction.X *= speed;
        particle->Direction.Y *= speed;

        positionOffset = 1.0f - (random.NextFloat() * 2.0f);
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

    public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
    {
        // frameTime is in milliseconds; deltaTime is the inverse frame length in seconds, infinite
        // for a zero frame.
        var timeInSeconds = frameTime * 0.001f;
        var deltaTime = 1.0f / timeInSeconds;
        layer.ElapsedTime += timeInSeconds;

        fixed (byte* particles = layer.ParticlesData)
        {
            var particles1294344 = (Particle1294344*)particles;

            var psContext = stackalloc PhysicsEnvironmentContext[1];
            // The layer's total elapsed time drives the turbulence map's drift in StepParticle.
            psContext->ElapsedTime = layer.ElapsedTime;

            TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, psContext);

            // Live particles are handled before emission, so newborns are stepped only once, by
            // their leftover time.
            for (var i = 0; i < layer.ParticlesCount; i++)
            {
                if (ProcessLifeTime(&particles1294344[i], layer.KeyFrames, timeInSeconds))
                {
                    StepParticle(in layer.PhysicsEnvironment, psContext, &particles1294344[i], timeInSeconds);
                }
                else
                {
                    // Slot i is visited again in both cases: after removal it holds the former
                    // last particle, not yet handled this frame; after a keyframe advance the
                    // subtracted frame time is added back by ProcessLifeTime.
                    if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles1294344[i]))
                    {
                        --layer.ParticlesCount;
                        particles1294344[i] = particles1294344[layer.ParticlesCount];
                    }
                    else
                    {
                        particles1294344[i].ElapsedTime -= timeInSeconds;
                    }
                    --i; continue;
                }
            }

            layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

            var emitterContexts = layer.EmitterContexts;
            // Capped at Capacity; a negative ParticleLimit turns into a large uint and so also
            // ends at Capacity.
            var maxParticlesCount = (uint)layer.EmitterEnvironment.ParticleLimit;
            if (maxParticlesCount > layer.Capacity) maxParticlesCount = layer.Capacity;

            ref var environment = ref layer.EmitterEnvironment;
            var emissionRate = environment.EmissionRate;
            // EmissionRate is seconds per particle; zero or less would never let dt fall, so
            // nothing is emitted.
            if (emissionRate <= 0.0f) return;

            for (var i = 0; i < layer.EmittersCount; ++i)
            {
                ref var emitter = ref emitterContexts[i];
                var time = emitter.ElapsedTime += timeInSeconds;
                // A context that failed its probability roll never emits over time.
                if (time < 0) continue;

                // A Duration of −1 leaves the context emitting without end.
                if (environment.Duration != -1.0f && time > environment.Duration) continue;
                // Window as a share of the context's LifeTime; while outside it EmitCount is not
                // updated, so that time yields no particles.
                if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                {
                    var startTimeInSeconds = environment.StartEmitTimePercent * emitter.LifeTime;
                    var endTimeInSeconds = environment.EndEmitTimePercent * emitter.LifeTime;
                    if (emitter.ElapsedTime < startTimeInSeconds || emitter.ElapsedTime > endTimeInSeconds) continue;
                }

                // Example, in exact arithmetic: leftover 0.004, frame 0.016 and rate 0.005 give dt
                // 0.02, so four particles are made at leftovers 0.015, 0.01, 0.005 and 0.
                var dt = emitter.EmitCount + timeInSeconds;
                while (dt >= emissionRate && layer.ParticlesCount < maxParticlesCount)
                {
                    dt -= emissionRate;

                    InitParticle(random, layer, ref emitter, in origin, in transform, &particles1294344[layer.ParticlesCount], dt * deltaTime);
                    // Sets the deltas toward keyframe 1 before the particle is aged.
                    NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles1294344[layer.ParticlesCount]);

                    // The new particle is aged by its leftover time. If that passes a keyframe, it
                    // moves on to its next keyframe as a live particle does, and it is not counted
                    // only when NextKeyFrame ends it.
                    bool kept = ProcessLifeTime(&particles1294344[layer.ParticlesCount], layer.KeyFrames, dt);
                    while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles1294344[layer.ParticlesCount]))
                        kept = ProcessLifeTime(&particles1294344[layer.ParticlesCount], layer.KeyFrames, 0);
                    if (kept)
                    {
                        StepParticle(in layer.PhysicsEnvironment, psContext, &particles1294344[layer.ParticlesCount], dt);
                        ++layer.ParticlesCount;
                    }
                }

                // Reached only when the particle limit ended the loop; the remainder keeps the
                // carried time under one interval.
                if (dt >= emissionRate)
                    dt %= emissionRate;

                emitter.EmitCount = dt;
            }
        }
    }

    /// <summary>
    /// True while ElapsedTime is before StartTimePercent × LifeTime of the keyframe being moved
    /// toward.
    /// </summary>
    protected bool ProcessLifeTime(Particle1294344* particle, KeyFrame2[] keyFrames, float timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;
        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    /// <summary>
    /// Empty here: StepParticle reads no gravity, so there is nothing to scale.
    /// </summary>
    protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
    }

    /// <summary>
    /// Moves colors and size by their deltas and position by the constant velocity, then adds
    /// turbulence only to RenderPosition and RenderSizeX. Position and SizeX stay untouched, so the
    /// displacement is recomputed each step and does not build up.
    /// </summary>
    protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1294344* particle, float timeInSeconds)
    {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;

        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        particle->RenderSizeX = particle->SizeX;

        Vector2D acc = Vector2D.Zero;
        particle->Direction.X += acc.X * timeInSeconds;
        particle->Direction.Y += acc.Y * timeInSeconds;

        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        // The map is sampled at the undisturbed drawn position shifted by TurbulenceEvolution
        // times the layer's elapsed time, so the pattern drifts; the fraction is truncated toward
        // zero and the sign dropped.
        int points_x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
        int points_y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

        points_x = points_x < 0 ? -points_x : points_x;
        points_y = points_y < 0 ? -points_y : points_y;

        // times counts whole map widths or heights and offset is the remainder within the map.
        int times_x = points_x / physicsEnvironment.TurbulenceMapImageSize.Width;
        int times_y = points_y / physicsEnvironment.TurbulenceMapImageSize.Height;
        int offset_x = points_x - times_x * physicsEnvironment.TurbulenceMapImageSize.Width;
        int offset_y = points_y - times_y * physicsEnvironment.TurbulenceMapImageSize.Height;

        // On odd tiles the offset is mirrored to size − 1 − offset, so neighboring tiles meet
        // without a seam. Example: width 64 and x 70 give times 1 and offset 6, mirrored to 57; x
        // 130 gives times 2 and offset 2, unchanged.
        offset_x += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (offset_x << 1)) * (times_x & 1);
        offset_y += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (offset_y << 1)) * (times_y & 1);

        // Turbulence grows linearly with the particle's ElapsedTime up to full strength at
        // TurbulenceFadeInTime; ElapsedTime restarts on loopback, so the fade-in does too.
        float affect = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
        if (affect > 1.0f)
            affect = 1.0f;

        // Read as one byte per pixel in rows of Width bytes. X comes from row offset_y and Y from
        // the vertically mirrored row Height − 1 − offset_y in the same column.
        var ptr = (byte*)(void*)physicsEnvironment.TurbulenceMapImage;
        Vector2D vector;
        vector.X = (ptr + offset_x)[offset_y * physicsEnvironment.TurbulenceMapImageSize.Width];
        vector.Y = (ptr + offset_x)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - offset_y) * physicsEnvironment.TurbulenceMapImageSize.Width];
        // A byte b becomes b / 127 − 1: 0 gives −1, 127 gives 0 and 255 gives about 1.008.
        Vector2D.Multiply(in vector, 1.0f / 127.0f, out vector);
        Vector2D.Subtract(in vector, 1.0f, out vector);

        Vector2D result = default;
        // Position displacement scales with TurbulenceAffectPosition and the fade-in.
        Vector2D.Multiply(in vector, physicsEnvironment.TurbulenceAffectPosition * affect, out result);
        Vector2D.Add(in particle->RenderPosition, in result, out particle->RenderPosition);

        // Only the X sample changes the size; RenderSizeX is floored at 0 so a strong negative
        // sample cannot make it negative.
        float resize = physicsEnvironment.TurbulenceAffectSize * affect;
        particle->RenderSizeX += vector.X * resize;
        if (particle->RenderSizeX < 0.0f)
            particle->RenderSizeX = 0.0f;
    }

    /// <summary>
    /// Steps KeyFrameIndex forward, wrapping to 0 on Loopback, and sets per-second deltas so each
    /// flagged channel reaches the target keyframe's value plus variance at that keyframe's start
    /// time. Returns false, leaving the particle unchanged, when it is on the last keyframe and
    /// cannot loop.
    /// </summary>
    protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1294344* particle)
    {
        if (particle->KeyFrameIndex >= (keyframes.Length - 1))
        {
            // A loop restarts ElapsedTime at 0 but keeps the current color and size as the
            // segment's starting values.
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                return false;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
        }

        ref var pkeyframe = ref keyframes[particle->KeyFrameIndex];
        // Flags of the keyframe being left choose which channels change.
        var pupdateFlags = pkeyframe.UpdateFlags;
        particle->KeyFrameIndex++;

        ref var keyframe = ref keyframes[particle->KeyFrameIndex];
        // Example: LifeTime 4, target StartTimePercent 0.75 and ElapsedTime 1 leave 2 seconds, so
        // deltaTime is 0.5 and a size going from 10 to 20 gets DeltaSizeX 5.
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
            // Unflagged channels stay constant and skip their random draw, so the flags also shift
            // which draws later channels receive.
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
