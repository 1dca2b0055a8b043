/*
 * Advances one particle layer by a frame. First it ages every live particle and steps its physics
 * while it stays inside its current keyframe span. When a span ends, the particle either moves to
 * its next keyframe or is removed. Then it spawns particles, first from counts queued on each
 * emitter context and then by rate, using a time accumulator per context. Particles are raw
 * structs packed in the layer's byte buffer, with live ones in the first ParticlesCount slots.
 * InitParticle sets starting values, NextKeyFrame turns keyframe targets into per-second deltas,
 * and StepParticle integrates them.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion;

public class LayerUpdater2119419372 : LayerUpdater
{
    /// <summary>
    /// Byte size of one particle struct; Update reinterprets layer.ParticlesData as a contiguous
    /// array of this struct.
    /// </summary>
    public override unsafe int ParticleSize => sizeof(Particle5488712);

    /// <summary>
    /// Fills a fresh slot from emitter base values plus random variance, keyframe 0 values and what
    /// the emitter context passes on. It leaves all Delta fields unset, so NextKeyFrame must
    /// follow. delta places the emit point between the context's current and previous positions:
    /// Update passes 0 for queued bursts and leftover time over frame time for rate emission.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
    {
        Vector2D randomnumbers;
        float randomnumber;
        ref Emitter emitter = ref layer.Emitter;

        // 1 - 2r turns a random r into a signed factor, so each value becomes base plus or minus
        // variance; e.g. LifeTime 2, variance 0.5, r 0.25 gives 2 + 0.5 * 0.5 = 2.25.
        randomnumber = 1f - random.NextFloat() * 2;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomnumber;
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0f;

        // Moves back along the path the context travelled this frame; e.g. Position (10,0),
        // PrevPosition (0,0), delta 0.3 gives EmitPosition (7,0), spreading one frame's particles
        // along the motion.
        Vector2D offset = emitterContext.PrevPosition - emitterContext.Position;
        offset *= delta;
        particle->EmitPosition = emitterContext.Position + offset;

        Vector2D position;
        // The emitter function writes a shape-relative offset; variance and the emitter offset
        // minus origin are added in local space before the transform.
        layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

        randomnumbers.X = random.NextFloat();
        position.X += (randomnumbers.X * 2 - 1) * emitter.PositionVariance.X;
        position.X += emitter.EmitterPosition.X - origin.X;
        randomnumbers.Y = random.NextFloat();
        position.Y += (randomnumbers.Y * 2 - 1) * emitter.PositionVariance.Y;
        position.Y += emitter.EmitterPosition.Y - origin.Y;

        // Only the 2x2 part of the transform is applied: translation lives in EmitPosition, and
        // Position stays relative to it, which the radial and tangential acceleration in
        // StepParticle rely on.
        particle->Position.X = transform.A * position.X + transform.B * position.Y;
        particle->Position.Y = transform.C * position.X + transform.D * position.Y;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        // Direction comes from the untransformed offset shifted by DirectionOrigin, so particles
        // fly away from that point.
        position.X += emitter.DirectionOrigin.X;
        position.Y += emitter.DirectionOrigin.Y;

        // A zero vector is left unnormalized, so the particle gets no speed from Speed and moves
        // only by inherited velocity and forces.
        if (position.X != 0 || position.Y != 0)
            Vector2D.Normalize(in position, out position);

        particle->Direction.X = transform.A * position.X + transform.B * position.Y;
        particle->Direction.Y = transform.C * position.X + transform.D * position.Y;
        randomnumber = 1f - random.NextFloat() * 2;
        var speed = emitter.Speed + emitter.SpeedVariance * randomnumber;

        particle->Direction.X *= speed;
        particle->Direction.Y *= speed;
        randomnumber = 1f - random.NextFloat() * 2;
        particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomnumber;
        randomnumber = 1f - random.NextFloat() * 2;
        particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomnumber;
        // Added after the speed scaling, so inherited context velocity is not scaled by Speed.
        particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
        particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

        //Простые инитиализаторы
        randomnumber = 1f - random.NextFloat() * 2;
        // Each channel blends keyframe 0 with the context color by ColorInheritance, then adds
        // variance; e.g. keyframe R 1, context R 0, inheritance 0.25 gives 0.75 before variance.
        particle->ColorR = layer.KeyFrames[0].Color.R;
        particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomnumber;
        randomnumber = 1f - random.NextFloat() * 2;
        particle->ColorG = layer.KeyFrames[0].Color.G;
        particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomnumber;
        randomnumber = 1f - random.NextFloat() * 2;
        particle->ColorB = layer.KeyFrames[0].Color.B;
        particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomnumber;
        randomnumber = 1f - random.NextFloat() * 2;
        particle->ColorA = layer.KeyFrames[0].Color.A;
        particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
        particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomnumber;

        randomnumber = 1f - random.NextFloat() * 2;
        particle->SizeX = layer.KeyFrames[0].Size.X;
        particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
        particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomnumber;
        particle->RenderSizeX = particle->SizeX;
        randomnumber = 1f - random.NextFloat() * 2;
        particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomnumber;
        randomnumber = 1f - random.NextFloat() * 2;
        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomnumber;
    }

    public override unsafe void Update(Layer layer,
        XorshiftRandom random,
        in Vector2D origin,
        in Matrix2D transform,
        in Vector2D scale,
        float frameTime)
    {
        // frameTime is in milliseconds; e.g. 16 becomes 0.016 s and invDeltaTime 62.5.
        float deltaTime = frameTime * 0.001f;
        float invDeltaTime = 1f / deltaTime;

        layer.ElapsedTime += deltaTime;

        // The buffer is pinned so particle pointers stay valid for the whole update.
        fixed (byte* bpParticles = layer.ParticlesData)
        {
            Particle5488712* particles = (Particle5488712*)bpParticles;
            // One context on the stack, passed by pointer, holding this frame's scale-adjusted
            // gravity and wind.
            PhysicsEnvironmentContext* physicsEnvironmentContext =
                stackalloc PhysicsEnvironmentContext[1];

            physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

            for (int i = 0; i < layer.ParticlesCount; i++)
            {
                // Still before the next keyframe's start time, so only physics runs.
                if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime))
                {
                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], deltaTime);
                }
                else
                {
                    // The particle has reached its keyframe boundary; false means it ends, and the
                    // last live particle is copied into its slot, so order is not kept.
                    if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // ProcessLifeTime will add deltaTime again on the retry, so it is taken
                        // back here to avoid aging twice.
                        particles[i].ElapsedTime -= deltaTime;
                    }

                    // Reruns the same slot, either for the particle moved in from the end, which
                    // has not yet been processed this frame, or for the same particle in its new
                    // keyframe span.
                    i--;
                }
            }

            // Called once before any Emit in this frame.
            layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

            EmitterContext[] emitterContexts = layer.EmitterContexts;

            // Clamped to Capacity, so writes at particles[ParticlesCount] stay inside the buffer.
            uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

            if (particleLimit > layer.Capacity)
                particleLimit = (uint)layer.Capacity;

            for (int i = 0; i < layer.EmittersCount; i++)
            {
                ref EmitterContext emitterContext = ref emitterContexts[i];

                // Queued burst particles are placed at the current position and are not aged; a
                // count left when the limit is hit stays queued for later frames.
                while (emitterContext.EmitParticleCount > 0 &&
                    layer.ParticlesCount < particleLimit)
                {
                    InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);
                    // Sets deltas toward keyframe 1 and advances KeyFrameIndex before the particle
                    // is counted.
                    NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                    layer.ParticlesCount++;
                    emitterContext.EmitParticleCount--;
                }
            }

            ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
            float emissionRate = emitterEnvironment.EmissionRate;

            if (emissionRate > 0)
            {
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    emitterContext.ElapsedTime += deltaTime;
                    // A context that failed its probability roll never emits over time.
                    if (emitterContext.ElapsedTime < 0) continue;

                    // Duration -1 means the context emits for as long as it exists.
                    if (emitterEnvironment.Duration == -1f ||
                        emitterContext.ElapsedTime <= emitterEnvironment.Duration)
                    {
                        #region Particle emittering

                        float emitTime;

                        // The window check only runs when it differs from the full 0 to 1 range;
                        // e.g. LifeTime 4, start 0.25, end 0.5 emits only between 1 and 2 seconds.
                        if (emitterEnvironment.StartEmitTimePercent != 0 ||
                            emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            float minTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float maxTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < minTime ||
                                emitterContext.ElapsedTime > maxTime)
                                continue;
                        }

                        // EmissionRate is seconds per particle and EmitCount carries leftover
                        // seconds; e.g. rate 0.01, EmitCount 0.004, delta 0.016 gives 0.02, so two
                        // particles are emitted, with leftovers 0.01 and 0.
                        emitTime = emitterContext.EmitCount + deltaTime;

                        while (emitTime >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitTime -= emissionRate;
                            // The leftover is how long ago this particle was due, so it is used
                            // both to place it along the path (0.01 / 0.016 = 0.625) and to age
                            // it.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitTime * invDeltaTime);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitTime);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Brings the new particle forward by its leftover time so it
                                // matches particles emitted earlier in the frame.
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitTime);
                                layer.ParticlesCount++;
                            }
                        }

                        // When the limit stops the loop, the backlog is cut to under one interval
                        // so it does not come out as a burst later.
                        if (emitTime >= emissionRate)
                            emitTime %= emissionRate;

                        emitterContext.EmitCount = emitTime;
                        #endregion
                    }
                }
            }
        }
    }

    /// <summary>
    /// KeyFrameIndex points to the keyframe being blended toward; returns true while the age is
    /// before its start, e.g. LifeTime 2 and StartTimePercent 0.5 stay true until 1 second.
    /// </summary>
    protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;
        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
        // Gravity and wind are scaled per component by the layer scale, once per frame.
        Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
    }

    /// <summary>
    /// Applies the per-second deltas linearly, then updates velocity from forces before updating
    /// position from the new velocity.
    /// </summary>
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
    {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;
        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        particle->RenderSizeX = particle->SizeX;
        particle->Frame += timeInSeconds * particle->FrameSpeed;

        Vector2D newAccel = Vector2D.Zero, intermediate, attraction, drag, radialNormal;
        float timeFactor, cubicFactor;

        // Radial and tangential acceleration need a direction from the emit point, so a particle
        // exactly on it gets neither.
        if (particle->Position.X != 0 || particle->Position.Y != 0)
        {
            Vector2D.Normalize(in particle->Position, out radialNormal);

            // The radial direction rotated by 90 degrees.
            Vector2D tangentialNormal = new Vector2D(radialNormal.Y, -radialNormal.X);

            radialNormal.X *= particle->RadialAccel;
            radialNormal.Y *= particle->RadialAccel;

            tangentialNormal.X *= particle->TangentialAccel;
            tangentialNormal.Y *= particle->TangentialAccel;

            newAccel.X = radialNormal.X + tangentialNormal.X;
            newAccel.Y = radialNormal.Y + tangentialNormal.Y;
        }

        newAccel.X += context->Gravity.X;
        newAccel.Y += context->Gravity.Y;

        // The pull grows linearly with distance from the absolute position EmitPosition + Position
        // to MagneticPoint.
        attraction.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
        attraction.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

        Vector2D.Add(in newAccel, in attraction, out newAccel);

        // Drag is proportional to velocity and opposes it.
        drag.X = -particle->Direction.X * physicsEnvironment.AirResistance;
        drag.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

        Vector2D.Add(in newAccel, in drag, out newAccel);

        particle->Direction.X += newAccel.X * timeInSeconds;
        particle->Direction.Y += newAccel.Y * timeInSeconds;

        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        // Wind shifts position directly and does not build up in Direction.
        particle->Position.X += context->Wind.X * timeInSeconds;
        particle->Position.Y += context->Wind.Y * timeInSeconds;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        #region blend and move
        // RenderPosition is rebuilt from Position each step, so the blend does not accumulate;
        // e.g. age 1 of 2 with multiplier 0.5 moves it 25% of the way to BlendPosition.
        timeFactor = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
        Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, timeFactor, out particle->RenderPosition);

        // A Bezier curve offset by lifetime fraction is added on top of the blended position.
        cubicFactor = (particle->ElapsedTime / particle->LifeTime);
        Vector2D.CubicBezierInterpolation(
            in physicsEnvironment.StartPoint,
            in physicsEnvironment.CPoint1,
            in physicsEnvironment.CPoint2,
            in physicsEnvironment.EndPoint,
            cubicFactor,
            out intermediate);

        Vector2D.Add(in particle->RenderPosition, in intermediate, out particle->RenderPosition);
        #endregion
    }
    /// <summary>
    /// Sets per-second rates that take each flagged channel from its current value to the next
    /// keyframe's value plus variance by that keyframe's start time. Returns false when the
    /// particle should be removed.
    /// </summary>
    protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
    {
        // At the last keyframe there is no next one to blend towards; without loopback, or with no
        // lifetime, the particle ends here, with loopback it restarts from keyframe 0 with its age
        // reset.
        if (particle->KeyFrameIndex >= keyframes.Length - 1)
        {
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
            {
                return false;
            }

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
        }

        // Flags come from the keyframe being left, read before the index moves on.
        ref KeyFrame2 currentKeyframe = ref keyframes[particle->KeyFrameIndex];
        ParticlesFlags flags = currentKeyframe.UpdateFlags;
        particle->KeyFrameIndex++;

        float timeDelta;
        float randomNumber;
        float currentKeyframeValue;

        ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];
        // Inverse of the seconds left until the next keyframe; e.g. ColorA 1, target 0, start 0.5
        // of LifeTime 2 at age 0 gives 1, so DeltaColorA is -1 per second.
        timeDelta = 1 / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
        //COLOR R         
        if ((flags & ParticlesFlags.ColorR) != 0)
        {
            randomNumber = 1f - random.NextFloat() * 2f;
            currentKeyframeValue = nextKeyframe.Color.R;
            particle->DeltaColorR = (currentKeyframeValue + nextKeyframe.ColorVariance.R * randomNumber - particle->ColorR) * timeDelta;
        }
        else
        {
            particle->DeltaColorR = 0;
        }

        //COLOR G
        if ((flags & ParticlesFlags.ColorG) != 0)
        {
            randomNumber = 1f - random.NextFloat() * 2f;
            currentKeyframeValue = nextKeyframe.Color.G;
            particle->DeltaColorG = (currentKeyframeValue + nextKeyframe.ColorVariance.G * randomNumber - particle->ColorG) * timeDelta;
        }
        else
        {
            particle->DeltaColorG = 0;
        }

        //COLOR B
        if ((flags & ParticlesFlags.ColorB) != 0)
        {
            randomNumber = 1f - random.NextFloat() * 2f;
            currentKeyframeValue = nextKeyframe.Color.B;
            particle->DeltaColorB = (currentKeyframeValue + nextKeyframe.ColorVariance.B * randomNumber - particle->ColorB) * timeDelta;
        }
        else
        {
            particle->DeltaColorB = 0;
        }

        //COLOR A
        if ((flags & ParticlesFlags.ColorA) != 0)
        {
            randomNumber = 1f - random.NextFloat() * 2f;
            currentKeyframeValue = nextKeyframe.Color.A;
            particle->DeltaColorA = (currentKeyframeValue + nextKeyframe.ColorVariance.A * randomNumber - particle->ColorA) * timeDelta;
        }
        else
        {
            particle->DeltaColorA = 0;
        }

        //SIZE X
        if ((flags & ParticlesFlags.SizeX) != 0)
        {
            randomNumber = 1f - random.NextFloat() * 2f;
            particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * randomNumber - particle->SizeX) * timeDelta;

        }
        else
        {
            particle->DeltaSizeX = 0;
        }

        // Drawn whether or not the Frame flag is set, and shared by both branches below.
        randomNumber = 1f - random.NextFloat() * 2f;
        //FRAME
        if ((flags & ParticlesFlags.Frame) != 0)
        {
            particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * randomNumber - particle->Frame) * timeDelta;
        }
        else
        {
            // Without the Frame flag, the frame speed is drawn again from the emitter's base and
            // variance.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomNumber;
        }

        return true;
    }
}
