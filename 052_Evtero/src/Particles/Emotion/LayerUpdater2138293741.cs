/*
 * Advances one particle layer per frame. It ages and moves live particles, spawns new ones from
 * the layer's emitter contexts, and keeps a matching emitter context in the birth layer for each
 * particle so that layer can emit from it. Update drives everything: it reads the layer's raw
 * particle bytes as particle structs, steps particles that are inside a keyframe span, and calls
 * NextKeyFrame when a span ends, removing the particle when no span follows. New particles come
 * first from a burst per context and then from a rate; InitParticle builds each one and
 * NextKeyFrame gives it its first keyframe deltas. A particle at index i pairs with the
 * birth-layer emitter context at index i, so adds and removals are done in pairs.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion;

/// <summary>
/// Particle state is keyframe-relative: color, size and frame move linearly by per-second deltas
/// that NextKeyFrame recomputes at each keyframe boundary, while motion is integrated as an offset
/// from a fixed EmitPosition.
/// </summary>
public class LayerUpdater2138293741 : LayerUpdater
{
    /// <summary>
    /// Update casts layer.ParticlesData to this struct type, so this size and the buffer layout
    /// must match.
    /// </summary>
    public override unsafe int ParticleSize => sizeof(Particle7585864);
    
    /// <summary>
    /// Fills a fresh particle from the emitter settings, keyframe 0 and the parent emitter context.
    /// delta picks the spawn point on the segment the context moved this frame: 0 is its current
    /// Position and 1 is its PrevPosition, so a particle emitted earlier in the frame starts
    /// further back. Each "1 - random * 2" draw turns r into a signed variance factor: r of 0.25
    /// gives 0.5 and r of 0.75 gives -0.5.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
    {
        ref var emitter = ref layer.Emitter;

        var randCoef = 1 - random.NextFloat() * 2;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randCoef;
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0;

        // Example: Position (10,0), PrevPosition (0,0) and delta 0.75 give offset (-7.5,0) and
        // EmitPosition (2.5,0).
        Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var offset);
        Vector2D.Multiply(in offset, delta, out offset);
        Vector2D.Add(in emitterContext.Position, in offset, out particle->EmitPosition);
        // The emitter function supplies a local spawn offset. Variance and the emitter position
        // relative to origin are added to it before the 2x2 transform rotates or scales it into
        // Position, which stays relative to EmitPosition.
        layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var position);
        var randVariance = random.NextFloat();
        position.X += (randVariance * 2 - 1) * emitter.PositionVariance.X;
        position.X += emitter.EmitterPosition.X - origin.X;
        randVariance = random.NextFloat();
        position.Y += (randVariance * 2 - 1) * emitter.PositionVariance.Y;
        position.Y += emitter.EmitterPosition.Y - origin.Y;
        particle->Position.X = transform.A * position.X + transform.B * position.Y;
        particle->Position.Y = transform.C * position.X + transform.D * position.Y;
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        // The launch direction points from the negated DirectionOrigin through the spawn offset.
        // The zero check leaves a zero vector unnormalized, so such a particle gets no launch
        // speed and moves only by inheritance and forces.
        position.X += emitter.DirectionOrigin.X;
        position.Y += emitter.DirectionOrigin.Y;
        if (position.X != 0 || position.Y != 0)
        {
            Vector2D.Normalize(in position, out position);
        }
        // The transform is applied after normalizing, so any scale in it also scales the speed.
        particle->Direction.X = transform.A * position.X + transform.B * position.Y;
        particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

        randCoef = 1 - random.NextFloat() * 2;
        float finalSpeed = emitter.Speed + emitter.SpeedVariance * randCoef;
        particle->Direction.X *= finalSpeed;
        particle->Direction.Y *= finalSpeed;

        randCoef = 1 - random.NextFloat() * 2;
        particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randCoef;

        randCoef = 1 - random.NextFloat() * 2;
        particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randCoef;

        // The context's velocity is added untransformed, after the speed scale.
        particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
        particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

        randCoef = 1 - random.NextFloat() * 2;

        // Each channel is keyframe 0's value blended toward the parent context's value by
        // ColorInheritance, then spread by variance. For example, Color.R 1, context R 0 and
        // inheritance 0.25 give 0.75 before variance.
        particle->ColorR = layer.KeyFrames[0].Color.R;
        particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randCoef;

        randCoef = 1 - random.NextFloat() * 2;

        particle->ColorG = layer.KeyFrames[0].Color.G;
        particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randCoef;

        randCoef = 1 - random.NextFloat() * 2;

        particle->ColorB = layer.KeyFrames[0].Color.B;
        particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randCoef;

        randCoef = 1 - random.NextFloat() * 2;

        particle->ColorA = layer.KeyFrames[0].Color.A;
        particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
        particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randCoef;

        randCoef = 1 - random.NextFloat() * 2;

        // Size uses the same blend with SizeInheritance. RenderSize starts equal to it because
        // turbulence only alters the render copy.
        particle->SizeX = layer.KeyFrames[0].Size.X;
        particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
        particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randCoef;
        particle->RenderSizeX = particle->SizeX;

        randCoef = 1 - random.NextFloat() * 2;

        particle->SizeY = layer.KeyFrames[0].Size.Y;
        particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
        particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randCoef;
        particle->RenderSizeY = particle->SizeY;

        randCoef = 1 - random.NextFloat() * 2;
        // Frame and FrameSpeed are seeded here; NextKeyFrame may replace FrameSpeed right after.
        particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randCoef;

        randCoef = 1 - random.NextFloat() * 2;
        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randCoef;
    }
    /// <summary>
    /// frameTime is in milliseconds. Live particles are updated and their birth-layer contexts
    /// refreshed first, and new particles are emitted after that, so a particle spawned this frame
    /// is not stepped by the first loop.
    /// </summary>
    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
    {
        // fps turns leftover seconds into a fraction of this frame, which InitParticle uses as its
        // delta.
        var deltaSeconds = frameTime * 0.001f;
        var fps = 1 / deltaSeconds;
        layer.ElapsedTime += deltaSeconds;

        fixed (byte* layerParticlesDataPtr = layer.ParticlesData)
        {
            var particles = (Particle7585864*)layerParticlesDataPtr;
            var nextLayer = layer.BirthLayer;

            // One stack context holds gravity and wind already scaled by scale, plus the layer
            // time used for turbulence. Every StepParticle call this frame shares it.
            var physicsEnvContext = stackalloc PhysicsEnvironmentContext[1];
            physicsEnvContext->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvContext);

            for (var i = 0; i < layer.ParticlesCount; i++)
            {
                // Inside its span the particle is stepped. At a boundary it either ends or moves
                // to its next keyframe, and i-- makes the loop process the same slot again.
                if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaSeconds))
                {
                    StepParticle(in layer.PhysicsEnvironment, physicsEnvContext, &particles[i], deltaSeconds);
                }
                else
                {
                    if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        // Removal copies the last particle into slot i and removes the birth-layer
                        // context at the same index with it. The copied particle has not been
                        // handled yet this frame, so the repeat pass processes it.
                        nextLayer.RemoveEmitter(i);
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Undoes the time ProcessLifeTime added, since the repeat pass adds
                        // deltaSeconds again. After a loopback reset the time becomes
                        // -deltaSeconds here and returns to 0 on the repeat.
                        particles[i].ElapsedTime -= deltaSeconds;
                    }
                    i--;
                    continue;
                }

                ref var emitterContext = ref nextLayer.EmitterContexts[i];

                // The birth layer's context tracks this particle. The old position becomes
                // PrevPosition so that layer's InitParticle can interpolate along this frame's
                // movement.
                emitterContext.PrevPosition = emitterContext.Position;

                emitterContext.Position = particles[i].RenderPosition;
                emitterContext.Direction = particles[i].Direction;

                emitterContext.Color.R = particles[i].ColorR;
                emitterContext.Color.G = particles[i].ColorG;
                emitterContext.Color.B = particles[i].ColorB;
                emitterContext.Color.A = particles[i].ColorA;

                emitterContext.Size.X = particles[i].RenderSizeX;
                emitterContext.Size.Y = particles[i].RenderSizeY;
            }

            // Prepare runs once, before any Emit call this frame.
            layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

            var emitterContexts = layer.EmitterContexts;
            // A negative ParticleLimit becomes a large uint and is then clamped to Capacity, like
            // any limit above it.
            var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
            if(particleLimit > layer.Capacity)
            {
                particleLimit = layer.Capacity;
            }

            // Burst pass: each context spends its EmitParticleCount at once, with delta 0.
            // Whatever the limit blocks stays in the count for later frames. These particles get
            // keyframe deltas but are not aged or stepped this frame.
            for (var emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
            {
                ref var emitterContext = ref emitterContexts[emitterIndex];
                while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                {
                    InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);
                    // The return value is not checked here, so the particle is added whatever
                    // NextKeyFrame returns.
                    NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                    ref var nextEmitter = ref nextLayer.AddEmitter();
                    nextEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                    // PrevPosition equals Position, so the child context's first interpolation
                    // adds no offset.
                    nextEmitter.PrevPosition = nextEmitter.Position;
                    nextEmitter.Direction = particles[layer.ParticlesCount].Direction;
                    nextEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                    nextEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                    nextEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                    nextEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                    nextEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                    nextEmitter.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                    // The child starts with the birth layer's InitialParticleCount as its burst.
                    // The probability roll only gates rate emission: float.MinValue keeps
                    // ElapsedTime negative after frame deltas are added, and the burst pass never
                    // checks it.
                    nextEmitter.EmitParticleCount = nextLayer.EmitterEnvironment.InitialParticleCount;
                    nextEmitter.EmitCount = 0;
                    nextEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                    nextEmitter.ElapsedTime = random.NextFloat() <= nextLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                    layer.ParticlesCount++;
                    emitterContext.EmitParticleCount--;
                }
            }

            ref var emitterEnvironment = ref layer.EmitterEnvironment;
            // EmissionRate is seconds per particle: EmitCount accumulates seconds and one particle
            // is emitted per full interval. A rate of zero or below turns rate emission off.
            var emissionRate = emitterEnvironment.EmissionRate;
            if (emissionRate > 0)
            {
                for (var emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref var emitterContext = ref emitterContexts[emitterIndex];

                    var elapsedTime = (emitterContext.ElapsedTime += deltaSeconds);
                    // A context that failed its probability roll never emits over time.
                    if (elapsedTime < 0) continue;
                    // A Duration of -1 means no end; otherwise emission stops once the context's
                    // time passes Duration.
                    if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                    {
                        // The window is a fraction of the context's LifeTime, and the check is
                        // skipped when it is 0 to 1. Outside the window the context's EmitCount is
                        // not advanced, so that time does not build up particles.
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            var emitStartTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var emitEndTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < emitStartTime || emitterContext.ElapsedTime > emitEndTime)
                            {
                                continue;
                            }
                        }

                        // Example: EmitCount 0, deltaSeconds 0.02 and rate 0.005 give four
                        // particles with leftovers 0.015, 0.01, 0.005 and 0, and those leftovers
                        // are their ages. The first gets initTime 0.75 and starts three quarters
                        // of the way back toward PrevPosition.
                        var emitCount = emitterContext.EmitCount + deltaSeconds;
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;
                            var initTime = emitCount * fps;

                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], initTime);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The particle is aged and stepped by the time it already should have
                            // existed. If that time passes a keyframe, the particle moves on to its
                            // next keyframe as a live particle does, and it is not counted only
                            // when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A particle that is not kept leaves ParticlesCount unchanged, so the
                            // next emission overwrites its slot.
                            if (kept)
                            {
                                ref var nextEmitter = ref nextLayer.AddEmitter();
                                // PrevPosition is taken before the catch-up step and Position
                                // after it, so the child context's first segment covers the
                                // particle's movement over its age.
                                nextEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvContext, &particles[layer.ParticlesCount], emitCount);

                                nextEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                                nextEmitter.Direction = particles[layer.ParticlesCount].Direction;
                                nextEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                                nextEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                                nextEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                                nextEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                                nextEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                nextEmitter.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                nextEmitter.EmitParticleCount = nextLayer.EmitterEnvironment.InitialParticleCount;
                                // Chosen so that adding one frame's deltaSeconds gives back the
                                // particle's age, emitCount.
                                nextEmitter.EmitCount = emitCount - deltaSeconds;
                                nextEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                nextEmitter.ElapsedTime = random.NextFloat() <= nextLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }
                        // This holds only when the limit stopped the loop. The backlog is cut to
                        // less than one interval; for example, 0.035 with rate 0.01 becomes 0.005.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Adds time and reports whether the particle is still before the start of its target keyframe,
    /// since NextKeyFrame has already advanced KeyFrameIndex. For example, LifeTime 2 and a target
    /// start of 0.5 stay true until ElapsedTime reaches 1.
    /// </summary>
    protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;

        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }
    /// <summary>
    /// Gravity and wind are multiplied by scale once per frame. The magnetic, blend, bezier and
    /// turbulence settings in StepParticle are used unscaled.
    /// </summary>
    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
        Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
    }
    /// <summary>
    /// Integrates one particle over timeInSeconds. Velocity is updated from the forces before
    /// position uses it, and wind moves position directly without changing velocity.
    /// </summary>
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
    {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;

        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        particle->RenderSizeX = particle->SizeX;
        particle->SizeY += particle->DeltaSizeY * timeInSeconds;
        particle->RenderSizeY = particle->SizeY;

        particle->Frame += timeInSeconds * particle->FrameSpeed;

        // Radial acceleration pushes along the offset from EmitPosition, and tangential
        // acceleration along that offset turned a quarter turn to (y, -x). At the emit point both
        // are skipped because the offset has no direction.
        var force = Vector2D.Zero;
		if (particle->Position.X != 0 || particle->Position.Y != 0)
		{
			Vector2D.Normalize(in particle->Position, out var direction);
            var tan = new Vector2D(direction.Y, -direction.X);

            direction.X *= particle->RadialAccel;
            direction.Y *= particle->RadialAccel;
            tan.X *= particle->TangentialAccel;
            tan.Y *= particle->TangentialAccel;

            force.X = direction.X + tan.X;
            force.Y = direction.Y + tan.Y;
        }
        force.X += context->Gravity.X;
        force.Y += context->Gravity.Y;

        // The magnetic pull grows with the distance from the particle's absolute position to
        // MagneticPoint and is scaled by MagneticForce.
        Vector2D.Subtract(in physicsEnvironment.MagneticPoint, in particle->EmitPosition, out var deltaMagnetic);
        Vector2D.Subtract(in deltaMagnetic, in particle->Position, out deltaMagnetic);
        Vector2D.Multiply(in deltaMagnetic, physicsEnvironment.MagneticForce, out deltaMagnetic);
        Vector2D.Add(in force, in deltaMagnetic, out force);

        // Drag is proportional to velocity and opposes it.
        var airResistance = new Vector2D(-particle->Direction.X * physicsEnvironment.AirResistance, -particle->Direction.Y * physicsEnvironment.AirResistance);
        Vector2D.Add(in force, in airResistance, out force);

        particle->Direction.X += force.X * timeInSeconds;
        particle->Direction.Y += force.Y * timeInSeconds;

        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        particle->Position.X += context->Wind.X * timeInSeconds;
		particle->Position.Y += context->Wind.Y * timeInSeconds;
        
        // RenderPosition is rebuilt from EmitPosition and Position each step, so the blend, bezier
        // and turbulence offsets below affect only what is drawn and never build up in Position.
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        // The blend and the bezier both use the life fraction ElapsedTime / LifeTime; the blend
        // weight is also scaled by BlendAlphaMultiplier.
        var blendLocal = (float)(particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
        Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendLocal, out particle->RenderPosition);

        var bezierTime = (float)(particle->ElapsedTime / particle->LifeTime);
        Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, bezierTime, out var bezier);
        Vector2D.Add(in particle->RenderPosition, in bezier, out particle->RenderPosition);

        // Turbulence map coordinates drift with layer time by TurbulenceEvolution, are truncated
        // to ints, and are folded so the map tiles as mirror images, with odd tiles flipped.
        // Example with width 64: 70 gives tile 1 and remainder 6, which is mirrored to 57.
        var coordX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
        var coordY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
        coordX = coordX < 0 ? -coordX : coordX;
        coordY = coordY < 0 ? -coordY : coordY;
        var ix = coordX / physicsEnvironment.TurbulenceMapImageSize.Width;
        var iy = coordY / physicsEnvironment.TurbulenceMapImageSize.Height;
        coordX = coordX - ix * physicsEnvironment.TurbulenceMapImageSize.Width;
        coordY = coordY - iy * physicsEnvironment.TurbulenceMapImageSize.Height;
        coordX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (coordX << 1)) * (ix & 1);
        coordY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (coordY << 1)) * (iy & 1);

        // Turbulence ramps in linearly over TurbulenceFadeInTime seconds of particle age and then
        // stays at full strength.
        var turbulenceFadeIn = (float)(particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime);
        if (turbulenceFadeIn > 1) turbulenceFadeIn = 1;

        // X is read at (coordX, coordY) and Y at the vertically flipped row, so one single-byte
        // map supplies both axes.
        var turbulenceData = (byte*)physicsEnvironment.TurbulenceMapImage;
        var resultVector = new Vector2D(turbulenceData[coordX + coordY * physicsEnvironment.TurbulenceMapImageSize.Width], turbulenceData[coordX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - coordY) * physicsEnvironment.TurbulenceMapImageSize.Width]);

        // Bytes map to -1..1: 0 gives -1 and 255 gives 1.
        Vector2D.Multiply(in resultVector, 2.0f / byte.MaxValue, out resultVector);
        Vector2D.Subtract(in resultVector, 1, out resultVector);
        Vector2D.Multiply(in resultVector, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeIn, out var turbulenceOffset);
        Vector2D.Add(in particle->RenderPosition, in turbulenceOffset, out particle->RenderPosition);

        // Turbulence also jitters the render size, clamped at zero; SizeX and SizeY are left
        // unchanged.
        var turbulenceSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeIn;
        particle->RenderSizeX += resultVector.X * turbulenceSize;
        if (particle->RenderSizeX < 0)
        {
            particle->RenderSizeX = 0;
        }
        particle->RenderSizeY += resultVector.Y * turbulenceSize;
        if (particle->RenderSizeY < 0)
        {
            particle->RenderSizeY = 0;
        }
    }
    /// <summary>
    /// Moves a particle from its current keyframe toward the next one and sets per-second deltas so
    /// each flagged value reaches the next keyframe's value plus fresh variance exactly at its
    /// start time. Returns false, leaving the particle unchanged, when it is at the last keyframe
    /// and cannot loop.
    /// </summary>
    protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
    {
        if (particle->KeyFrameIndex >= keyframes.Length - 1)
        {
            // Looping needs Loopback, at least two keyframes and a positive LifeTime. It restarts
            // at keyframe 0 with ElapsedTime 0 but keeps the current values, which then
            // interpolate toward keyframe 1.
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
            {
                return false;
            }

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
        }

        ref var keyframe = ref keyframes[particle->KeyFrameIndex];
        // The flags come from the keyframe being left, so they choose which values change over the
        // span that starts here.
        var updateFlags = keyframe.UpdateFlags;
        particle->KeyFrameIndex++;

        float timeDelta;
        float randCoef;

        ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];

        // The inverse of the seconds left until the next keyframe starts. Example: ColorA 1
        // heading to 0, LifeTime 2, next start 0.5 and ElapsedTime 0 give timeDelta 1 and
        // DeltaColorA of -1 per second.
        timeDelta = 1 / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
        if ((updateFlags & ParticlesFlags.ColorR) != 0)
        {
            randCoef = 1 - random.NextFloat() * 2;
            var value = nextKeyframe.Color.R;
            particle->DeltaColorR = (value + nextKeyframe.ColorVariance.R * randCoef - particle->ColorR) * timeDelta;
        }
        else
        {
            // A value whose flag is not set holds steady over the span.
            particle->DeltaColorR = 0;
        }
        if ((updateFlags & ParticlesFlags.ColorG) != 0)
        {
            randCoef = 1 - random.NextFloat() * 2;
            var value = nextKeyframe.Color.G;
            particle->DeltaColorG = (value + nextKeyframe.ColorVariance.G * randCoef - particle->ColorG) * timeDelta;
        }
        else
        {
            particle->DeltaColorG = 0;
        }
        if ((updateFlags & ParticlesFlags.ColorB) != 0)
        {
            randCoef = 1 - random.NextFloat() * 2;
            var value = nextKeyframe.Color.B;
            particle->DeltaColorB = (value + nextKeyframe.ColorVariance.B * randCoef - particle->ColorB) * timeDelta;
        }
        else
        {
            particle->DeltaColorB = 0;
        }
        if ((updateFlags & ParticlesFlags.ColorA) != 0)
        {
            randCoef = 1 - random.NextFloat() * 2;
            var value = nextKeyframe.Color.A;
            particle->DeltaColorA = (value + nextKeyframe.ColorVariance.A * randCoef - particle->ColorA) * timeDelta;
        }
        else
        {
            particle->DeltaColorA = 0;
        }
        if ((updateFlags & ParticlesFlags.SizeX) != 0)
        {
            randCoef = 1 - random.NextFloat() * 2;
            particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * randCoef - particle->SizeX) * timeDelta;
        }
        else
        {
            particle->DeltaSizeX = 0;
        }
        if ((updateFlags & ParticlesFlags.SizeY) != 0)
        {
            randCoef = 1 - random.NextFloat() * 2;
            particle->DeltaSizeY = (nextKeyframe.Size.Y + nextKeyframe.SizeVariance.Y * randCoef - particle->SizeY) * timeDelta;
        }
        else
        {
            particle->DeltaSizeY = 0;
        }
        // This draw happens whether or not the Frame flag is set. With the flag, FrameSpeed heads
        // toward the next frame value; without it, FrameSpeed is re-rolled from the emitter's
        // frame speed settings.
        randCoef = 1 - random.NextFloat() * 2;
        if ((updateFlags & ParticlesFlags.Frame) != 0)
        {
            particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * randCoef - particle->Frame) * timeDelta;
        }
        else
        {
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randCoef;
        }
        return true;
    }
}
