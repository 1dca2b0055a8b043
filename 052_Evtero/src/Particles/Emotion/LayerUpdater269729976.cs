/*
 * Advances one particle layer by a frame, then emits new particles into the same byte buffer,
 * which is read as Particle1294344 records with the ParticlesCount live ones packed at the front.
 * Live particles are aged by ProcessLifeTime and moved by StepParticle while inside their current
 * keyframe segment. At a segment's end they pass to NextKeyFrame, which sets new per-second colour
 * and size rates or ends the particle. Each emitter context then emits at a fixed interval:
 * InitParticle fills the first free slot, and the new particle runs the same keyframe and physics
 * steps before it is counted. Launch direction comes from the emitter's angle settings.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion;

public class LayerUpdater269729976 : LayerUpdater
{
    public override unsafe int ParticleSize => sizeof(Particle1294344);

    /// <summary>
    /// Fills the uncounted slot at ParticlesCount with start values only; the per-second rates come
    /// from the NextKeyFrame call that follows in Update. delta is the fraction of the frame left
    /// after this particle's emission time.
    /// </summary>
    protected unsafe void InitParticle(
      XorshiftRandom random,
      Layer layer,
      ref EmitterContext emitterContext,
      in Vector2D origin,
      in Matrix2D transform,
      Particle1294344* particle,
      float delta)
    {
        Vector2D randomOffset = default;
        Vector2D offset;
        ref Emitter emitter = ref layer.Emitter;
        // Every variance factor is 1 − 2r for a random r, so r = 0.25 gives +0.5 and r = 0.75
        // gives −0.5; LifeTime 2 with LifeTimeVariance 1 then yields 2.5 or 1.5.
        float lifeTimeVariance = 1f - random.NextFloat() * 2f;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * lifeTimeVariance;
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0.0f;
        Vector2D interpolation = default;
        // EmitPosition = Position + (PrevPosition − Position) × delta, so delta 0 is the emitter's
        // current position and delta 1 its previous one; particles emitted in one frame spread
        // along the path it moved.
        Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out interpolation);
        Vector2D.Multiply(in interpolation, delta, out interpolation);
        Vector2D.Add(in emitterContext.Position, in interpolation, out particle->EmitPosition);
        layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out offset);
        randomOffset.X = random.NextFloat();
        offset.X += (randomOffset.X * 2f - 1f) * emitter.PositionVariance.X;
        offset.X += emitter.EmitterPosition.X - origin.X;
        randomOffset.Y = random.NextFloat();
        offset.Y += (randomOffset.Y * 2f - 1f) * emitter.PositionVariance.Y;
        offset.Y += emitter.EmitterPosition.Y - origin.Y;
        // Only the 2×2 part (A B; C D) is applied to the local offset; the world placement is
        // carried by EmitPosition, and RenderPosition is their sum.
        particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
        particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        float angleVariance = 1f - random.NextFloat() * 2f;
        float cos;
        float sin;
        // Angles are in degrees: Angle 90 with AngleVariance 10 gives 80 to 100. The unit vector
        // is turned by the same matrix and scaled by the varied speed, so Direction holds a
        // velocity in units per second.
        MathHelper.CosSin(MathHelper.ToRadians((emitter.Angle + emitter.AngleVariance * angleVariance)), out cos, out sin);
        particle->Direction.X = (transform.A * cos + transform.B * sin);
        particle->Direction.Y = (transform.C * cos + transform.D * sin);
        float speedVariance = 1f - random.NextFloat() * 2f;
        float speed = emitter.Speed + emitter.SpeedVariance * speedVariance;
        particle->Direction.X *= speed;
        particle->Direction.Y *= speed;
        float colorRVariance = 1f - random.NextFloat() * 2f;
        float colorR = layer.KeyFrames[0].Color.R;
        particle->ColorR = colorR;
        // Mixes keyframe 0's colour with the context colour by ColorInheritance, then adds
        // variance: inheritance 0.25, keyframe R 1 and context R 0 give 0.75 before variance. G, B
        // and A follow the same rule; size below takes no inheritance.
        particle->ColorR = (particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance) + layer.KeyFrames[0].ColorVariance.R * colorRVariance;
        float colorGVariance = 1f - random.NextFloat() * 2f;
        float colorG = layer.KeyFrames[0].Color.G;
        particle->ColorG = colorG;
        particle->ColorG = (particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance) + layer.KeyFrames[0].ColorVariance.G * colorGVariance;
        float colorBVariance = 1f - random.NextFloat() * 2f;
        float colorB = layer.KeyFrames[0].Color.B;
        particle->ColorB = colorB;
        particle->ColorB = (particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance) + layer.KeyFrames[0].ColorVariance.B * colorBVariance;
        float colorAVariance = 1f - random.NextFloat() * 2f;
        float colorA = layer.KeyFrames[0].Color.A;
        particle->ColorA = colorA;
        particle->ColorA = (particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance) + layer.KeyFrames[0].ColorVariance.A * colorAVariance;
        float sizeXVariance = 1f - random.NextFloat() * 2f;
        float sizeX = layer.KeyFrames[0].Size.X;
        particle->SizeX = sizeX;
        particle->SizeX = particle->SizeX + layer.KeyFrames[0].SizeVariance.X * sizeXVariance;
    }

    public override unsafe void Update(
      Layer layer,
      XorshiftRandom random,
      in Vector2D origin,
      in Matrix2D transform,
      in Vector2D scale,
      float frameTime)
    {
        // Converts milliseconds to seconds, e.g. 16 ms gives 0.016; inverseDeltaTime turns
        // leftover emission time into InitParticle's frame fraction.
        float deltaTime = frameTime * 0.001f;
        float inverseDeltaTime = 1f / deltaTime;
        layer.ElapsedTime += deltaTime;
        fixed (byte* particlesData = layer.ParticlesData)
        {
            Particle1294344* particlePointer = (Particle1294344*)particlesData;
            // Gravity is scaled once into this stack context and shared by every StepParticle call
            // in this frame.
            PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
            context->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
            for (int index = 0; index < layer.ParticlesCount; ++index)
            {
                if (ProcessLifeTime(particlePointer + index, layer.KeyFrames, deltaTime))
                {
                    StepParticle(in layer.PhysicsEnvironment, context, particlePointer + index, deltaTime);
                }
                else
                {
                    if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlePointer + index))
                    {
                        // Swap-remove: the last live particle is copied into this slot, and the
                        // --index below makes the loop visit that copy, which has not been updated
                        // yet this frame.
                        --layer.ParticlesCount;
                        *(particlePointer + index) = *(particlePointer + layer.ParticlesCount);
                    }
                    else
                    {
                        // ProcessLifeTime already added deltaTime before returning false; taking
                        // it back lets the revisit add it once against the new keyframe, so one
                        // frame can cross several keyframes.
                        particlePointer[index].ElapsedTime -= deltaTime;
                    }
                    --index;
                }
            }
            layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
            EmitterContext[] emitterContexts = layer.EmitterContexts;
            // New particles are written at index ParticlesCount, so the limit is also held to
            // Capacity.
            uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
            if (particleLimit > layer.Capacity)
                particleLimit = layer.Capacity;
            ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
            float emissionRate = emitterEnvironment.EmissionRate;
            if (emissionRate > 0.0)
            {
                for (int index = 0; index < layer.EmittersCount; ++index)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[index];
                    float elapsedTime = emitterContext.ElapsedTime;
                    emitterContext.ElapsedTime = elapsedTime = elapsedTime + deltaTime;
                    // A context that failed its probability roll never emits over time.
                    if (elapsedTime < 0) continue;
                    // Duration −1 means no end. A context skipped here or by the window check
                    // leaves EmitCount unchanged.
                    if (emitterEnvironment.Duration == -1f || elapsedTime <= emitterEnvironment.Duration)
                    {
                        // The window is checked only when it is not the full 0 to 1; 0.2 to 0.5 of
                        // a 10 s context lifetime emits from 2 s to 5 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0 || emitterEnvironment.EndEmitTimePercent != 1.0)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }
                        // emissionRate is the interval in seconds between particles. With interval
                        // 0.01, stored 0.005 and deltaTime 0.016, the total 0.021 emits two
                        // particles with 0.011 and 0.001 s left (frame fractions about 0.69 and
                        // 0.06), and 0.001 is stored.
                        float timeInSeconds = emitterContext.EmitCount + deltaTime;
                        while (timeInSeconds >= emissionRate && layer.ParticlesCount < (long)particleLimit)
                        {
                            timeInSeconds -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particlePointer + layer.ParticlesCount, timeInSeconds * inverseDeltaTime);
                            // Its result is ignored; the ProcessLifeTime check that follows
                            // decides whether the particle is kept.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlePointer + layer.ParticlesCount);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particlePointer + layer.ParticlesCount, layer.KeyFrames, timeInSeconds);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlePointer + layer.ParticlesCount))
                                kept = ProcessLifeTime(particlePointer + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, context, particlePointer + layer.ParticlesCount, timeInSeconds);
                                ++layer.ParticlesCount;
                            }
                        }
                        // Reached only when the particle limit ended the loop; the modulo drops
                        // whole intervals so no backlog builds, e.g. 0.035 with interval 0.01
                        // keeps 0.005.
                        if (timeInSeconds >= emissionRate)
                            timeInSeconds %= emissionRate;
                        emitterContext.EmitCount = timeInSeconds;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true while the particle is still short of the keyframe it is heading toward, at
    /// StartTimePercent × LifeTime: LifeTime 2 and StartTimePercent 0.5 give true while ElapsedTime
    /// stays below 1. The time is added even when it returns false.
    /// </summary>
    protected unsafe bool ProcessLifeTime(
      Particle1294344* particle,
      KeyFrame2[] keyFrames,
      float timeInSeconds)
    {
        return (particle->ElapsedTime += timeInSeconds) < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    protected unsafe void TransformPhysicsParameters(
      in PhysicsEnvironment environment,
      in Vector2D scale,
      PhysicsEnvironmentContext* context)
    {
        Vector2D scaleValue = scale;
        Vector2D gravity = environment.Gravity;
        Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
    }

    /// <summary>
    /// Colours and size move at their per-second rates; gravity changes the velocity first and the
    /// position then moves with the new velocity, so Direction.Y 0, gravity 10 and 0.1 s give
    /// velocity 1 and a move of 0.1.
    /// </summary>
    protected unsafe void StepParticle(
      in PhysicsEnvironment physicsEnvironment,
      PhysicsEnvironmentContext* context,
      Particle1294344* particle,
      float timeInSeconds)
    {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;
        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        particle->RenderSizeX = particle->SizeX;
        Vector2D zero = Vector2D.Zero;
        zero.X += context->Gravity.X;
        zero.Y += context->Gravity.Y;
        particle->Direction.X += zero.X * timeInSeconds;
        particle->Direction.Y += zero.Y * timeInSeconds;
        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
    }

    protected unsafe bool NextKeyFrame(
      XorshiftRandom random,
      in Emitter emitter,
      KeyFrame2[] keyframes,
      Particle1294344* particle)
    {
        // After the last keyframe the particle dies, unless Loopback sends it back to keyframe 0.
        // A particle with no lifetime dies even with Loopback.
        if (particle->KeyFrameIndex >= keyframes.Length - 1)
        {
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                return false;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
        }
        ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
        // The flags of the keyframe being left choose which channels animate; a channel whose flag
        // is clear gets rate 0 and holds its value.
        ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;
        ++particle->KeyFrameIndex;
        ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
        // Rates spread the change over the time left until the next keyframe: LifeTime 2, next
        // StartTimePercent 0.5 and ElapsedTime 0.2 give 0.8 s, so ColorA going from 1 to 0 changes
        // at −1.25 per second.
        float inverseDuration = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
        if ((updateFlags & ParticlesFlags.ColorR) == 0)
        {
            particle->DeltaColorR = 0.0f;
        }
        else
        {
            float variance = 1f - random.NextFloat() * 2f;
            float target = nextKeyFrame.Color.R;
            particle->DeltaColorR = (target + nextKeyFrame.ColorVariance.R * variance - particle->ColorR) * inverseDuration;
        }
        if ((updateFlags & ParticlesFlags.ColorG) == 0)
        {
            particle->DeltaColorG = 0.0f;
        }
        else
        {
            float variance = 1f - random.NextFloat() * 2f;
            float target = nextKeyFrame.Color.G;
            particle->DeltaColorG = (target + nextKeyFrame.ColorVariance.G * variance - particle->ColorG) * inverseDuration;
        }
        if ((updateFlags & ParticlesFlags.ColorB) == 0)
        {
            particle->DeltaColorB = 0.0f;
        }
        else
        {
            float variance = 1f - random.NextFloat() * 2f;
            float target = nextKeyFrame.Color.B;
            particle->DeltaColorB = (target + nextKeyFrame.ColorVariance.B * variance - particle->ColorB) * inverseDuration;
        }
        if ((updateFlags & ParticlesFlags.ColorA) == 0)
        {
            particle->DeltaColorA = 0.0f;
        }
        else
        {
            float variance = 1f - random.NextFloat() * 2f;
            float target = nextKeyFrame.Color.A;
            particle->DeltaColorA = (target + nextKeyFrame.ColorVariance.A * variance - particle->ColorA) * inverseDuration;
        }
        if ((updateFlags & ParticlesFlags.SizeX) == 0)
        {
            particle->DeltaSizeX = 0.0f;
        }
        else
        {
            float variance = 1f - random.NextFloat() * 2f;
            particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - particle->SizeX) * inverseDuration;
        }
        return true;
    }
}
