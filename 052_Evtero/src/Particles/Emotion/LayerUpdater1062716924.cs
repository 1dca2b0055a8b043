/*
 * Advances one particle layer per frame: live particles age, follow keyframe-interpolated color,
 * size, rotation and frame values, and move under radial, tangential, gravity, magnetic, drag,
 * wind and turbulence forces, while new particles are spawned into the same byte buffer. Update
 * drives the work: it ages each particle with ProcessLifeTime, calls StepParticle while the
 * particle is still before its target keyframe, and otherwise calls NextKeyFrame to set new
 * per-second deltas or to remove the particle by swapping in the last one. It then spawns queued
 * particles and rate-based particles for each emitter context, each built by InitParticle and
 * given its first deltas by NextKeyFrame. State lives in the Layer, its emitter contexts and the
 * particle structs.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;


namespace Evtero.Particles.Emotion
{
#pragma warning disable 649, 169

public class LayerUpdater1062716924 : LayerUpdater
{

    public unsafe override int ParticleSize
    {
        // The layer's particle buffer is reinterpreted as an array of Particle5750856, so this
        // size sets the stride of every particle slot.
        get => sizeof(Particle5750856);
    }

    /// <summary>
    /// Fills a fresh particle from the emitter and the first keyframe. Each varied value is base
    /// plus variance times 1 - 2r for a random r, so a variance of 3 on a base of 10 lands between
    /// 7 and 13. The new particle's deltas are not set here; callers run NextKeyFrame afterwards.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
    {
        Vector2D pos; Vector2D local;

        ref Emitter emitter = ref layer.Emitter;

        // Per-particle lifetime, used later as the scale for every keyframe's StartTimePercent.
        float factor = 1 - (random.NextFloat() * 2);

        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * factor;

        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0;

        Vector2D emitterDir = default;
        // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 spawns at the
        // context's current position and delta 1 at the previous one; a rate-spawned particle with
        // delta 0.25 sits a quarter of the way back along the frame's movement.
        Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterDir);
        Vector2D.Multiply(in emitterDir, delta, out emitterDir);
        Vector2D.Add(in emitterContext.Position, in emitterDir, out particle->EmitPosition);

        // The emitter shape supplies a local offset, which is then jittered by PositionVariance
        // and shifted by the emitter's position relative to origin.
        layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out local);
        pos.X = random.NextFloat();
        local.X += (pos.X * 2 - 1) * emitter.PositionVariance.X;
        local.X += emitter.EmitterPosition.X - origin.X;
        pos.Y = random.NextFloat();
        local.Y += (pos.Y * 2 - 1) * emitter.PositionVariance.Y;
        local.Y += emitter.EmitterPosition.Y - origin.Y;

        // Only the 2x2 part of the transform is applied, so Position is an offset from
        // EmitPosition with no translation; RenderPosition adds the two.
        particle->Position.X = transform.A * local.X + transform.B * local.Y;
        particle->Position.Y = transform.C * local.X + transform.D * local.Y;
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        factor = 1 - (random.NextFloat() * 2);
        // The launch angle is in degrees; its unit vector goes through the same 2x2 transform as
        // the offset before being scaled by speed.
        MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * factor), out float x, out float y);
        particle->Direction.X = transform.A * x + transform.B * y;
        particle->Direction.Y = transform.C * x + transform.D * y;

        factor = 1 - (random.NextFloat() * 2);
        float speed = emitter.Speed + emitter.SpeedVariance * factor;

        particle->Direction.X *= speed;
        particle->Direction.Y *= speed;

        factor = 1 - (random.NextFloat() * 2);
        particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * factor;

        factor = 1 - (random.NextFloat() * 2);
        particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * factor;

        // Inherited emitter motion is added after the speed scaling, so SpeedInheritance is not
        // multiplied by the random speed.
        particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
        particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

        factor = 1 - (random.NextFloat() * 2);
        particle->ColorR = layer.KeyFrames[0].Color.R;
        // Linear blend between keyframe color and context color: with ColorInheritance 0.25, a
        // keyframe R of 1 and a context R of 0 give 0.75 before the variance is added.
        particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * factor;

        factor = 1 - (random.NextFloat() * 2);
        particle->ColorG = layer.KeyFrames[0].Color.G;
        particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * factor;

        factor = 1 - (random.NextFloat() * 2);
        particle->ColorB = layer.KeyFrames[0].Color.B;
        particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * factor;

        factor = 1 - (random.NextFloat() * 2);
        particle->ColorA = layer.KeyFrames[0].Color.A;
        particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
        particle->ColorA += layer.KeyFrames[0].ColorVariance.A * factor;

        factor = 1 - (random.NextFloat() * 2);
        particle->SizeX = layer.KeyFrames[0].Size.X;
        particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
        particle->SizeX += layer.KeyFrames[0].SizeVariance.X * factor;
        // RenderSizeX starts equal to SizeX; StepParticle recomputes it every step before adding
        // turbulence.
        particle->RenderSizeX = particle->SizeX;

        factor = 1 - (random.NextFloat() * 2);
        particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * factor;

        factor = 1 - (random.NextFloat() * 2);
        particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * factor;

        factor = 1 - (random.NextFloat() * 2);
        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * factor;
    }

    public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
    {
        // frameTime is in milliseconds; every rate and lifetime below works in seconds.
        float timeInSeconds = frameTime * 0.001f; //Convert to seconds
        // Used to turn leftover emission time into the fraction of the frame passed to
        // InitParticle.
        float reversedtTimeInSeconds = 1f / timeInSeconds;
        layer.ElapsedTime += timeInSeconds;

        // Pinning keeps the particle pointers valid for this call only; none of them may be stored
        // beyond it.
        fixed (byte* particlesData = layer.ParticlesData)
        {
            Particle5750856* particles = (Particle5750856* )particlesData;
            // One context per Update holds the layer's elapsed time and the scaled gravity and
            // wind shared by every StepParticle call this frame.
            PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];

            physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(in layer.PhysicsEnvironment, scale, physicsEnvironmentContext);
            
            //Update particles
            for (int index = 0; index < layer.ParticlesCount; index++)
            {
                // KeyFrameIndex points at the keyframe being interpolated towards, so this is true
                // while the particle has not yet reached that keyframe's start time.
                if (ProcessLifeTime(&particles[index], layer.KeyFrames, timeInSeconds))
                {
                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[index], timeInSeconds);
                }
                else
                {
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[index]))
                    {
                        // Swap-remove: the last particle fills this slot and the index is
                        // revisited so it is processed too; order is not preserved.
                        layer.ParticlesCount--;
                        particles[index] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Undoes this frame's aging so the revisit, which adds timeInSeconds
                        // again, checks the same elapsed time against the new target keyframe
                        // instead of aging twice.
                        particles[index].ElapsedTime -= timeInSeconds;
                    }
                    index--;
                }
            }

            // Called once before any Emit call of this frame.
            layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

            //Creating new particles with backlog
            EmitterContext[] emitterContexts = layer.EmitterContexts;
            // The limit is the smaller of the environment limit and the buffer capacity, so writes
            // at particles[ParticlesCount] stay inside the buffer.
            uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
            if (particleLimit > layer.Capacity)
                particleLimit = layer.Capacity;

            for (int i = 0; i < layer.EmittersCount; i++)
            {
                ref var emitterContext = ref emitterContexts[i];

                // Queued particles spawn at the context's current position without aging; any that
                // do not fit under the limit stay queued for a later frame.
                while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                {
                    InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);
                    NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                    layer.ParticlesCount++;
                    emitterContext.EmitParticleCount--;
                }
            }

            //Creating new particles with emission rate
            ref var emitterEnvironment = ref layer.EmitterEnvironment;

            float emissionRate = emitterEnvironment.EmissionRate;
            if (emissionRate > 0)
            {
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitterContexts[i];

                    // The context's elapsed time is advanced through a ref, so the stored value
                    // grows even when no particle is emitted below.
                    ref float elapsedTime = ref emitterContext.ElapsedTime;
                    float newElapsedTime = elapsedTime = elapsedTime + timeInSeconds;
                    // A context that failed its probability roll never emits over time.
                    if (newElapsedTime < 0) continue;
                    // A Duration of -1 means the context emits over time without end.
                    if (emitterEnvironment.Duration == -1 || newElapsedTime <= emitterEnvironment.Duration)
                    {

                        // Limit emitting time
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            // The emission window runs from StartEmitTimePercent to
                            // EndEmitTimePercent of the context's lifetime; the defaults 0 and 1
                            // skip this check.
                            float lifeTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float deadTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < lifeTime || emitterContext.ElapsedTime > deadTime)
                                continue;
                        }

                        // EmitCount carries unspent time between frames and EmissionRate is the
                        // seconds between particles: with rate 0.01, a carried 0.003 plus a 0.016
                        // frame gives 0.019, one particle, and 0.009 left.
                        float newParticleTimer = emitterContext.EmitCount + timeInSeconds;
                        while (newParticleTimer >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            // The leftover is how long ago within this frame the particle was
                            // born: it picks the spawn point along the emitter's path and is the
                            // age applied below.
                            newParticleTimer -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], newParticleTimer * reversedtTimeInSeconds);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, newParticleTimer);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // The first physics step covers only the leftover time, so
                                // particles born earlier in the frame have travelled further.
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], newParticleTimer);
                                layer.ParticlesCount++;
                            }
                        }
                        // When the particle limit stops the loop early, whole intervals are
                        // dropped so the backlog cannot grow without bound: 0.035 with rate 0.01
                        // becomes 0.005.
                        if (newParticleTimer >= emissionRate)
                            newParticleTimer %= emissionRate;

                        emitterContext.EmitCount = newParticleTimer;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds the time to the particle's age and reports whether it is still before the start of its
    /// target keyframe.
    /// </summary>
    protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;
        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    /// <summary>
    /// Gravity and wind are scaled once per frame so each particle step reuses the results.
    /// </summary>
    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
        Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
    }

    /// <summary>
    /// Advances one particle by timeInSeconds: per-second deltas move color, size, rotation and
    /// frame, forces change the velocity before the velocity moves the position, and turbulence
    /// then offsets only the render values.
    /// </summary>
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
    {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;

        particle->SizeX += particle->DeltaSizeX * timeInSeconds;

        particle->RenderSizeX = particle->SizeX;

        particle->Rotate += particle->DeltaRotate * timeInSeconds;
        particle->Frame += timeInSeconds * particle->FrameSpeed;

        var acceleration = Vector2D.Zero;

        // A zero offset has no direction to normalize, so radial and tangential acceleration are
        // skipped until the particle leaves its emit point.
        if (particle->Position.X != 0 || particle->Position.Y != 0)
        {
            //Radial acceleration
            Vector2D.Normalize(in particle->Position, out var normPos);
            // The perpendicular (y, -x) of the outward direction gives the tangential axis.
            Vector2D accNorm = new Vector2D(normPos.Y, -normPos.X);
            normPos.X *= particle->RadialAccel;
            normPos.Y *= particle->RadialAccel;
            accNorm.X *= particle->TangentialAccel;
            accNorm.Y *= particle->TangentialAccel;

            acceleration.X = normPos.X + accNorm.X;
            acceleration.Y = normPos.Y + accNorm.Y;
        }

        //Gravity
        acceleration.X += context->Gravity.X;
        acceleration.Y += context->Gravity.Y;

        //Force to magnetic point
        Vector2D vec1, vec2;
        // The pull grows linearly with the distance from the particle's absolute position to
        // MagneticPoint.
        vec1.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
        vec1.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
        Vector2D.Add(in acceleration, in vec1, out acceleration);

        //Resistance of the air
        vec2.X = -particle->Direction.X * physicsEnvironment.AirResistance;
        vec2.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
        Vector2D.Add(in acceleration, in vec2, out acceleration);

        particle->Direction.X += acceleration.X * timeInSeconds;
        particle->Direction.Y += acceleration.Y * timeInSeconds;

        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        //Wind
        particle->Position.X += context->Wind.X * timeInSeconds;
        particle->Position.Y += context->Wind.Y * timeInSeconds;

        //Calculate render position
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        //Blend positions
        float BlendPositionFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
        Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, BlendPositionFactor, out particle->RenderPosition);

        //Turbulence
        int farAwayX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
        int farAwayY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

        farAwayX = farAwayX < 0 ? -farAwayX : farAwayX;
        farAwayY = farAwayY < 0 ? -farAwayY : farAwayY;

        // Splits the coordinate into a tile count and a remainder within the map.
        int divs = farAwayX / physicsEnvironment.TurbulenceMapImageSize.Width;
        int divg = farAwayY / physicsEnvironment.TurbulenceMapImageSize.Height;
        int resx = farAwayX - divs * physicsEnvironment.TurbulenceMapImageSize.Width;
        int resy = farAwayY - divg * physicsEnvironment.TurbulenceMapImageSize.Height;

        // Odd tiles are mirrored so the map repeats without seams: with width 64 and x 70, tile 1
        // and remainder 6 become 57, which is 63 - 6.
        resx += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (resx << 1)) * (divs & 1);
        resy += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (resy << 1)) * (divg & 1);

        // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age, then
        // stays at full strength.
        float turbFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
        if (turbFactor > 1) turbFactor = 1;

        //Changes position
        byte* image = (byte*)physicsEnvironment.TurbulenceMapImage;
        var turbAcceleration = default(Vector2D);

        // Reads byte resy * Width + resx for X, and the vertically mirrored row for Y.
        turbAcceleration.X = (image + resx)[resy * physicsEnvironment.TurbulenceMapImageSize.Width];
        turbAcceleration.Y = (image + resx)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - resy) * physicsEnvironment.TurbulenceMapImageSize.Width];

        // Maps each byte from 0..255 to -1..1: 255 gives 1, 0 gives -1.
        Vector2D.Multiply(in turbAcceleration, 1f / 255 * 2, out turbAcceleration);
        Vector2D.Subtract(in turbAcceleration, 1f, out turbAcceleration);

        vec1.X = turbAcceleration.X * physicsEnvironment.TurbulenceAffectPosition * turbFactor;
        vec1.Y = turbAcceleration.Y * physicsEnvironment.TurbulenceAffectPosition * turbFactor;
        // Only RenderPosition is offset, so turbulence does not build up in Position from step to
        // step.
        Vector2D.Add(in particle->RenderPosition, in vec1, out particle->RenderPosition);

        //Changes size
        float changeRenderSize = physicsEnvironment.TurbulenceAffectSize * turbFactor;
        // Since RenderSizeX was reset to SizeX above, the size turbulence also applies to this
        // step only.
        particle->RenderSizeX += turbAcceleration.X * changeRenderSize;
        if (particle->RenderSizeX < 0) particle->RenderSizeX = 0; // Prevent flipping
    }

    /// <summary>
    /// Moves the particle to its next keyframe and sets the per-second deltas that carry each
    /// flagged value from its current amount to the next keyframe's value, plus variance, by that
    /// keyframe's start time. Returns false when the particle should be removed.
    /// </summary>
    protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
    {
        // On the last keyframe there is nothing to interpolate towards; a looping emitter restarts
        // from keyframe 0 with elapsed time reset, while the particle's current color, size and
        // rotation carry over as the new starting values. A particle with no lifetime ends even
        // with Loopback.
        if (particle->KeyFrameIndex >= keyframes.Length - 1)
        {
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                return false;

            // Update Particle for next loop
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
        }

        ref var keyFrame = ref keyframes[particle->KeyFrameIndex];
        // The flags of the keyframe being left decide which values move during the coming segment.
        ParticlesFlags flags = keyFrame.UpdateFlags;

        particle->KeyFrameIndex++;

        ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

        // The inverse of the seconds left until the next keyframe starts, so each delta reaches
        // its target exactly then: a color of 1 heading for 0 with 0.5 s left gets a delta of -2
        // per second.
        float reversedDT = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

        float r;

        float factor;

        {
            //Color R
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                factor = 1 - (random.NextFloat() * 2);
                r = nextKeyFrame.Color.R;
                particle->DeltaColorR = (r + nextKeyFrame.ColorVariance.R * factor - particle->ColorR) * reversedDT;
            }
            else
            {
                // An unflagged value keeps its current amount through the whole segment.
                particle->DeltaColorR = 0;
            }

            //Color G
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                factor = 1 - (random.NextFloat() * 2);
                float g = nextKeyFrame.Color.G;
                particle->DeltaColorG = (g + nextKeyFrame.ColorVariance.G * factor - particle->ColorG) * reversedDT;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            //Color B
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                factor = 1 - (random.NextFloat() * 2);
                float b = nextKeyFrame.Color.B;
                particle->DeltaColorB = (b + nextKeyFrame.ColorVariance.B * factor - particle->ColorB) * reversedDT;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            //Color A
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                factor = 1 - (random.NextFloat() * 2);
                float a = nextKeyFrame.Color.A;
                particle->DeltaColorA = (a + nextKeyFrame.ColorVariance.A * factor - particle->ColorA) * reversedDT;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            //Size X
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                factor = 1 - (random.NextFloat() * 2);
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * factor - particle->SizeX) * reversedDT;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            //Rotate
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                factor = 1 - (random.NextFloat() * 2);
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * factor - particle->Rotate) * reversedDT;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // One random draw serves the frame value in either branch, so the same number of
            // random values is taken whatever the flags are.
            factor = 1 - (random.NextFloat() * 2);

            //Frame
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // FrameSpeed doubles as the frame delta here, moving the frame to the target frame
                // by the keyframe's start.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * factor - particle->Frame) * reversedDT;
            }
            else
            {
                // Without the Frame flag the frame runs at the emitter's frame speed with fresh
                // variance.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * factor;
            }
        }
        return true;
    }
}

#pragma warning restore 649, 169

}
