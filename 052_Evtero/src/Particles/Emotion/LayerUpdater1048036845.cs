/*
 * Advances one particle layer per frame: existing particles move through key frames and physics,
 * then new ones are emitted in bursts and at a fixed period from the layer's emitter contexts.
 * Particles live as raw structs in the layer's byte buffer, packed at indices below
 * ParticlesCount. Each particle is paired with an emitter context on the birth layer at the same
 * index, refreshed every frame with the particle's position, velocity, color and size so that
 * layer can emit from it. A new particle must go through InitParticle and then NextKeyFrame before
 * ProcessLifeTime or StepParticle, since only NextKeyFrame sets its per-second deltas.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
public class LayerUpdater1048036845: LayerUpdater
{
    /// <summary>
    /// The byte size of one particle struct, which is the stride Update uses when it reads
    /// ParticlesData as an array of Particle7848008.
    /// </summary>
    public override unsafe int ParticleSize => sizeof(Particle7848008);

    /// <summary>
    /// Fills a fresh particle from the emitter settings and key frame 0. delta picks the spawn
    /// point between the context's current position (0) and previous position (1), so particles
    /// born earlier within a frame sit further back along the emitter's path.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
    {
        Vector2D tempVector, resultVector;

        ref Emitter emitter = ref layer.Emitter;

        // Each randomized value uses randomMultiplier = 1 - 2u: u of 0 gives +1, 0.5 gives 0,
        // values near 1 give near -1, so a variance V moves the base by up to V either way.
        float randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomMultiplier;
        particle->KeyFrameIndex = 0;

        particle->ElapsedTime = 0.0f;


        tempVector = Vector2D.Zero;
        // EmitPosition = Position + (PrevPosition - Position) * delta; for example delta 0.25
        // places it a quarter of the way back toward PrevPosition.
        Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tempVector);
        Vector2D.Multiply(in tempVector, delta, out tempVector);
        Vector2D.Add(in emitterContext.Position, in tempVector, out particle->EmitPosition);

        // The emitter function gives the shape offset; per-axis position variance and the emitter
        // position relative to origin are added to it before the transform.
        layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out resultVector);

        tempVector.X = random.NextFloat();
        resultVector.X += (tempVector.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
        resultVector.X += emitter.EmitterPosition.X - origin.X;

        tempVector.Y = random.NextFloat();
        resultVector.Y += (tempVector.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
        resultVector.Y += emitter.EmitterPosition.Y - origin.Y;

        // Only the 2x2 part of the transform is applied, so Position stays an offset from
        // EmitPosition and RenderPosition is their sum.
        particle->Position.X = transform.A * resultVector.X + transform.B * resultVector.Y;
        particle->Position.Y = transform.C * resultVector.X + transform.D * resultVector.Y;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        // The launch direction is the untransformed offset shifted by DirectionOrigin. A zero
        // vector is not normalized and stays zero, so such a particle gets no launch speed and
        // moves only by inherited velocity.
        resultVector.X += emitter.DirectionOrigin.X;
        resultVector.Y += emitter.DirectionOrigin.Y;

        if (resultVector.X != 0.0f || resultVector.Y != 0.0f)
        {
            Vector2D.Normalize(in resultVector, out resultVector);
        }

        // The unit direction is transformed before it is scaled by speed, so a scaling transform
        // also scales the launch speed.
        particle->Direction.X = transform.A * resultVector.X + transform.B * resultVector.Y;
        particle->Direction.Y = transform.C * resultVector.X + transform.D * resultVector.Y;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;

        float length = emitter.Speed + emitter.SpeedVariance * randomMultiplier;

        particle->Direction.X *= length;
        particle->Direction.Y *= length;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomMultiplier;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomMultiplier;

        // Inherited velocity is added untransformed, weighted by SpeedInheritance.
        particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
        particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        // Colors blend key frame 0 with the context's color by ColorInheritance, then add
        // variance; for example R 1.0, context 0.0 and inheritance 0.25 give 0.75 before variance.
        particle->ColorR = layer.KeyFrames[0].Color.R;
        particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomMultiplier;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        particle->ColorG = layer.KeyFrames[0].Color.G;
        particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomMultiplier;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        particle->ColorB = layer.KeyFrames[0].Color.B;
        particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomMultiplier;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        particle->ColorA = layer.KeyFrames[0].Color.A;
        particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
        particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomMultiplier;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        // Size uses the same blend with SizeInheritance, and RenderSize starts equal to Size.
        particle->SizeX = layer.KeyFrames[0].Size.X;
        particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
        particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomMultiplier;
        particle->RenderSizeX = particle->SizeX;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        particle->SizeY = layer.KeyFrames[0].Size.Y;
        particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
        particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomMultiplier;
        particle->RenderSizeY = particle->SizeY;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomMultiplier;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomMultiplier;

        randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
        // This FrameSpeed is a starting value; NextKeyFrame overwrites it when it sets the deltas.
        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomMultiplier;
    }

    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
    {
        // frameTime is in milliseconds: 20 becomes 0.02 s and frameRate 50, which later turns
        // leftover seconds into a fraction of the frame for InitParticle.
        float timeInSeconds = frameTime * 0.001f;
        float frameRate = 1.0f / timeInSeconds;


        layer.ElapsedTime += timeInSeconds;
            

        // Pinning ParticlesData keeps the pointer valid for the whole update, including the
        // emission loops that write new particles.
        fixed (byte* pointer = layer.ParticlesData)
        {
            Particle7848008* particles = (Particle7848008*)pointer;


            Layer birthLayer = layer.BirthLayer;

            // Gravity and wind are scaled once per frame into this context, which every
            // StepParticle call in this update shares.
            PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
            physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);


            // A particle still before its target key frame steps physics. One past it either gets
            // a new target or is removed by moving the last particle into its slot, with
            // birthLayer.RemoveEmitter(i) called for the same index.
            for (int i = 0; i < layer.ParticlesCount; i++)
            {
                if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                {
                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, timeInSeconds);
                }
                else
                {
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                    {
                        birthLayer.RemoveEmitter(i);


                        layer.ParticlesCount--;

                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        particles[i].ElapsedTime -= timeInSeconds;
                    }

                    // Index i is processed again, either as the same particle on its new key frame
                    // or as the particle swapped in from the end. Its ProcessLifeTime then runs
                    // with this frame's time, which was taken back above, so it is added once.
                    i--;
                    continue;
                }


                // After stepping, the birth layer's context i takes the particle's state;
                // PrevPosition keeps last frame's position so spawn points there can be
                // interpolated along the particle's path.
                ref EmitterContext birthItem = ref birthLayer.EmitterContexts[i];

                birthItem.PrevPosition = birthItem.Position;
                birthItem.Position = particles[i].RenderPosition;
                birthItem.Direction = particles[i].Direction;

                birthItem.Color.R = particles[i].ColorR;
                birthItem.Color.G = particles[i].ColorG;
                birthItem.Color.B = particles[i].ColorB;
                birthItem.Color.A = particles[i].ColorA;
                birthItem.Size.X = particles[i].RenderSizeX;
                birthItem.Size.Y = particles[i].RenderSizeY;
            }


            // Prepare runs before any Emit call made by InitParticle in this update.
            layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);


            EmitterContext[] emitterContexts = layer.EmitterContexts;

            // The particle count is capped at the smaller of ParticleLimit and Capacity.
            uint truncateLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

            if (truncateLimit > layer.Capacity)
            {
                truncateLimit = layer.Capacity;
            }

            for (int i = 0; i < layer.EmittersCount; i++)
            {
                ref EmitterContext emitterContext = ref emitterContexts[i];

                // Burst emission: each context spends its EmitParticleCount while room remains;
                // whatever is left stays in the count and is tried again on later frames.
                while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < truncateLimit)
                {
                    // delta 0 spawns at the context's current position, and NextKeyFrame right
                    // after sets the deltas toward key frame 1.
                    InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0);
                    NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);


                    // Each new particle gets a birth context at its own index. PrevPosition equals
                    // Position, so it starts with no motion to interpolate; EmitParticleCount gets
                    // the birth layer's InitialParticleCount, and LifeTime lets the birth layer's
                    // emit window follow this particle's life.
                    ref EmitterContext birthItem = ref birthLayer.AddEmitter();

                    birthItem.Position = particles[layer.ParticlesCount].RenderPosition;
                    birthItem.PrevPosition = birthItem.Position;
                    birthItem.Direction = particles[layer.ParticlesCount].Direction;

                    birthItem.Color.R = particles[layer.ParticlesCount].ColorR;
                    birthItem.Color.G = particles[layer.ParticlesCount].ColorG;
                    birthItem.Color.B = particles[layer.ParticlesCount].ColorB;
                    birthItem.Color.A = particles[layer.ParticlesCount].ColorA;
                    birthItem.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                    birthItem.Size.Y = particles[layer.ParticlesCount].RenderSizeY;


                    birthItem.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                    birthItem.EmitCount = 0.0f;
                    birthItem.LifeTime = particles[layer.ParticlesCount].LifeTime;
                    // When the EmitProbability roll fails, ElapsedTime is set to float.MinValue.
                    // Its clock never climbs back to zero, so the rate loop's skip of a negative
                    // ElapsedTime stops it emitting by rate, whether or not the window check runs.
                    birthItem.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;



                    // The count rises only after the slot is filled, so ParticlesCount always
                    // indexes the next free slot inside this loop.
                    layer.ParticlesCount++;

                    emitterContext.EmitParticleCount--;
                }
            }


            ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

            // EmissionRate is used as the seconds between particles; zero or less turns off timed
            // emission.
            float emitPeriod = environment.EmissionRate;

            if (emitPeriod > 0.0f)
            {
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];


                    float progress = emitterContext.ElapsedTime += timeInSeconds;
                    // A context that failed its probability roll never emits over time.
                    if (progress < 0)
                    {
                        continue;
                    }

                    // Duration -1 means no end; otherwise a context stops emitting once its clock
                    // passes Duration. Skipped contexts bank no time in EmitCount.
                    if (environment.Duration != -1.0f && !(progress <= environment.Duration))
                    {
                        continue;
                    }

                    // The window is a fraction of the context's LifeTime: 0.2 and 0.5 with
                    // LifeTime 2 allow emission only between 0.4 s and 1.0 s on its clock.
                    if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1)
                    {
                        float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                        float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                        if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                        {
                            continue;
                        }
                    }



                    // EmitCount carries time left from earlier frames. With period 0.01, carry 0
                    // and frame 0.025, progressId is 0.025 and two particles are emitted, with
                    // leftovers 0.015 and 0.005.
                    float progressId = emitterContext.EmitCount + timeInSeconds;

                    while (progressId >= emitPeriod && layer.ParticlesCount < truncateLimit)
                    {
                        progressId -= emitPeriod;


                        // The leftover is how long ago in this frame the particle was born: with
                        // frame 0.025, leftover 0.015 gives delta 0.6, a spawn point 60% back
                        // toward PrevPosition, and the particle is then aged and stepped by 0.015
                        // s.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, progressId * frameRate);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);


                        // If that age already passes the target key frame, later key frames are
                        // taken with no extra time. If none remain, kept is false, the count is
                        // not raised and the next spawn reuses the slot.
                        bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, progressId);
                        while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                            kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                        if (kept)
                        {
                            ref EmitterContext birthItem = ref birthLayer.AddEmitter();

                            // PrevPosition is the spawn point before stepping and Position the
                            // point after, so the pair spans the particle's movement this frame.
                            birthItem.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                            StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, progressId);

                            birthItem.Position = particles[layer.ParticlesCount].RenderPosition;
                            birthItem.Direction = particles[layer.ParticlesCount].Direction;

                            birthItem.Color.R = particles[layer.ParticlesCount].ColorR;
                            birthItem.Color.G = particles[layer.ParticlesCount].ColorG;
                            birthItem.Color.B = particles[layer.ParticlesCount].ColorB;
                            birthItem.Color.A = particles[layer.ParticlesCount].ColorA;
                            birthItem.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                            birthItem.Size.Y = particles[layer.ParticlesCount].RenderSizeY;



                            birthItem.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                            // progressId - timeInSeconds is negative; adding one frame of the same
                            // length gives back progressId, the time the particle has existed so
                            // far.
                            birthItem.EmitCount = progressId - timeInSeconds;
                            birthItem.LifeTime = particles[layer.ParticlesCount].LifeTime;
                            birthItem.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;


                            layer.ParticlesCount++;
                        }
                    }

                    // The loop ends with a full period left only when the layer is full; the
                    // modulo then drops whole periods, so 0.037 with period 0.01 keeps 0.007 and a
                    // full layer builds no backlog.
                    if (progressId >= emitPeriod)
                    {
                        progressId %= emitPeriod;
                    }

                    emitterContext.EmitCount = progressId;
                }
            }
        }
    }


    /// <summary>
    /// Adds time to the particle's clock and returns whether it is still before its target key
    /// frame's start, StartTimePercent times LifeTime; LifeTime 2 and 0.5 keep it true until 1.0 s.
    /// KeyFrameIndex names the target here, since NextKeyFrame has already advanced it.
    /// </summary>
    protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;

        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    /// <summary>
    /// Gravity and wind are multiplied by scale so physics follows the layer's scale.
    /// </summary>
    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
        Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
    }

    /// <summary>
    /// Advances one particle by the given seconds: interpolated properties move by their per-second
    /// deltas, then velocity takes the summed accelerations before position moves with the new
    /// velocity.
    /// </summary>
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
    {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;

        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        particle->RenderSizeX = particle->SizeX;
        particle->SizeY += particle->DeltaSizeY * timeInSeconds;
        particle->RenderSizeY = particle->SizeY;

        particle->Rotate += particle->DeltaRotate * timeInSeconds;
        particle->Frame += timeInSeconds * particle->FrameSpeed;


        Vector2D resultAccel = Vector2D.Zero;


        // Radial acceleration acts along Position, the offset from the emit point, and tangential
        // along its perpendicular (Y, -X); both are skipped at the emit point, where there is no
        // direction to normalize.
        if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
        {
            Vector2D normalizedPosition = Vector2D.Zero;
            Vector2D.Normalize(in particle->Position, out normalizedPosition);
            Vector2D tangentialAccelPositiveVector = new Vector2D(normalizedPosition.Y, -normalizedPosition.X);

            normalizedPosition.X *= particle->RadialAccel;
            normalizedPosition.Y *= particle->RadialAccel;

            tangentialAccelPositiveVector.X *= particle->TangentialAccel;
            tangentialAccelPositiveVector.Y *= particle->TangentialAccel;

            resultAccel.X = normalizedPosition.X + tangentialAccelPositiveVector.X;
            resultAccel.Y = normalizedPosition.Y + tangentialAccelPositiveVector.Y;
        }


        resultAccel.X += context->Gravity.X;
        resultAccel.Y += context->Gravity.Y;

        Vector2D magneticForce = Vector2D.Zero;
        // The magnetic pull grows with the distance from the particle's unblended absolute
        // position to MagneticPoint.
        magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
        magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

        Vector2D.Add(in resultAccel, in magneticForce, out resultAccel);


        Vector2D airResistance = default;
        // Air resistance opposes velocity in proportion to its size.
        airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
        airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

        Vector2D.Add(in resultAccel, in airResistance, out resultAccel);


        particle->Direction.X += resultAccel.X * timeInSeconds;
        particle->Direction.Y += resultAccel.Y * timeInSeconds;

        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        // Wind moves position directly, so it builds no velocity and air resistance does not slow
        // it.
        particle->Position.X += context->Wind.X * timeInSeconds;
        particle->Position.Y += context->Wind.Y * timeInSeconds;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;



        // The blend factor grows with age: multiplier 0.5 at half of LifeTime gives 0.25. Only
        // RenderPosition is blended toward BlendPosition, so Position and the physics stay
        // unaffected.
        float blendProgress = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

        Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendProgress, out particle->RenderPosition);
    }

    /// <summary>
    /// Points the particle at its next key frame and returns false when none is left. The deltas
    /// are chosen so each flagged property reaches the target value plus variance at the target's
    /// start time.
    /// </summary>
    protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
    {
        // At the last key frame, Loopback restarts the particle's clock at key frame 0. The
        // current values are kept and blend toward key frame 1. A particle with no lifetime ends
        // even with Loopback.
        if (particle->KeyFrameIndex >= keyframes.Length - 1)
        {
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
            {
                return false;
            }
            else
            {
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
        }

        ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
        // The flags of the key frame being left, not of the target, decide which properties
        // change.
        ParticlesFlags updateFlags = keyframe.UpdateFlags;

        // Move to next keyframe
        particle->KeyFrameIndex++;

        float deltaTime;
        float a, b;

        ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];

        // The inverse of the seconds left until the target starts: LifeTime 2, StartTimePercent
        // 0.5 and ElapsedTime 0.4 give 1/0.6.
        deltaTime = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

        if ((updateFlags & ParticlesFlags.ColorR) != 0)
        {
            a = 1.0f - random.NextFloat() * 2.0f;
            b = nextKeyframe.Color.R;
            // ColorR 0.2 toward 1.0 with that deltaTime gives about 1.33 per second, reaching 1.0
            // at 1.0 s. A cleared flag gives a zero delta, which holds the value.
            particle->DeltaColorR = (b + nextKeyframe.ColorVariance.R * a - particle->ColorR) * deltaTime;
        }
        else
        {
            particle->DeltaColorR = 0.0f;
        }

        if ((updateFlags & ParticlesFlags.ColorG) != 0)
        {
            a = 1.0f - random.NextFloat() * 2.0f;
            b = nextKeyframe.Color.G;
            particle->DeltaColorG = (b + nextKeyframe.ColorVariance.G * a - particle->ColorG) * deltaTime;
        }
        else
        {
            particle->DeltaColorG = 0.0f;
        }

        if ((updateFlags & ParticlesFlags.ColorB) != 0)
        {
            a = 1.0f - random.NextFloat() * 2.0f;
            b = nextKeyframe.Color.B;
            particle->DeltaColorB = (b + nextKeyframe.ColorVariance.B * a - particle->ColorB) * deltaTime;
        }
        else
        {
            particle->DeltaColorB = 0.0f;
        }

        if ((updateFlags & ParticlesFlags.ColorA) != 0)
        {
            a = 1.0f - random.NextFloat() * 2.0f;
            b = nextKeyframe.Color.A;
            particle->DeltaColorA = (b + nextKeyframe.ColorVariance.A * a - particle->ColorA) * deltaTime;
        }
        else
        {
            particle->DeltaColorA = 0.0f;
        }


        if ((updateFlags & ParticlesFlags.SizeX) != 0)
        {
            a = 1.0f - random.NextFloat() * 2.0f;
            particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * a - particle->SizeX) * deltaTime;
        }
        else
        {
            particle->DeltaSizeX = 0.0f;
        }

        if ((updateFlags & ParticlesFlags.SizeY) != 0)
        {
            a = 1.0f - random.NextFloat() * 2.0f;
            particle->DeltaSizeY = (nextKeyframe.Size.Y + nextKeyframe.SizeVariance.Y * a - particle->SizeY) * deltaTime;
        }
        else
        {
            particle->DeltaSizeY = 0.0f;
        }


        if ((updateFlags & ParticlesFlags.Rotate) != 0)
        {
            a = 1.0f - random.NextFloat() * 2.0f;
            particle->DeltaRotate = (nextKeyframe.Rotate + nextKeyframe.RotateVariance * a - particle->Rotate) * deltaTime;
        }
        else
        {
            particle->DeltaRotate = 0.0f;
        }


        // One random value is drawn whether or not the Frame flag is set; without the flag,
        // FrameSpeed falls back to the emitter's speed plus variance.
        a = 1.0f - random.NextFloat() * 2.0f;
        if ((updateFlags & ParticlesFlags.Frame) != 0)
        {
            particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * a - particle->Frame) * deltaTime;
        }
        else
        {
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * a;
        }

        return true;
    }
}
}
