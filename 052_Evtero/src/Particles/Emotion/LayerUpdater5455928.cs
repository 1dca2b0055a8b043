/*
 * Advances one particle layer by a frame and then emits into it, keeping Particle5455880 records
 * in the layer's pinned byte buffer. Live particles move in straight lines at their starting
 * velocity, while red, blue, alpha, X size and an animation frame change linearly toward the next
 * keyframe. ProcessLifeTime reports when a keyframe is reached, and NextKeyFrame then sets new
 * rates or ends the particle, which is replaced by the last record. Each emitter context spends
 * its accumulated time in steps of EmissionRate seconds, and each newborn is set up, aimed at
 * keyframe 1 and stepped by the part of the frame it existed.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
/// <summary>
/// Declares no fields; the Layer and the particle records carry all the state it reads and writes.
/// </summary>
public class LayerUpdater5455928 : LayerUpdater
{
    /// <summary>
    /// Size in bytes of one record, which sets the stride of the typed pointer over ParticlesData.
    /// </summary>
    public override unsafe System.Int32 ParticleSize => sizeof(Particle5455880);

    /// <summary>
    /// Fills a newborn particle. delta, the leftover emit time as a fraction of the frame, moves
    /// EmitPosition back along the emitter's path so births spread across the frame.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5455880* particle, System.Single delta)
    {
        Vector2D position;
        Vector2D positionVariance;
        ref var emitter = ref layer.Emitter;
        // With NextFloat in [0,1), random_value is in (-1,1]; e.g. Speed 10, SpeedVariance 2 and a
        // draw of 0 give 12.
        var random_value = 1.0F - random.NextFloat() * 2;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random_value;
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0.0F;

        Vector2D relativeEmitPosition;
        Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out relativeEmitPosition);
        Vector2D.Multiply(in relativeEmitPosition, delta, out relativeEmitPosition);
        // EmitPosition = Position + (PrevPosition - Position) * delta; delta 0 puts it exactly at
        // the current emitter position.
        Vector2D.Add(in emitterContext.Position, in relativeEmitPosition, out particle->EmitPosition);

        // Offset from the emitter shape; Update calls Prepare on this function before emitting.
        layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

        positionVariance.X = random.NextFloat();
        // Uniform jitter within ± PositionVariance, shifted by the emitter's position relative to
        // origin.
        position.X += (positionVariance.X * 2 - 1) * emitter.PositionVariance.X;
        position.X += emitter.EmitterPosition.X - origin.X;

        positionVariance.Y = random.NextFloat();
        position.Y += (positionVariance.Y * 2 - 1) * emitter.PositionVariance.Y;
        position.Y += emitter.EmitterPosition.Y - origin.Y;

        // Only the 2x2 part of transform is applied, so Position is an offset from EmitPosition.
        particle->Position.X = transform.A * position.X + transform.B * position.Y;
        particle->Position.Y = transform.C * position.X + transform.D * position.Y;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        random_value = 1.0F - random.NextFloat() * 2;
        // The angle in degrees, with ± AngleVariance, becomes a direction that follows the same
        // transform as the position.
        MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random_value), out var point_x, out var point_y);

        particle->Direction.X = transform.A * point_x + transform.B * point_y;
        particle->Direction.Y = transform.C * point_x + transform.D * point_y;

        random_value = 1.0F - random.NextFloat() * 2;
        var random_speed = emitter.Speed + emitter.SpeedVariance * random_value;

        // Direction now holds the velocity, which stays constant because StepParticle adds no
        // acceleration.
        particle->Direction.X *= random_speed;
        particle->Direction.Y *= random_speed;
        {
            // ColorR
            random_value = 1.0F - random.NextFloat() * 2;
            // Starting red, blue and alpha come from keyframe 0 with its variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random_value;

            // ColorB
            random_value = 1.0F - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random_value;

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
            // The starting Frame comes from keyframe 0, and FrameSpeed comes from the emitter,
            // though the NextKeyFrame call that follows may overwrite it.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random_value;
        }
        {
            // FrameSpeed
            random_value = 1.0F - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_value;
        }
    }
    /// <summary>
    /// Steps the existing particles first, then emits, so particles born this frame are aged only
    /// by their own leftover time.
    /// </summary>
    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, System.Single frameTime)
    {
        // Milliseconds to seconds: e.g. 33 ms gives 0.033 s.
        var timeInSeconds = frameTime * 0.001F;
        var timeInSecondsReciprocal = 1.0F / timeInSeconds;
        layer.ElapsedTime += timeInSeconds;
        fixed (byte* ptr = layer.ParticlesData)
        {
            var particles = (Particle5455880*) ptr;
            PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
            context->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
            // The loop bound is reread on every pass because removals lower ParticlesCount.
            for (System.Int32 i = 0; i < layer.ParticlesCount; i++)
            {
                // Before its target keyframe, the particle is just stepped.
                if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                {
                    StepParticle(in layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
                }
                else
                {
                    // Destroy particle:
                    if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i) == false)
                    {
                        // There is no next keyframe, so the last record overwrites slot i and
                        // particle order changes.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Takes back this frame's time so that the repeated ProcessLifeTime adds
                        // it only once.
                        particles[i].ElapsedTime -= timeInSeconds;
                    }
                    // Processes slot i again with its new contents or its new keyframe.
                    i--;
                }
            }
            layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
            var emitterContexts = layer.EmitterContexts;
            var particleLimit = (UInt32) layer.EmitterEnvironment.ParticleLimit;
            if (particleLimit > layer.Capacity)
            {
                // New particles are never written past slot Capacity - 1.
                particleLimit = layer.Capacity;
            }
            ref var emitterEnvironment = ref layer.EmitterEnvironment;
            var emissionRate = emitterEnvironment.EmissionRate;
            // A rate that is not positive disables emission entirely.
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
                    // A Duration of -1 disables the time limit.
                    if (emitterEnvironment.Duration != -1.0F && elapsedTime > emitterEnvironment.Duration)
                    {
                        continue;
                    }

                    // Custom emit time.
                    if (emitterEnvironment.StartEmitTimePercent != 0.0F || emitterEnvironment.EndEmitTimePercent != 1.0F)
                    {
                        // e.g. percents 0.5 and 1 with LifeTime 2 emit only during the second
                        // half, from 1 s to 2 s.
                        Single startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterSituation.LifeTime;
                        Single endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterSituation.LifeTime;
                        if (emitterSituation.ElapsedTime < startEmitTime || emitterSituation.ElapsedTime > endEmitTime)
                        {
                            continue;
                        }
                    }
                    // e.g. rate 0.005, EmitCount 0 and a 0.012 s frame give two particles, with
                    // leftovers 0.007 and 0.002, and 0.002 carried over.
                    var deltaEmitTime = emitterSituation.EmitCount + timeInSeconds;
                    while (deltaEmitTime >= emissionRate && layer.ParticlesCount < particleLimit)
                    {
                        deltaEmitTime -= emissionRate;
                        // Larger leftover means an earlier birth, so EmitPosition sits further
                        // back toward PrevPosition.
                        InitParticle(random, layer, ref emitterSituation, in origin, in transform, particles + layer.ParticlesCount, deltaEmitTime * timeInSecondsReciprocal);
                        // Sets the rates toward keyframe 1; whether the particle may continue is
                        // settled by the loop below.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        // The new particle is aged by its leftover time. If that passes a keyframe,
                        // it moves on to its next keyframe as a live particle does, and it is not
                        // counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, deltaEmitTime);
                        while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                            kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                        if (kept)
                        {
                            // Moves the new particle for the time it has existed this frame.
                            StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, deltaEmitTime);
                            layer.ParticlesCount++;
                        }
                    }
                    // True only after the limit stopped emission; the modulo drops whole missed
                    // periods so they are not spawned later.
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
    /// Adds the time and returns true while the particle has not yet reached StartTimePercent *
    /// LifeTime of its target keyframe.
    /// </summary>
    protected unsafe System.Boolean ProcessLifeTime(Particle5455880* particle, KeyFrame2[] keyFrames, System.Single timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;
        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }
    /// <summary>
    /// Nothing is prepared, since StepParticle here uses no gravity.
    /// </summary>
    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
    }
    /// <summary>
    /// Moves each channel by its rate and the particle by its unchanged velocity.
    /// </summary>
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5455880* particle, System.Single timeInSeconds)
    {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;
        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        particle->RenderSizeX = particle->SizeX;
        // FrameSpeed either aims Frame at the next keyframe's value or is a speed redrawn from the
        // emitter.
        particle->Frame += timeInSeconds * particle->FrameSpeed;

        Vector2D totalAccel = Vector2D.Zero;

        // Acceleration is zero, so these lines leave Direction as it is.
        particle->Direction.X += totalAccel.X * timeInSeconds;
        particle->Direction.Y += totalAccel.Y * timeInSeconds;

        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
    }
    /// <summary>
    /// Advances the keyframe index, then derives per-second rates that reach the next keyframe's
    /// values on time for the channels flagged on the outgoing keyframe; returns false when the
    /// particle ends.
    /// </summary>
    protected unsafe System.Boolean NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5455880* particle)
    {
        // The last keyframe either loops back to 0 or ends the particle. A particle with no
        // lifetime ends even with Loopback.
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

        // The outgoing keyframe's flags decide which channels change during the next span.
        var keyFrameUpdateFlags = currentKeyFrame.UpdateFlags;

        particle->KeyFrameIndex++;

        Single timeToNextReciprocal;
        Single random_value, opal_color;
        {
            // Cache next keyframe.
            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // e.g. LifeTime 1, StartTimePercent 0.75 and 0.5 s elapsed leave 0.25 s, so the
            // reciprocal is 4.
            timeToNextReciprocal = 1.0F / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((keyFrameUpdateFlags & ParticlesFlags.ColorR) != 0)
            {
                // set ColorR
                random_value = 1.0F - random.NextFloat() * 2;
                opal_color = nextKeyFrame.Color.R;
                // e.g. ColorR going from 0 to 1 with a reciprocal of 4 gives a rate of 4 per
                // second.
                particle->DeltaColorR = (opal_color + nextKeyFrame.ColorVariance.R * random_value - particle->ColorR) * timeToNextReciprocal;
            }
            else
            {
                // A channel that is not flagged stays constant until the next keyframe.
                particle->DeltaColorR = 0.0F;
            }

            if ((keyFrameUpdateFlags & ParticlesFlags.ColorB) != 0)
            {
                // set ColorB
                random_value = 1.0F - random.NextFloat() * 2;
                opal_color = nextKeyFrame.Color.B;
                particle->DeltaColorB = (opal_color + nextKeyFrame.ColorVariance.B * random_value - particle->ColorB) * timeToNextReciprocal;
            }
            else
            {
                particle->DeltaColorB = 0.0F;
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
                // e.g. Frame 0 heading to 3 with a reciprocal of 4 gives a FrameSpeed of 12.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * random_value - particle->Frame) * timeToNextReciprocal;
            }
            else
            {
                // Without the flag, the frame runs at a new emitter-based speed with no target
                // value.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_value;
            }
        }
        // The particle continues under the next keyframe.
        return true;
    }
}
}
