/*
 * Updates one particle layer per frame in a byte buffer read as Particle1294344 records, with the
 * live ones packed in front. Live particles are aged against their current keyframe segment,
 * integrated while inside it, and handed to NextKeyFrame at its end to get new colour and size
 * rates or be removed. After that, emitter contexts whose time windows allow it emit at a fixed
 * interval into the first free slot. Each new particle gets the same keyframe and physics steps as
 * a live one before it is counted. Launch velocity points along the emission offset plus
 * DirectionOrigin, and part of the emitter's own motion is added.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion;

public class LayerUpdater403947688 : LayerUpdater
{
    public override unsafe int ParticleSize => sizeof(Particle1294344);

    /// <summary>
    /// Writes start values into the free slot; delta, the share of the frame still left after this
    /// emission, positions the particle between the emitter's previous and current positions.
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
        // The factor 1 − 2r for random r scales every variance: r = 0.1 gives 0.8, so LifeTime 3
        // with LifeTimeVariance 0.5 becomes 3.4.
        float lifeTimeVariance = 1f - random.NextFloat() * 2f;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * lifeTimeVariance;
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0.0f;
        Vector2D interpolation = default;
        // Interpolates from Position toward PrevPosition by delta; a particle with half the frame
        // left, delta 0.5, starts midway along the emitter's last move.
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
        // The random shift within ±PositionVariance and the emitter's position relative to origin
        // are combined before the 2×2 matrix (A B; C D) is applied; EmitPosition supplies the
        // world placement.
        particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
        particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        // offset still holds the local emission offset with its variance, so direction depends on
        // where the particle spawned; DirectionOrigin shifts the point particles head away from.
        offset.X += emitter.DirectionOrigin.X;
        offset.Y += emitter.DirectionOrigin.Y;
        // A zero vector is kept out of Normalize; such a particle gets no velocity from Speed and
        // moves only by inherited speed and gravity.
        if (offset.X != 0.0 || offset.Y != 0.0)
            Vector2D.Normalize(in offset, out offset);
        // The direction is turned by the same matrix as the position before being scaled by the
        // varied speed.
        particle->Direction.X = (transform.A * offset.X + transform.B * offset.Y);
        particle->Direction.Y = (transform.C * offset.X + transform.D * offset.Y);
        float speedVariance = 1f - random.NextFloat() * 2f;
        float speed = emitter.Speed + emitter.SpeedVariance * speedVariance;
        particle->Direction.X *= speed;
        particle->Direction.Y *= speed;
        // Inherited velocity is added after speed scaling and without the matrix: SpeedInheritance
        // 0.5 with a context Direction of (10, 0) adds (5, 0).
        particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
        particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
        float colorRVariance = 1f - random.NextFloat() * 2f;
        float colorR = layer.KeyFrames[0].Color.R;
        particle->ColorR = colorR;
        // ColorInheritance blends keyframe 0's colour toward the context colour before variance:
        // 0.5 with keyframe G 0.8 and context G 0.2 gives 0.5. Size uses keyframe 0 alone.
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
        // frameTime arrives in milliseconds; 20 ms becomes 0.02 s.
        float deltaTime = frameTime * 0.001f;
        float inverseDeltaTime = 1f / deltaTime;
        layer.ElapsedTime += deltaTime;
        fixed (byte* particlesData = layer.ParticlesData)
        {
            Particle1294344* particlePointer = (Particle1294344*)particlesData;
            PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
            context->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
            // Removals shrink ParticlesCount in the loop condition, so the loop stops at the live
            // count as it stands.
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
                        // The freed slot is filled with the last live particle so the live ones
                        // stay packed at the front.
                        --layer.ParticlesCount;
                        *(particlePointer + index) = *(particlePointer + layer.ParticlesCount);
                    }
                    else
                    {
                        // Cancels the deltaTime ProcessLifeTime added on failure, so the retry
                        // checks the same elapsed time against the new keyframe.
                        particlePointer[index].ElapsedTime -= deltaTime;
                    }
                    // Both branches retry this slot: it now holds either the moved-in last
                    // particle or this particle on its new keyframe.
                    --index;
                }
            }
            layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
            EmitterContext[] emitterContexts = layer.EmitterContexts;
            // The count is capped by both ParticleLimit and Capacity, since emission writes at
            // index ParticlesCount.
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
                    // −1 as Duration lets the context emit without end; while it is skipped, its
                    // stored leftover time stays as it was.
                    if (emitterEnvironment.Duration == -1f || elapsedTime <= emitterEnvironment.Duration)
                    {
                        // Outside the default 0 to 1, emission is allowed only between
                        // StartEmitTimePercent and EndEmitTimePercent of the context's LifeTime,
                        // e.g. 0.5 to 1 of 4 s means 2 s to 4 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0 || emitterEnvironment.EndEmitTimePercent != 1.0)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }
                        // emissionRate is seconds per particle: 0.02 stored leftover plus 0.02 s
                        // of frame with interval 0.015 emits two particles, leaving 0.025 and then
                        // 0.01 s, and stores 0.01.
                        float timeInSeconds = emitterContext.EmitCount + deltaTime;
                        while (timeInSeconds >= emissionRate && layer.ParticlesCount < (long)particleLimit)
                        {
                            timeInSeconds -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particlePointer + layer.ParticlesCount, timeInSeconds * inverseDeltaTime);
                            // Sets the rates toward the next keyframe; its result is not checked
                            // here.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlePointer + layer.ParticlesCount);
                            // A particle that has already passed a keyframe moves on to its next
                            // keyframe as a live particle does. Only when NextKeyFrame ends it is
                            // it left in the unused slot and not counted, so the next emission
                            // overwrites it.
                            bool kept = ProcessLifeTime(particlePointer + layer.ParticlesCount, layer.KeyFrames, timeInSeconds);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlePointer + layer.ParticlesCount))
                                kept = ProcessLifeTime(particlePointer + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, context, particlePointer + layer.ParticlesCount, timeInSeconds);
                                ++layer.ParticlesCount;
                            }
                        }
                        // Only a full particle limit can leave a whole interval here; the
                        // remainder drops the backlog, e.g. 0.05 with interval 0.015 keeps 0.005.
                        if (timeInSeconds >= emissionRate)
                            timeInSeconds %= emissionRate;
                        // The leftover time carries over to the next frame's emission.
                        emitterContext.EmitCount = timeInSeconds;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The particle's ElapsedTime grows by the given time; the result says whether it is still
    /// before StartTimePercent × LifeTime of its current keyframe, e.g. LifeTime 4 and 0.25 give 1
    /// s.
    /// </summary>
    protected unsafe bool ProcessLifeTime(
      Particle1294344* particle,
      KeyFrame2[] keyFrames,
      float timeInSeconds)
    {
        return (particle->ElapsedTime += timeInSeconds) < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    /// <summary>
    /// Gravity is multiplied by the scale vector and stored in the context used by StepParticle.
    /// </summary>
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
    /// Steps one particle by linear colour and size rates and by gravity-driven motion, then
    /// refreshes RenderSizeX and RenderPosition from the updated values.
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
        // Velocity is updated before position, so gravity 5 over 0.2 s with zero velocity gives
        // velocity 1 and a 0.2 move in the same step.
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
        // When the final keyframe is reached, the particle dies unless Loopback restarts it from
        // keyframe 0 with its elapsed time reset. The segment starts from the current colour and
        // size. A particle with no lifetime dies even with Loopback.
        if (particle->KeyFrameIndex >= keyframes.Length - 1)
        {
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                return false;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
        }
        ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
        // Only the departing keyframe's flags matter; cleared channels get a zero rate.
        ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;
        ++particle->KeyFrameIndex;
        ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
        // The segment length is the next keyframe's start time minus the time already elapsed; 1 s
        // left for SizeX from 2 to 3 gives a rate of 1 per second.
        float inverseDuration = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
        if ((updateFlags & ParticlesFlags.ColorR) == 0)
        {
            particle->DeltaColorR = 0.0f;
        }
        else
        {
            float variance = 1f - random.NextFloat() * 2f;
            float target = nextKeyFrame.Color.R;
            // The target gets fresh variance, so particles end a segment at slightly different
            // values.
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
            // Size uses the same rule as colour, with its own variance and flag.
            particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - particle->SizeX) * inverseDuration;
        }
        return true;
    }
}
