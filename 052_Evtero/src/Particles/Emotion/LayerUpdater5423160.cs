/*
 * Advances one particle layer by a frame, then emits new particles into it, storing
 * Particle5423112 records in the layer's pinned byte buffer. Live particles are aged by
 * ProcessLifeTime and moved by StepParticle in straight lines with no acceleration, while red,
 * green, alpha, X size and an animation frame change linearly between keyframes. When a particle
 * passes its keyframe, NextKeyFrame sets new per-second rates toward the next one or ends the
 * particle, and an ended particle is replaced by the last record. New particles are spawned one
 * per EmissionRate seconds from each emitter context's unspent time, then aged by the part of the
 * frame they existed.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
/// <summary>
/// Declares no fields; all of its state lives in the Layer and in the particle records.
/// </summary>
public class LayerUpdater5423160 : LayerUpdater
{
    /// <summary>
    /// Size in bytes of one record; the typed pointer in Update advances by this many bytes per
    /// particle.
    /// </summary>
    public override unsafe System.Int32 ParticleSize => sizeof(Particle5423112);

    /// <summary>
    /// Sets up a newborn particle. delta is the fraction of the frame between its birth and the
    /// frame's end, and it places EmitPosition that far back along the emitter's path from its
    /// current position toward PrevPosition.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5423112* particle, System.Single delta)
    {
        Vector2D position;
        Vector2D positionVariance;
        ref var emitter = ref layer.Emitter;
        // With NextFloat in [0,1), random_value lies in (-1,1], so each value lands within ± its
        // variance; e.g. LifeTime 3, variance 1 and a draw of 0.75 give 3 - 0.5 = 2.5.
        var random_value = 1.0F - random.NextFloat() * 2;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random_value;
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0.0F;

        Vector2D relativeEmitPosition;
        Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out relativeEmitPosition);
        Vector2D.Multiply(in relativeEmitPosition, delta, out relativeEmitPosition);
        // e.g. delta 0.5 places EmitPosition halfway between Position and PrevPosition.
        Vector2D.Add(in emitterContext.Position, in relativeEmitPosition, out particle->EmitPosition);

        // Offset from the emitter shape; Update calls Prepare on this function before any Emit in
        // the frame.
        layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

        positionVariance.X = random.NextFloat();
        // Uniform jitter within ± PositionVariance, then the emitter's position relative to
        // origin.
        position.X += (positionVariance.X * 2 - 1) * emitter.PositionVariance.X;
        position.X += emitter.EmitterPosition.X - origin.X;

        positionVariance.Y = random.NextFloat();
        position.Y += (positionVariance.Y * 2 - 1) * emitter.PositionVariance.Y;
        position.Y += emitter.EmitterPosition.Y - origin.Y;

        // Only the 2x2 part of transform is used: Position is an offset from EmitPosition, rotated
        // or scaled but not translated.
        particle->Position.X = transform.A * position.X + transform.B * position.Y;
        particle->Position.Y = transform.C * position.X + transform.D * position.Y;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        random_value = 1.0F - random.NextFloat() * 2;
        // The angle in degrees, with ± AngleVariance, gives the direction, which is transformed
        // like the position.
        MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random_value), out var point_x, out var point_y);

        particle->Direction.X = transform.A * point_x + transform.B * point_y;
        particle->Direction.Y = transform.C * point_x + transform.D * point_y;

        random_value = 1.0F - random.NextFloat() * 2;
        var random_speed = emitter.Speed + emitter.SpeedVariance * random_value;

        // After this scaling, Direction is the velocity in units per second, and this updater
        // never changes it later.
        particle->Direction.X *= random_speed;
        particle->Direction.Y *= random_speed;
        {
            // ColorR
            random_value = 1.0F - random.NextFloat() * 2;
            // The starting channel values come from keyframe 0 with its variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random_value;

            // ColorG
            random_value = 1.0F - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random_value;

            // ColorA
            random_value = 1.0F - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random_value;
        }
        {
            // SizeX
            random_value = 1.0F - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random_value;
        }
        {
            // Frame
            random_value = 1.0F - random.NextFloat() * 2;
            // The starting Frame comes from keyframe 0, and FrameSpeed comes from the emitter;
            // NextKeyFrame may replace FrameSpeed right after.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random_value;
        }
        {
            // FrameSpeed
            random_value = 1.0F - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_value;
        }
    }
    /// <summary>
    /// frameTime is in milliseconds. Existing particles are stepped first and emission follows, so
    /// new particles are aged only by their leftover time.
    /// </summary>
    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, System.Single frameTime)
    {
        // e.g. 16 ms gives 0.016 s; the reciprocal converts leftover emit time into InitParticle's
        // delta fraction.
        var timeInSeconds = frameTime * 0.001F;
        var timeInSecondsReciprocal = 1.0F / timeInSeconds;
        layer.ElapsedTime += timeInSeconds;
        fixed (byte* ptr = layer.ParticlesData)
        {
            var particles = (Particle5423112*) ptr;
            PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
            context->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
            // ParticlesCount can shrink during this loop, because removal swaps in the last
            // record.
            for (System.Int32 i = 0; i < layer.ParticlesCount; i++)
            {
                // The particle is still before its target keyframe, so it is stepped normally.
                if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                {
                    StepParticle(in layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
                }
                else
                {
                    // Destroy particle:
                    if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i) == false)
                    {
                        // No next keyframe: the last record moves into slot i, so order is not
                        // kept.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Removes this frame's time so the re-check after i-- adds it back exactly
                        // once.
                        particles[i].ElapsedTime -= timeInSeconds;
                    }
                    // Processes slot i again, whether it now holds a swapped-in particle or this
                    // particle under a new keyframe.
                    i--;
                }
            }
            layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
            var emitterContexts = layer.EmitterContexts;
            var particleLimit = (UInt32) layer.EmitterEnvironment.ParticleLimit;
            if (particleLimit > layer.Capacity)
            {
                // Never spawn past the buffer's capacity, whatever ParticleLimit says.
                particleLimit = layer.Capacity;
            }
            ref var emitterEnvironment = ref layer.EmitterEnvironment;
            var emissionRate = emitterEnvironment.EmissionRate;
            // Emission stays off while the rate is zero or negative.
            if (emissionRate > 0.0)
            {
                for (Int32 j = 0; j < layer.EmittersCount; j++)
                {
                    ref var emitterSituation = ref emitterContexts[j];

                    // Emit duration.
                    var elapsedTime = emitterSituation.ElapsedTime += timeInSeconds;
                    // A context that failed its probability roll never emits over time.
                    if (elapsedTime < 0)
                    {
                        continue;
                    }
                    // A Duration of -1 means the context emits without a time limit.
                    if (emitterEnvironment.Duration != -1.0F && elapsedTime > emitterEnvironment.Duration)
                    {
                        continue;
                    }

                    // Custom emit time.
                    if (emitterEnvironment.StartEmitTimePercent != 0.0F || emitterEnvironment.EndEmitTimePercent != 1.0F)
                    {
                        // e.g. percents 0.1 and 0.5 with LifeTime 4 allow emission only from 0.4 s
                        // to 2 s of the context's time.
                        Single startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterSituation.LifeTime;
                        Single endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterSituation.LifeTime;
                        if (emitterSituation.ElapsedTime < startEmitTime || emitterSituation.ElapsedTime > endEmitTime)
                        {
                            continue;
                        }
                    }
                    // Leftover seconds from the previous frame plus this frame's time. With rate
                    // 0.02, EmitCount 0.01 and 0.016 s, the total is 0.026: one particle is
                    // spawned and 0.006 is carried over.
                    var deltaEmitTime = emitterSituation.EmitCount + timeInSeconds;
                    while (deltaEmitTime >= emissionRate && layer.ParticlesCount < particleLimit)
                    {
                        deltaEmitTime -= emissionRate;
                        // The leftover after subtracting one period tells how early in the frame
                        // this particle was born.
                        InitParticle(random, layer, ref emitterSituation, in origin, in transform, particles + layer.ParticlesCount, deltaEmitTime * timeInSecondsReciprocal);
                        // Aims the newborn at keyframe 1; the loop below deals with a particle
                        // that cannot continue.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        // The new particle is aged by its leftover time. If that passes a keyframe,
                        // it moves on to its next keyframe as a live particle does, and it is not
                        // counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, deltaEmitTime);
                        while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                            kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                        if (kept)
                        {
                            // Advances the new particle by the time it has existed this frame,
                            // using the rates set above.
                            StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, deltaEmitTime);
                            layer.ParticlesCount++;
                        }
                    }
                    // Only possible when the limit cut the loop short; whole periods are dropped
                    // so emission does not burst once room frees up.
                    if (deltaEmitTime >= emissionRate)
                    {
                        deltaEmitTime %= emissionRate;
                    }
                    emitterSituation.EmitCount = deltaEmitTime;
                }
            }
        }
    }
    /// <summary>
    /// Adds the time and returns true while the particle is short of StartTimePercent * LifeTime
    /// for the keyframe it is heading to.
    /// </summary>
    protected unsafe System.Boolean ProcessLifeTime(Particle5423112* particle, KeyFrame2[] keyFrames, System.Single timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;
        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }
    /// <summary>
    /// Leaves the context untouched, because StepParticle in this updater applies no gravity.
    /// </summary>
    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
    }
    /// <summary>
    /// Moves every channel by its per-second rate, then moves the particle at its constant
    /// velocity.
    /// </summary>
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5423112* particle, System.Single timeInSeconds)
    {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;
        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        particle->RenderSizeX = particle->SizeX;
        // Frame advances by FrameSpeed per second; NextKeyFrame sets FrameSpeed to reach the next
        // keyframe's frame or redraws it from the emitter.
        particle->Frame += timeInSeconds * particle->FrameSpeed;

        Vector2D totalAccel = Vector2D.Zero;

        // totalAccel stays zero, so Direction keeps its starting value and the path is a straight
        // line.
        particle->Direction.X += totalAccel.X * timeInSeconds;
        particle->Direction.Y += totalAccel.Y * timeInSeconds;

        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        // The absolute point is rebuilt from EmitPosition and the offset after every move.
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
    }
    /// <summary>
    /// Moves the particle to its next keyframe and sets each flagged channel's per-second rate so
    /// it reaches the next keyframe's value on time; returns false when the particle ends.
    /// </summary>
    protected unsafe System.Boolean NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5423112* particle)
    {
        // The last keyframe has no successor, so reaching it either restarts from keyframe 0 or
        // ends the particle. A particle with no lifetime ends even with Loopback.
        if (particle->KeyFrameIndex >= keyframes.Length - 1)
        {
            if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0.0F)
            {
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0F;
            }
            else
            {
                return false;
            }
        }
        ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];

        // The flags of the keyframe being left choose which channels change during the coming
        // span.
        var keyFrameUpdateFlags = currentKeyFrame.UpdateFlags;

        particle->KeyFrameIndex++;

        Single timeToNextReciprocal;
        Single random_value, opal_color;
        {
            // Cache next keyframe.
            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // e.g. LifeTime 4, StartTimePercent 0.25 and 0.5 s elapsed leave 0.5 s, so the
            // reciprocal is 2.
            timeToNextReciprocal = 1.0F / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((keyFrameUpdateFlags & ParticlesFlags.ColorR) != 0)
            {
                // set ColorR
                random_value = 1.0F - random.NextFloat() * 2;
                opal_color = nextKeyFrame.Color.R;
                // e.g. ColorR at 0.8 heading to 0.2 over 0.5 s gives a rate of -1.2 per second.
                particle->DeltaColorR = (opal_color + nextKeyFrame.ColorVariance.R * random_value - particle->ColorR) * timeToNextReciprocal;
            }
            else
            {
                // An unflagged channel holds its value across the span.
                particle->DeltaColorR = 0.0F;
            }

            if ((keyFrameUpdateFlags & ParticlesFlags.ColorG) != 0)
            {
                // set ColorG
                random_value = 1.0F - random.NextFloat() * 2;
                opal_color = nextKeyFrame.Color.G;
                particle->DeltaColorG = (opal_color + nextKeyFrame.ColorVariance.G * random_value - particle->ColorG) * timeToNextReciprocal;
            }
            else
            {
                particle->DeltaColorG = 0.0F;
            }

            if ((keyFrameUpdateFlags & ParticlesFlags.ColorA) != 0)
            {
                // set ColorA
                random_value = 1.0F - random.NextFloat() * 2;
                opal_color = nextKeyFrame.Color.A;
                particle->DeltaColorA = (opal_color + nextKeyFrame.ColorVariance.A * random_value - particle->ColorA) * timeToNextReciprocal;
            }
            else
            {
                particle->DeltaColorA = 0.0F;
            }

            if ((keyFrameUpdateFlags & ParticlesFlags.SizeX) != 0)
            {
                // set SizeX
                random_value = 1.0F - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * random_value - particle->SizeX) * timeToNextReciprocal;
            }
            else
            {
                particle->DeltaSizeX = 0.0F;
            }

            // set Frame.
            random_value = 1.0F - random.NextFloat() * 2;
            if ((keyFrameUpdateFlags & ParticlesFlags.Frame) != 0)
            {
                // e.g. Frame 2 heading to 8 over 0.5 s gives a FrameSpeed of 12 per second.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * random_value - particle->Frame) * timeToNextReciprocal;
            }
            else
            {
                // Without the flag, Frame keeps running at a freshly drawn emitter speed instead
                // of aiming at a target.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_value;
            }
        }
        // The particle continues with its new index and rates.
        return true;
    }
}
}
