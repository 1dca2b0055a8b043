/*
 * Advances and spawns the particles of one layer whose records hold ColorR, ColorG and ColorB plus
 * one size value, and the only force on them is gravity. Update first walks the live particles.
 * Each is aged by the frame time, moved to its next keyframe when it reaches the current one, or
 * removed when none is left. It then lets each emitter context turn accumulated time into new
 * particles through InitParticle, aging each newborn by the part of the frame since its birth.
 * NextKeyFrame sets the per-second color and size rates that StepParticle applies, so it must run
 * on a particle before that particle is stepped.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion;

public class LayerUpdater1163448 : LayerUpdater
{
    public override unsafe int ParticleSize => sizeof(Particle1163272);

    /// <summary>
    /// Fills the slot at index ParticlesCount. delta is the particle's age at frame end divided by
    /// the frame time, so it says how far back into the frame the particle was born. Each random
    /// draw becomes 1 - 2*NextFloat, which is centred on zero: NextFloat 0.25 gives 0.5, so
    /// LifeTime 2 with variance 0.4 becomes 2.2.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1163272* particle, float delta)
    {
        Vector2D variance;

        ref var emitter = ref layer.Emitter;

        var randomNumber = 1.0f - random.NextFloat() * 2.0f;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomNumber;
        // With two or more keyframes, index 0 and zero elapsed time make the caller's next
        // NextKeyFrame call pick keyframe 1 as the first target.
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0.0f;

        Vector2D emitterPosDelta = default;
        // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0.25 the
        // particle starts a quarter of the way back toward where the emitter was last frame, so
        // particles born in one frame spread along the emitter's path instead of stacking.
        Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out emitterPosDelta);
        Vector2D.Multiply(emitterPosDelta, delta, out emitterPosDelta);
        Vector2D.Add(emitterContext.Position, emitterPosDelta, out particle->EmitPosition);

        layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var emitPos);

        variance.X = random.NextFloat();
        emitPos.X += (variance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
        emitPos.X += emitter.EmitterPosition.X - origin.X;
        variance.Y = random.NextFloat();
        emitPos.Y += (variance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
        emitPos.Y += emitter.EmitterPosition.Y - origin.Y;

        // Only the 2x2 part of transform is used, with no translation, so Position is a rotated
        // and scaled offset from EmitPosition, and RenderPosition is their sum.
        particle->Position.X = (transform.A * emitPos.X) + (transform.B * emitPos.Y);
        particle->Position.Y = (transform.C * emitPos.X) + (transform.D * emitPos.Y);

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        randomNumber = 1.0f - random.NextFloat() * 2.0f;
        // Angle and AngleVariance are in degrees. The unit direction goes through the same 2x2
        // transform and is then scaled by speed, so Direction is a velocity per second.
        MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomNumber), out float cosValue, out float sinValue);
        particle->Direction.X = (transform.A * cosValue) + (transform.B * sinValue);
        particle->Direction.Y = (transform.C * cosValue) + (transform.D * sinValue);

        randomNumber = 1.0f - random.NextFloat() * 2.0f;
        var speed = emitter.Speed + emitter.SpeedVariance * randomNumber;
        particle->Direction.X *= speed;
        particle->Direction.Y *= speed;

        randomNumber = 1.0f - random.NextFloat() * 2.0f;
        // Start color and size come from keyframe 0, so KeyFrames must not be empty.
        particle->ColorR = layer.KeyFrames[0].Color.R;
        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomNumber;

        randomNumber = 1.0f - random.NextFloat() * 2.0f;
        particle->ColorG = layer.KeyFrames[0].Color.G;
        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomNumber;

        randomNumber = 1.0f - random.NextFloat() * 2.0f;
        particle->ColorB = layer.KeyFrames[0].Color.B;
        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomNumber;

        randomNumber = 1.0f - random.NextFloat() * 2.0f;
        particle->SizeX = layer.KeyFrames[0].Size.X;
        particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomNumber;
    }

    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
    {
        // Scaling by 0.001 turns frameTime into the seconds that every timeInSeconds argument
        // uses, e.g. 16 becomes 0.016. div maps a leftover time back to a fraction of this frame.
        float delta = frameTime * 0.001f;
        float div = 1.0f / delta;

        layer.ElapsedTime += delta;

        fixed (byte* particlesData = layer.ParticlesData)
        {
            var particles = (Particle1163272*)particlesData;
            var physicsContext = stackalloc PhysicsEnvironmentContext[1];
            physicsContext->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

            for (int i = 0; i < layer.ParticlesCount; i++)
            {
                if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                {
                    StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], delta);
                }
                else
                {
                    // No keyframe is left, so the last live particle is copied into slot i and the
                    // count shrinks. This keeps slots 0..ParticlesCount-1 packed, but the order of
                    // particles changes.
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // After a loopback ElapsedTime was reset to 0, so this leaves -delta, and
                        // the retry's ProcessLifeTime brings it back to 0 before it tests the new
                        // target.
                        particles[i].ElapsedTime -= delta;
                    }
                    // Slot i is processed again: after a keyframe change the same particle is
                    // re-tested with its new target, and after a removal the particle moved in
                    // from the end is processed. This is safe because delta was taken back above for
                    // a re-tested particle, so it does not gain another delta.
                    i--;
                }
            }

            layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

            var emitterContexts = layer.EmitterContexts;
            // A negative ParticleLimit wraps to a large uint in the cast and is then cut to
            // Capacity, like any limit above it.
            uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
            if (particleLimit > layer.Capacity)
                particleLimit = layer.Capacity;

            ref var emitterEnvironment = ref layer.EmitterEnvironment;
            float emissionRate = emitterEnvironment.EmissionRate;
            // EmissionRate acts as seconds per particle, not as a count; zero or less turns off
            // emission for every context.
            if (emissionRate > 0)
            {
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitterContexts[i];
                    var elapsed = (emitterContext.ElapsedTime += delta);
                    // A context that failed its probability roll never emits over time.
                    if (elapsed < 0) continue;
                    if (emitterEnvironment.Duration == -1 || elapsed <= emitterEnvironment.Duration)
                    {
                        // The window test is skipped for the full 0..1 range. Otherwise emission
                        // runs only between those fractions of the context's LifeTime, e.g. 0.2
                        // and 0.8 of 5 s means 1 s to 4 s. Outside the window EmitCount is left as
                        // it was.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            var startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // Each emissionRate of accumulated time buys one particle. E.g. EmitCount
                        // 0.003, delta 0.025 and rate 0.01 give a counter of 0.028, which births
                        // particles with leftovers 0.018 and 0.008; 0.008 carries over. Each
                        // leftover is that particle's age at frame end.
                        float emitCounter = emitterContext.EmitCount + delta;
                        while (emitCounter >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCounter -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCounter * div);
                            // The newborn enters its first interpolation segment and is then aged
                            // by its leftover. If that age already passes the segment's end,
                            // further keyframes are taken with no extra time until one lies ahead
                            // or none remain.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCounter);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCounter);
                                // The count is raised only if the particle is still alive.
                                // Otherwise the slot is reused on the next loop pass.
                                layer.ParticlesCount++;
                            }
                        }
                        // This is true only when the particle limit stopped the loop with time
                        // still owed. The backlog is cut to one partial interval, e.g. 0.035 at
                        // rate 0.01 becomes 0.005, so no burst follows once slots free up.
                        if (emitCounter >= emissionRate)
                            emitCounter %= emissionRate;

                        emitterContext.EmitCount = emitCounter;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The particle stays on its segment while ElapsedTime, in seconds, is below the target
    /// keyframe's StartTimePercent times LifeTime; e.g. 0.5 of a 2 s LifeTime puts the boundary at
    /// 1 s.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected unsafe bool ProcessLifeTime(Particle1163272* particle, KeyFrame2[] keyFrames, float timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;
        return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
        Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
    }

    /// <summary>
    /// The rates from NextKeyFrame move color and size linearly. Velocity takes gravity before
    /// position moves, so the new velocity is used at once: gravity -10, dt 0.1 and velocity 0 give
    /// velocity -1 and a position change of -0.1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1163272* particle, float timeInSeconds)
    {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        particle->RenderSizeX = particle->SizeX;

        var accel = Vector2D.Zero;

        accel.X += context->Gravity.X;
        accel.Y += context->Gravity.Y;

        particle->Direction.X += accel.X * timeInSeconds;
        particle->Direction.Y += accel.Y * timeInSeconds;

        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
    }

    /// <summary>
    /// Advances to the next keyframe and sets each channel's rate so that the channel reaches its
    /// new target at that keyframe's start time. Returns false, with the particle untouched, when
    /// the last keyframe is done and looping is not allowed.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1163272* particle)
    {
        if (particle->KeyFrameIndex >= keyframes.Length - 1)
        {
            // Looping needs Loopback, at least two keyframes and a positive LifeTime; it restarts
            // from keyframe 0 with ElapsedTime 0.
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
            {
                return false;
            }
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
        }

        ref var previousKeyFrame = ref keyframes[particle->KeyFrameIndex];
        // The flags of the keyframe being left decide which channels change; channels without a
        // flag get rate 0 and hold their value.
        var updateFlags = previousKeyFrame.UpdateFlags;
        particle->KeyFrameIndex++;

        ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
        // div is one over the seconds left until the next keyframe. E.g. LifeTime 2,
        // StartTimePercent 0.5 and ElapsedTime 0.2 give 1/0.8, so ColorR 0.2 aiming at 1.0 with no
        // variance gets DeltaColorR 1.0 per second.
        var div = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

        float randomNumber;
        float baseValue;

        if ((updateFlags & ParticlesFlags.ColorR) != 0)
        {
            randomNumber = 1.0f - random.NextFloat() * 2.0f;
            baseValue = nextKeyFrame.Color.R;
            particle->DeltaColorR = ((baseValue + nextKeyFrame.ColorVariance.R * randomNumber) - particle->ColorR) * div;
        }
        else
        {
            particle->DeltaColorR = 0.0f;
        }

        if ((updateFlags & ParticlesFlags.ColorG) != 0)
        {
            randomNumber = 1.0f - random.NextFloat() * 2.0f;
            baseValue = nextKeyFrame.Color.G;
            particle->DeltaColorG = ((baseValue + nextKeyFrame.ColorVariance.G * randomNumber) - particle->ColorG) * div;
        }
        else
        {
            particle->DeltaColorG = 0.0f;
        }

        if ((updateFlags & ParticlesFlags.ColorB) != 0)
        {
            randomNumber = 1.0f - random.NextFloat() * 2.0f;
            baseValue = nextKeyFrame.Color.B;
            particle->DeltaColorB = ((baseValue + nextKeyFrame.ColorVariance.B * randomNumber) - particle->ColorB) * div;
        }
        else
        {
            particle->DeltaColorB = 0.0f;
        }

        if ((updateFlags & ParticlesFlags.SizeX) != 0)
        {
            randomNumber = 1.0f - random.NextFloat() * 2.0f;
            particle->DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randomNumber) - particle->SizeX) * div;
        }
        else
        {
            particle->DeltaSizeX = 0.0f;
        }

        return true;
    }
}
