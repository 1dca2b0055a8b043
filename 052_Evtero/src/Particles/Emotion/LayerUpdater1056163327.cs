/*
 * Advances one layer of particles by one frame and spawns new ones. Particles are fixed-size
 * records in the layer's byte buffer. Update turns the millisecond frame time into seconds, then
 * ages and integrates each live particle. At a keyframe boundary it moves the particle to its next
 * keyframe, or removes it and opens a death-layer emitter context where it ended. Each live
 * particle mirrors its state into the birth-layer emitter context at its own index, so those
 * contexts must stay index-aligned with the particle slots. Emitter contexts then release their
 * pending burst and emit at a timed rate, each new particle getting its own birth-layer context.
 */
namespace Evtero.Particles.Emotion;

using Evtero.Utils;
using System;

public class LayerUpdater1056163327 : LayerUpdater {
    /// <summary>
    /// Byte stride used when Update reinterprets the layer's ParticlesData buffer as an array of
    /// these records.
    /// </summary>
    public override unsafe int ParticleSize => sizeof( Particle15974472 );

    /// <summary>
    /// Seeds every field of a new particle from the emitter settings, the first keyframe and the
    /// spawning context. delta places the emit base between the context's Position (0) and
    /// PrevPosition (1). For example, a context that moved from (0,0) to (8,0) with delta 0.25
    /// gives offset (0-8)*0.25 = -2, so EmitPosition is (6,0). It reads KeyFrames[0] and one
    /// ColorMaskImage pixel, so both must exist.
    /// </summary>
    protected unsafe void InitParticle( XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta ) {
        Vector2D emitPosition, emitTransformed;
        ref var emitter = ref layer.Emitter;
        // Maps a random draw x to 1 - 2x, a spread factor centred on zero. With LifeTime 2,
        // variance 0.5 and a draw of 0.25, f = 0.5 and the lifetime becomes 2.25.
        var f = 1f - random.NextFloat() * 2f;

        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * f;
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0f;

        Vector2D offset = default;
        Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out offset );
        Vector2D.Multiply( in offset, delta, out offset );
        Vector2D.Add( in emitterContext.Position, in offset, out particle->EmitPosition );

        // The emitter function supplies a shape-local start offset, to which the random box offset
        // and the emitter position are added.
        layer.EmitterFunction.Emit( random, layer.EmitterFunctionParameters, out emitPosition );

        // The raw X and Y draws are kept in emitTransformed because they also choose the
        // colour-mask pixel further down. Position and mask colour therefore come from the same
        // random point. A draw of 0.75 with PositionVariance.X 10 adds +5.
        emitTransformed.X = random.NextFloat();
        emitPosition.X += ( emitTransformed.X * 2f - 1f ) * emitter.PositionVariance.X;
        // Expresses the offset relative to origin before the 2x2 transform is applied.
        emitPosition.X += emitter.EmitterPosition.X - origin.X;

        emitTransformed.Y = random.NextFloat();
        emitPosition.Y += ( emitTransformed.Y * 2f - 1f ) * emitter.PositionVariance.Y;
        emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

        // Applies only the linear part of the matrix (A, B, C, D), with no translation. Position
        // is therefore a local offset from EmitPosition, and RenderPosition is their sum.
        particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
        particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        f = 1f - random.NextFloat() * 2f;
        // The angle is in degrees. The unit direction is rotated by the same matrix as the
        // position, so emission follows the layer's transform.
        MathHelper.CosSin( MathHelper.ToRadians( emitter.Angle + emitter.AngleVariance * f ), out var cos, out var sin );
        particle->Direction.X = transform.A * cos + transform.B * sin;
        particle->Direction.Y = transform.C * cos + transform.D * sin;

        f = 1f - random.NextFloat() * 2f;
        var speed = emitter.Speed + emitter.SpeedVariance * f;
        // Speed is applied before the inherited velocity is added, so SpeedInheritance is not
        // scaled by the random speed.
        particle->Direction.X *= speed;
        particle->Direction.Y *= speed;

        f = 1f - random.NextFloat() * 2f;
        particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * f;

        f = 1f - random.NextFloat() * 2f;
        particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * f;

        particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
        particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

        // Truncates the draw onto a pixel column and row. With Width 5 and a draw of 0.5, the
        // column is (int)(0.5*4) = 2, and a draw of 1 would reach the last column, 4.
        var colorMaskImageX = (int)( emitTransformed.X * ( emitter.ColorMaskImageSize.Width - 1 ) );
        var colorMaskImageY = (int)( emitTransformed.Y * ( emitter.ColorMaskImageSize.Height - 1 ) );
        // The mask is treated as row-major 32-bit ARGB pixels with a row stride of Width pixels.
        var colorMaskImage = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
        colorMaskImage += colorMaskImageX + colorMaskImageY * emitter.ColorMaskImageSize.Width;
        var colorMask = default( Color );
        colorMask.Argb = *colorMaskImage;
        // Brings each byte channel into the 0..1 range, so 255 becomes 1 and 0 stays 0.
        var colorMaskF = new ColorF();
        colorMaskF.R = colorMask.R * ( 1f / 255f );
        colorMaskF.G = colorMask.G * ( 1f / 255f );
        colorMaskF.B = colorMask.B * ( 1f / 255f );
        colorMaskF.A = colorMask.A * ( 1f / 255f );

        f = 1f - random.NextFloat() * 2f;
        // Each channel is the keyframe colour times the mask, blended toward the context colour by
        // ColorInheritance, plus variance. For example, R 1, mask 0.5, inheritance 0.25 and
        // context R 0.8 give 0.5*0.75 + 0.8*0.25 = 0.575 before variance. The mask is stored so
        // that NextKeyFrame applies it to later keyframe targets as well.
        particle->ColorR = layer.KeyFrames[0].Color.R;
        particle->ColorMaskR = colorMaskF.R;
        particle->ColorR *= colorMaskF.R;
        particle->ColorR = particle->ColorR * ( 1f - emitter.ColorInheritance )
            + emitterContext.Color.R * emitter.ColorInheritance;
        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * f;

        f = 1f - random.NextFloat() * 2f;
        particle->ColorG = layer.KeyFrames[0].Color.G;
        particle->ColorMaskG = colorMaskF.G;
        particle->ColorG *= colorMaskF.G;
        particle->ColorG = particle->ColorG * ( 1f - emitter.ColorInheritance )
            + emitterContext.Color.G * emitter.ColorInheritance;
        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * f;

        f = 1f - random.NextFloat() * 2f;
        particle->ColorB = layer.KeyFrames[0].Color.B;
        particle->ColorMaskB = colorMaskF.B;
        particle->ColorB *= colorMaskF.B;
        particle->ColorB = particle->ColorB * ( 1f - emitter.ColorInheritance )
            + emitterContext.Color.B * emitter.ColorInheritance;
        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * f;

        f = 1f - random.NextFloat() * 2f;
        particle->ColorA = layer.KeyFrames[0].Color.A;
        particle->ColorMaskA = colorMaskF.A;
        particle->ColorA *= colorMaskF.A;
        particle->ColorA = particle->ColorA * ( 1f - emitter.ColorInheritance )
            + emitterContext.Color.A * emitter.ColorInheritance;
        particle->ColorA += layer.KeyFrames[0].ColorVariance.A * f;

        f = 1f - random.NextFloat() * 2f;
        // Size follows the same inheritance blend as colour, but without a mask. RenderSize starts
        // equal to size and StepParticle keeps them in step.
        particle->SizeX = layer.KeyFrames[0].Size.X;
        particle->SizeX = particle->SizeX * ( 1f - emitter.SizeInheritance )
            + emitterContext.Size.X * emitter.SizeInheritance;
        particle->SizeX += layer.KeyFrames[0].SizeVariance.X * f;
        particle->RenderSizeX = particle->SizeX;

        f = 1f - random.NextFloat() * 2f;
        particle->SizeY = layer.KeyFrames[0].Size.Y;
        particle->SizeY = particle->SizeY * ( 1f - emitter.SizeInheritance )
            + emitterContext.Size.Y * emitter.SizeInheritance;
        particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * f;
        particle->RenderSizeY = particle->SizeY;

        f = 1f - random.NextFloat() * 2f;
        particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * f;

        f = 1f - random.NextFloat() * 2f;
        // Starting frame speed. NextKeyFrame overwrites it when it sets up the first segment.
        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * f;
    }

    /// <summary>
    /// frameTime is in milliseconds, so 16 becomes 0.016 s. invFrameTimeLooping converts leftover
    /// seconds into a fraction of the frame for InitParticle's delta.
    /// </summary>
    public override unsafe void Update( Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime ) {
        var fFrameTime = frameTime * 0.001f;
        var invFrameTimeLooping = 1f / fFrameTime;

        layer.ElapsedTime += fFrameTime;

        // Pinning the buffer keeps every particle pointer valid for the rest of the update.
        fixed ( byte* layerParticlesData_ptr = layer.ParticlesData ) {
            var layerParticlesData = (Particle15974472*)layerParticlesData_ptr;

            var layerBirthLayer = layer.BirthLayer;
            var layerDeathLayer = layer.DeathLayer;

            // Gravity and wind are scaled once per frame into this stack context and then shared
            // by every StepParticle call.
            var physicsEnvContext = stackalloc PhysicsEnvironmentContext[1];
            physicsEnvContext->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters( layer.PhysicsEnvironment, scale, physicsEnvContext );

            for ( var particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++ ) {
                // True while the particle is still before its next keyframe's start time after
                // this frame's time is added.
                if ( ProcessLifeTime( &layerParticlesData[particleIndex], layer.KeyFrames, fFrameTime ) ) {
                    StepParticle( layer.PhysicsEnvironment, physicsEnvContext, &layerParticlesData[particleIndex], fFrameTime );
                }
                else {
                    var newKeyFrameResult = NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &layerParticlesData[particleIndex] );

                    if ( !newKeyFrameResult ) {
                        // The birth-layer context at this index belongs to the dying particle,
                        // because contexts are addressed by particle index below.
                        layerBirthLayer.RemoveEmitter( particleIndex );

                        ref var deathEmitterContext = ref layerDeathLayer.AddEmitter();
                        deathEmitterContext.Position = layerParticlesData[particleIndex].RenderPosition;
                        deathEmitterContext.PrevPosition = deathEmitterContext.Position;
                        deathEmitterContext.Direction = layerParticlesData[particleIndex].Direction;
                        deathEmitterContext.Color.R = layerParticlesData[particleIndex].ColorR;
                        deathEmitterContext.Color.G = layerParticlesData[particleIndex].ColorG;
                        deathEmitterContext.Color.B = layerParticlesData[particleIndex].ColorB;
                        deathEmitterContext.Color.A = layerParticlesData[particleIndex].ColorA;
                        deathEmitterContext.Size.X = layerParticlesData[particleIndex].RenderSizeX;
                        deathEmitterContext.Size.Y = layerParticlesData[particleIndex].RenderSizeY;
                        deathEmitterContext.EmitParticleCount = layerDeathLayer.EmitterEnvironment.InitialParticleCount;
                        deathEmitterContext.EmitCount = 0f;
                        deathEmitterContext.LifeTime = layerParticlesData[particleIndex].LifeTime;
                        // float.MinValue marks a context that lost the EmitProbability roll. Its
                        // elapsed time stays negative, so the rate-emission loop skips it.
                        deathEmitterContext.ElapsedTime = random.NextFloat() <= layerDeathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        // Swap-remove: the last particle is copied into this slot and the order is
                        // not kept. If this was the last particle, the copy is onto itself and the
                        // reduced count ends the loop.
                        layer.ParticlesCount -= 1;
                        layerParticlesData[particleIndex] = layerParticlesData[layer.ParticlesCount];
                    }
                    else {
                        // Undoes the time ProcessLifeTime just added, because the retry below adds
                        // it again against the new keyframe. A particle that crosses several
                        // keyframes in one frame advances one keyframe per retry. After a Loopback
                        // reset to 0, this gives -frameTime, which the retry brings back to 0.
                        layerParticlesData[particleIndex].ElapsedTime -= fFrameTime;
                    }
                    // Re-runs the same slot, which now holds either the moved-in last particle or
                    // the same particle on its new keyframe.
                    particleIndex--;
                    continue;
                }
                ref var emitterContext = ref layerBirthLayer.EmitterContexts[particleIndex];
                // PrevPosition keeps last frame's position, so children emitted from this context
                // can be placed along its path through InitParticle's delta.
                emitterContext.PrevPosition = emitterContext.Position;
                emitterContext.Position = layerParticlesData[particleIndex].RenderPosition;
                emitterContext.Direction = layerParticlesData[particleIndex].Direction;
                emitterContext.Color.R = layerParticlesData[particleIndex].ColorR;
                emitterContext.Color.G = layerParticlesData[particleIndex].ColorG;
                emitterContext.Color.B = layerParticlesData[particleIndex].ColorB;
                emitterContext.Color.A = layerParticlesData[particleIndex].ColorA;
                emitterContext.Size.X = layerParticlesData[particleIndex].RenderSizeX;
                emitterContext.Size.Y = layerParticlesData[particleIndex].RenderSizeY;
            }

            // Called once before any InitParticle in this frame, since every emission below goes
            // through EmitterFunction.Emit.
            layer.EmitterFunction.Prepare( layer.EmitterFunctionParameters );

            var layerEmitterContexts = layer.EmitterContexts;
            // The configured limit is capped by the buffer capacity, so writes at ParticlesCount
            // stay inside the pinned buffer.
            var layerParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
            if ( layerParticleLimit > layer.Capacity ) layerParticleLimit = layer.Capacity;
            // Burst phase: each context releases its pending EmitParticleCount at its current
            // position with delta 0. Whatever the particle limit blocks stays pending for later
            // frames.
            for ( var emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++ ) {
                ref var emitterContext = ref layerEmitterContexts[emitterIndex];
                while ( emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < layerParticleLimit ) {
                    InitParticle(
                        random,
                        layer,
                        ref emitterContext,
                        origin,
                        transform,
                        &layerParticlesData[layer.ParticlesCount],
                        0f );

                    // Starts the particle on keyframe 0 toward keyframe 1, filling its deltas. The
                    // result is not checked here; a particle on its last keyframe is handled by
                    // the live loop in the next frame.
                    NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &layerParticlesData[layer.ParticlesCount] );

                    // Adds a birth context for the particle now at index ParticlesCount, which
                    // keeps contexts aligned with particle slots.
                    ref var newEmitterContext = ref layerBirthLayer.AddEmitter();
                    newEmitterContext.Position = layerParticlesData[layer.ParticlesCount].RenderPosition;
                    newEmitterContext.PrevPosition = newEmitterContext.Position;
                    newEmitterContext.Direction = layerParticlesData[layer.ParticlesCount].Direction;
                    newEmitterContext.Color.R = layerParticlesData[layer.ParticlesCount].ColorR;
                    newEmitterContext.Color.G = layerParticlesData[layer.ParticlesCount].ColorG;
                    newEmitterContext.Color.B = layerParticlesData[layer.ParticlesCount].ColorB;
                    newEmitterContext.Color.A = layerParticlesData[layer.ParticlesCount].ColorA;
                    newEmitterContext.Size.X = layerParticlesData[layer.ParticlesCount].RenderSizeX;
                    newEmitterContext.Size.Y = layerParticlesData[layer.ParticlesCount].RenderSizeY;
                    newEmitterContext.EmitParticleCount = layerBirthLayer.EmitterEnvironment.InitialParticleCount;
                    newEmitterContext.EmitCount = 0f;
                    newEmitterContext.LifeTime = layerParticlesData[layer.ParticlesCount].LifeTime;
                    newEmitterContext.ElapsedTime = random.NextFloat() <= layerBirthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                    layer.ParticlesCount++;
                    emitterContext.EmitParticleCount--;
                }
            }

            ref var layerEmitterEnv = ref layer.EmitterEnvironment;
            var layerEmitterEnvEmissionRate = layerEmitterEnv.EmissionRate;
            if ( layerEmitterEnvEmissionRate > 0f ) {
                for ( var emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++ ) {
                    ref var emitterContext = ref layerEmitterContexts[emitterIndex];
                    // Advances the context clock in place; the local copy is then used for the
                    // duration checks.
                    var emitterElapsedTime = emitterContext.ElapsedTime += fFrameTime;
                    // A context that failed its probability roll never emits over time.
                    if ( emitterElapsedTime < 0 ) continue;

                    // A Duration of -1 means the context emits with no time limit.
                    if ( layerEmitterEnv.Duration != -1f && emitterElapsedTime > layerEmitterEnv.Duration ) continue;

                    // The emit window is a fraction of the context's LifeTime and is only checked
                    // when it is not the full 0..1 range. Start 0.2 and end 0.8 with LifeTime 5
                    // emit only between 1 s and 4 s.
                    if ( layerEmitterEnv.StartEmitTimePercent != 0f || layerEmitterEnv.EndEmitTimePercent != 1f ) {
                        var startEmitTime = layerEmitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                        var endEmitTime = layerEmitterEnv.EndEmitTimePercent * emitterContext.LifeTime;
                        if ( emitterContext.ElapsedTime < startEmitTime ||
                            emitterContext.ElapsedTime > endEmitTime ) continue;
                    }

                    // EmitCount builds up seconds, and one particle is released per EmissionRate
                    // seconds. With rate 0.005, a carry of 0.002 and a frame of 0.016, the total
                    // 0.018 emits three particles and leaves 0.003.
                    var emitCount = emitterContext.EmitCount + fFrameTime;

                    while ( emitCount >= layerEmitterEnvEmissionRate && layer.ParticlesCount < layerParticleLimit ) {
                        // The leftover is how long before the frame's end this particle was born.
                        // It becomes a frame fraction for InitParticle, so a leftover of 0.008 in
                        // a 0.016 frame gives delta 0.5, halfway back along the context's path.
                        emitCount -= layerEmitterEnvEmissionRate;

                        InitParticle(
                            random,
                            layer,
                            ref emitterContext,
                            origin,
                            transform,
                            &layerParticlesData[layer.ParticlesCount],
                            emitCount * invFrameTimeLooping );

                        NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &layerParticlesData[layer.ParticlesCount] );

                        // The new particle is aged by the leftover time so that particles born
                        // earlier in the frame are already further along. If that time passes a
                        // keyframe, the particle moves on to its next keyframe as a live particle
                        // does, and it is not counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(&layerParticlesData[layer.ParticlesCount], layer.KeyFrames, emitCount);
                        while (!kept && NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &layerParticlesData[layer.ParticlesCount] ))
                            kept = ProcessLifeTime(&layerParticlesData[layer.ParticlesCount], layer.KeyFrames, 0);
                        // A particle not kept leaves ParticlesCount unchanged, so the next
                        // emission overwrites its slot.
                        if ( kept ) {
                            ref var newEmitterContext = ref layerBirthLayer.AddEmitter();
                            // PrevPosition takes the birth position before the catch-up step and
                            // Position the stepped one, so children see the particle's movement.
                            newEmitterContext.PrevPosition = layerParticlesData[layer.ParticlesCount].RenderPosition;
                            StepParticle( layer.PhysicsEnvironment, physicsEnvContext, &layerParticlesData[layer.ParticlesCount], emitCount );
                            newEmitterContext.Position = layerParticlesData[layer.ParticlesCount].RenderPosition;
                            newEmitterContext.Direction = layerParticlesData[layer.ParticlesCount].Direction;
                            newEmitterContext.Color.R = layerParticlesData[layer.ParticlesCount].ColorR;
                            newEmitterContext.Color.G = layerParticlesData[layer.ParticlesCount].ColorG;
                            newEmitterContext.Color.B = layerParticlesData[layer.ParticlesCount].ColorB;
                            newEmitterContext.Color.A = layerParticlesData[layer.ParticlesCount].ColorA;
                            newEmitterContext.Size.X = layerParticlesData[layer.ParticlesCount].RenderSizeX;
                            newEmitterContext.Size.Y = layerParticlesData[layer.ParticlesCount].RenderSizeY;
                            newEmitterContext.EmitParticleCount = layerBirthLayer.EmitterEnvironment.InitialParticleCount;
                            // Set so that adding one frame time, as the rate loop does, brings the
                            // child's accumulator to the particle's age.
                            newEmitterContext.EmitCount = emitCount - fFrameTime;
                            newEmitterContext.LifeTime = layerParticlesData[layer.ParticlesCount].LifeTime;
                            newEmitterContext.ElapsedTime = random.NextFloat() <= layerBirthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            layer.ParticlesCount++;
                        }
                    }
                    // When the particle limit stopped emission, this drops whole pending intervals
                    // so no backlog bursts out later. Rate 0.005 with 0.023 left keeps 0.003.
                    if ( emitCount >= layerEmitterEnvEmissionRate ) emitCount %= layerEmitterEnvEmissionRate;
                    emitterContext.EmitCount = emitCount;
                }
            }
        }
    }

    /// <summary>
    /// Because NextKeyFrame has already incremented KeyFrameIndex, the index names the keyframe
    /// being approached. With LifeTime 2 and StartTimePercent 0.5, the particle stays live until 1
    /// s. A time of 0 only re-tests the boundary.
    /// </summary>
    protected unsafe bool ProcessLifeTime( Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds ) {
        particle->ElapsedTime += timeInSeconds;

        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    /// <summary>
    /// Combines the layer scale with gravity and wind once per frame, so per-particle steps only
    /// read the results.
    /// </summary>
    protected unsafe void TransformPhysicsParameters( in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context ) {
        Vector2D.Multiply( in scale, in environment.Gravity, out context->Gravity );
        Vector2D.Multiply( in scale, in environment.Wind, out context->Wind );
    }

    /// <summary>
    /// Explicit time step: colour, size and frame advance by their per-second rates, and physics
    /// forces change velocity and then position.
    /// </summary>
    protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds ) {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;

        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        particle->RenderSizeX = particle->SizeX;
        particle->SizeY += particle->DeltaSizeY * timeInSeconds;
        particle->RenderSizeY = particle->SizeY;

        particle->Frame += timeInSeconds * particle->FrameSpeed;

        var totalForce = Vector2D.Zero;
        // Radial and tangential acceleration need a direction away from EmitPosition, so they are
        // skipped when the local offset is zero. An offset of (3,4) normalizes to (0.6,0.8), with
        // perpendicular (0.8,-0.6).
        if ( particle->Position.X != 0f || particle->Position.Y != 0f ) {
            Vector2D particlePositionNormalized = default;
            Vector2D.Normalize( in particle->Position, out particlePositionNormalized );
            var particlePositionNormalizedPerpendicular = new Vector2D( particlePositionNormalized.Y, -particlePositionNormalized.X );

            particlePositionNormalized.X *= particle->RadialAccel;
            particlePositionNormalized.Y *= particle->RadialAccel;
            particlePositionNormalizedPerpendicular.X *= particle->TangentialAccel;
            particlePositionNormalizedPerpendicular.Y *= particle->TangentialAccel;
            totalForce.X = particlePositionNormalized.X + particlePositionNormalizedPerpendicular.X;
            totalForce.Y = particlePositionNormalized.Y + particlePositionNormalizedPerpendicular.Y;
        }

        totalForce.X += context->Gravity.X;
        totalForce.Y += context->Gravity.Y;

        // Pull toward MagneticPoint grows with the particle's distance from it, measured from the
        // absolute position EmitPosition + Position.
        var negativeMagneticVectorF = new Vector2D(
            ( physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X ) * physicsEnvironment.MagneticForce,
            ( physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y ) * physicsEnvironment.MagneticForce );

        Vector2D.Add( in totalForce, in negativeMagneticVectorF, out totalForce );

        // Drag is proportional to the current velocity and opposes it.
        var negativeAirResistance = new Vector2D(
            -particle->Direction.X * physicsEnvironment.AirResistance,
            -particle->Direction.Y * physicsEnvironment.AirResistance );

        Vector2D.Add( in totalForce, in negativeAirResistance, out totalForce );

        // Velocity is updated first and the new value moves the position. Wind is added to the
        // position directly and never builds up in Direction.
        particle->Direction.X += totalForce.X * timeInSeconds;
        particle->Direction.Y += totalForce.Y * timeInSeconds;
        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        particle->Position.X += context->Wind.X * timeInSeconds;
        particle->Position.Y += context->Wind.Y * timeInSeconds;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        // The blend amount is the fraction of life elapsed times BlendAlphaMultiplier. With
        // elapsed 1 of lifetime 4 and multiplier 2, it is 0.5. Loopback resets elapsed time, so
        // the blend restarts too.
        var renderPosBlendProgression = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

        Vector2D.Mix( in particle->RenderPosition, in physicsEnvironment.BlendPosition, renderPosBlendProgression, out particle->RenderPosition );
    }

    /// <summary>
    /// Returns false when the particle should die. Otherwise it moves KeyFrameIndex forward and
    /// sets per-second deltas so that each flagged channel reaches the next keyframe's value at
    /// that keyframe's start time.
    /// </summary>
    protected unsafe bool NextKeyFrame( XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle ) {
        // On the last keyframe the particle dies unless Loopback is set and it has a lifetime.
        // With Loopback, it restarts from keyframe 0 with its elapsed time reset.
        if ( particle->KeyFrameIndex >= keyframes.Length - 1 ) {
            // Looping needs at least two keyframes and a positive lifetime; otherwise the particle
            // ends here.
            if ( !emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f ) return false;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
        }

        ref var keyFrame = ref keyframes[particle->KeyFrameIndex];
        // Flags of the keyframe being left decide which channels animate over the coming segment.
        // Channels without a flag get a delta of 0 and hold their value.
        var updateFlags = keyFrame.UpdateFlags;

        particle->KeyFrameIndex++;
        ref var keyFrameNext = ref keyframes[particle->KeyFrameIndex];

        // The reciprocal of the seconds left until the next keyframe. With LifeTime 2, next start
        // 0.5 and elapsed 0.4, 0.6 s remain, so a colour going from 0.2 to 0.8 gets a delta of 1.0
        // per second.
        var totalTime = 1f / ( keyFrameNext.StartTimePercent * particle->LifeTime - particle->ElapsedTime );

        if ( ( updateFlags & Emotion.ParticlesFlags.ColorR ) != 0 ) {
            var f = 1f - random.NextFloat() * 2f;
            // The target is scaled by the particle's own mask, so the mask tint stays in effect
            // across all keyframes.
            var color = keyFrameNext.Color.R * particle->ColorMaskR;
            particle->DeltaColorR = ( color + keyFrameNext.ColorVariance.R * f - particle->ColorR ) * totalTime;
        } else particle->DeltaColorR = 0f;

        if ( ( updateFlags & Emotion.ParticlesFlags.ColorG ) != 0 ) {
            var f = 1f - random.NextFloat() * 2f;
            var color = keyFrameNext.Color.G * particle->ColorMaskG;
            particle->DeltaColorG = ( color + keyFrameNext.ColorVariance.G * f - particle->ColorG ) * totalTime;
        } else particle->DeltaColorG = 0f;

        if ( ( updateFlags & Emotion.ParticlesFlags.ColorB ) != 0 ) {
            var f = 1f - random.NextFloat() * 2f;
            var color = keyFrameNext.Color.B * particle->ColorMaskB;
            particle->DeltaColorB = ( color + keyFrameNext.ColorVariance.B * f - particle->ColorB ) * totalTime;
        } else particle->DeltaColorB = 0f;

        if ( ( updateFlags & Emotion.ParticlesFlags.ColorA ) != 0 ) {
            var f = 1f - random.NextFloat() * 2f;
            var color = keyFrameNext.Color.A * particle->ColorMaskA;
            particle->DeltaColorA = ( color + keyFrameNext.ColorVariance.A * f - particle->ColorA ) * totalTime;
        } else particle->DeltaColorA = 0f;

        if ( ( updateFlags & Emotion.ParticlesFlags.SizeX ) != 0 ) {
            var f = 1f - random.NextFloat() * 2f;
            particle->DeltaSizeX = ( keyFrameNext.Size.X + keyFrameNext.SizeVariance.X * f - particle->SizeX ) * totalTime;
        } else particle->DeltaSizeX = 0f;

        if ( ( updateFlags & Emotion.ParticlesFlags.SizeY ) != 0 ) {
            var f = 1f - random.NextFloat() * 2f;
            particle->DeltaSizeY = ( keyFrameNext.Size.Y + keyFrameNext.SizeVariance.Y * f - particle->SizeY ) * totalTime;
        } else particle->DeltaSizeY = 0f;

        // Exactly one draw is taken here whether or not the Frame flag is set. With the flag,
        // frame speed is set to reach the target frame at the boundary; without it, speed is
        // re-rolled from the emitter settings.
        var g = 1f - random.NextFloat() * 2f;
        if ( ( updateFlags & Emotion.ParticlesFlags.Frame ) != 0 ) {
            particle->FrameSpeed = ( keyFrameNext.Frame + keyFrameNext.FrameVariance * g - particle->Frame ) * totalTime;
        } else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * g;

        return true;
    }
}
