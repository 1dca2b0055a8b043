/*
 * Runs one layer's particle simulation over a flat byte buffer read as Particle15974472 records.
 * Each Update converts the frame time from milliseconds to seconds and ages every live particle. A
 * particle then either gets a physics step or moves to its next keyframe, and when it ends it is
 * swap-removed and opens an emitter context on the layer's death layer carrying its position,
 * velocity, color and size. Then every emitter context first emits its pending burst and then
 * emits at a fixed interval, each new particle built by InitParticle and given keyframe rates by
 * NextKeyFrame. Gravity and wind are scaled once per call into a stack context that every
 * StepParticle call reads.
 */
namespace Evtero.Particles.Emotion;

using System;
using Evtero.Utils;

/// <summary>
/// <see cref="LayerUpdater"/>
/// </summary>
public class LayerUpdater1056163326 : LayerUpdater
{
    /// <summary>
    /// <see cref="LayerUpdater"/>
    /// </summary>
    public override unsafe int ParticleSize => sizeof(Particle15974472);

    /// <summary>
    /// Fills a fresh particle slot from the emitter, keyframe 0 and the emitter context. delta is a
    /// 0..1 fraction of the frame: the emit position is Position + (PrevPosition - Position) *
    /// delta, so 0 places the particle at the context's current position and 0.25 a quarter of the
    /// way back toward where it was last frame. Each 1f - NextFloat() * 2 turns a 0..1 draw into a
    /// -1..1 factor that scales one variance.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
    {
        ref Emitter emitter = ref layer.Emitter;
        Vector2D randomPosition, position;

        var rand1 = 1f - random.NextFloat() * 2;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand1;

        // Both callers in Update follow InitParticle with NextKeyFrame, which moves this index
        // from 0 to 1 and sets the rates toward keyframe 1.
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0f;

        Vector2D offset = default;
        Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out offset);
        Vector2D.Multiply(in offset, delta, out offset);
        Vector2D.Add(in emitterContext.Position, in offset, out particle->EmitPosition);

        // The emitter function's sample is then jittered by PositionVariance and offset by
        // EmitterPosition relative to origin, giving a local offset before the transform.
        layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

        // randomPosition keeps the raw draws because they are reused below to pick the color mask
        // pixel, so a particle's mask color follows where its jitter placed it.
        randomPosition.X = random.NextFloat();
        position.X += (randomPosition.X * 2f - 1f) * emitter.PositionVariance.X;
        position.X += emitter.EmitterPosition.X - origin.X;
        randomPosition.Y = random.NextFloat();
        position.Y += (randomPosition.Y * 2f - 1f) * emitter.PositionVariance.Y;
        position.Y += emitter.EmitterPosition.Y - origin.Y;

        // Only the 2x2 part of the transform (A, B, C, D) is applied; Position stays relative to
        // EmitPosition, and RenderPosition is their sum.
        particle->Position.X = transform.A * position.X + transform.B * position.Y;
        particle->Position.Y = transform.C * position.X + transform.D * position.Y;
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        rand1 = 1f - random.NextFloat() * 2;
        var angle = MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand1);
        float sin, cos;
        MathHelper.CosSin(angle, out sin, out cos);

        // The direction from the angle goes through the same transform and is then scaled by
        // speed, so Direction holds the velocity.
        particle->Direction.X = transform.A * sin + transform.B * cos;
        particle->Direction.Y = transform.C * sin + transform.D * cos;

        rand1 = 1f - random.NextFloat() * 2;
        var speed = emitter.Speed + emitter.SpeedVariance * rand1;
        particle->Direction.X *= speed;
        particle->Direction.Y *= speed;

        rand1 = 1f - random.NextFloat() * 2;
        particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand1;

        rand1 = 1f - random.NextFloat() * 2;
        particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand1;

        // Inherited velocity is added after the transform and speed scaling, so it is not rotated:
        // with SpeedInheritance 0.5, a context direction of (10, 0) adds (5, 0).
        particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
        particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

        // Pixel coordinates scale the draws by size minus one, so for a width of 64 a draw of 0.5
        // gives column (int)(0.5 * 63) = 31; the pixel is read from a row-major uint buffer with
        // Width pixels per row.
        var imageX = (int)(randomPosition.X * (emitter.ColorMaskImageSize.Width - 1));
        var imageY = (int)(randomPosition.Y * (emitter.ColorMaskImageSize.Height - 1));
        var colorMask = (uint*)(IntPtr)emitter.ColorMaskImage;
        colorMask += imageX + imageY * emitter.ColorMaskImageSize.Width;

        Color maskColor;
        maskColor.Argb = *colorMask;
        ColorF maskColorF;
        // Each 0..255 channel becomes 0..1, so 255 maps to 1 and 128 to about 0.502.
        maskColorF.R = maskColor.R * (1f / byte.MaxValue);
        maskColorF.G = maskColor.G * (1f / byte.MaxValue);
        maskColorF.B = maskColor.B * (1f / byte.MaxValue);
        maskColorF.A = maskColor.A * (1f / byte.MaxValue);

        rand1 = 1f - random.NextFloat() * 2;
        particle->ColorR = layer.KeyFrames[0].Color.R;
        // The mask is kept per particle because NextKeyFrame multiplies each later target color by
        // it too.
        particle->ColorMaskR = maskColorF.R;
        particle->ColorR *= maskColorF.R;
        // ColorInheritance blends toward the context's color: at 0.25 the result is 0.75 of the
        // masked keyframe color plus 0.25 of the context color, before the variance is added.
        particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand1;

        rand1 = 1f - random.NextFloat() * 2;
        particle->ColorG = layer.KeyFrames[0].Color.G;
        particle->ColorMaskG = maskColorF.G;
        particle->ColorG *= maskColorF.G;
        particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rand1;

        rand1 = 1f - random.NextFloat() * 2;
        particle->ColorB = layer.KeyFrames[0].Color.B;
        particle->ColorMaskB = maskColorF.B;
        particle->ColorB *= maskColorF.B;
        particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand1;

        rand1 = 1f - random.NextFloat() * 2;
        particle->ColorA = layer.KeyFrames[0].Color.A;
        particle->ColorMaskA = maskColorF.A;
        particle->ColorA *= maskColorF.A;
        particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
        particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rand1;

        rand1 = 1f - random.NextFloat() * 2;
        particle->SizeX = layer.KeyFrames[0].Size.X;
        // Size uses the same inheritance blend as color but has no mask.
        particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
        particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand1;

        rand1 = 1f - random.NextFloat() * 2;
        particle->SizeY = layer.KeyFrames[0].Size.Y;
        particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
        particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rand1;

        rand1 = 1f - random.NextFloat() * 2;
        particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rand1;

        rand1 = 1f - random.NextFloat() * 2;
        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand1;
    }

    /// <summary>
    /// frameTime is in milliseconds: 16 becomes delta 0.016 seconds. The layer clock advances
    /// before the physics context copies it.
    /// </summary>
    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
    {
        float delta = frameTime * 0.001f, deltaInverse = 1f / delta;
        layer.ElapsedTime += delta;

        fixed (byte* particlesData = layer.ParticlesData)
        {
            Particle15974472* particles = (Particle15974472*)particlesData;
            Layer deathLayer = layer.DeathLayer;
            // One stack-allocated context holds this call's scaled gravity and wind and the layer
            // time; every StepParticle below reads it.
            PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];

            physicsContext->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

            for (var pIndex = 0; pIndex < layer.ParticlesCount; pIndex++)
            {
                // True while the particle has not reached the start time of the keyframe it is
                // moving toward, so it only needs a physics step.
                if (ProcessLifeTime(&particles[pIndex], layer.KeyFrames, delta))
                {
                    StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[pIndex], delta);
                }
                else
                {
                    // A false result means the particle has ended, so it is replaced by an emitter
                    // context on the death layer.
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[pIndex]))
                    {
                        ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                        emitterContext.Position = particles[pIndex].RenderPosition;
                        emitterContext.PrevPosition = emitterContext.Position;
                        emitterContext.Direction = particles[pIndex].Direction;
                        emitterContext.Color.R = particles[pIndex].ColorR;
                        emitterContext.Color.G = particles[pIndex].ColorG;
                        emitterContext.Color.B = particles[pIndex].ColorB;
                        emitterContext.Color.A = particles[pIndex].ColorA;
                        emitterContext.Size.X = particles[pIndex].RenderSizeX;
                        emitterContext.Size.Y = particles[pIndex].RenderSizeY;
                        // The death context starts with a burst of InitialParticleCount and takes
                        // the particle's lifetime, which scales its start and end emit window
                        // further down.
                        emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext.EmitCount = 0f;
                        emitterContext.LifeTime = particles[pIndex].LifeTime;
                        // A failed roll stores float.MinValue, which stays negative after any
                        // delta, so the timed loop skips this context while its burst still emits.
                        emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        // Swap-remove: the last particle moves into this slot and the count
                        // shrinks, so particle order is not kept.
                        layer.ParticlesCount--;
                        particles[pIndex] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Subtracting delta cancels the delta ProcessLifeTime adds when this slot
                        // is revisited, so the age is unchanged while it is tested against the new
                        // keyframe.
                        particles[pIndex].ElapsedTime -= delta;
                    }
                    // The same slot is processed again, holding either the swapped-in particle or
                    // this particle with its new keyframe.
                    pIndex--;
                }
            }

            layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

            var emitterContexts = layer.EmitterContexts;
            // The limit is clamped to Capacity so the emit loops below stop at the layer's
            // capacity.
            var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
            if (particleLimit > layer.Capacity)
            {
                particleLimit = layer.Capacity;
            }
            for (var emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
            {
                ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                // Bursts emit at the context's current position (fraction 0). If the limit stops
                // the loop, the remaining EmitParticleCount stays on the context and is emitted on
                // a later call.
                while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                {
                    InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0f);
                    NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                    layer.ParticlesCount++;
                    emitterContext.EmitParticleCount--;
                }
            }

            ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
            // EmissionRate is the interval in seconds between particles; 0 or less turns timed
            // emission off.
            var emissionRate = emitterEnvironment.EmissionRate;
            if (emissionRate > 0f)
            {
                for (var emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                    var elapsedTime = emitterContext.ElapsedTime += delta;
                    // A context that failed its probability roll never emits over time.
                    if (elapsedTime < 0) continue;
                    // A Duration of -1 lets the context emit for as long as it exists.
                    if (emitterEnvironment.Duration == -1f || elapsedTime <= emitterEnvironment.Duration)
                    {
                        // The window check is skipped for the default 0 to 1 range. Otherwise,
                        // with LifeTime 2, start 0.25 and end 0.5, only context ages from 0.5 to
                        // 1.0 emit.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            var startTimePercent = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endTimePercent = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startTimePercent || emitterContext.ElapsedTime > endTimePercent)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries unused time between calls. Trace with rate 0.01, carry
                        // 0.01 and delta 0.016: time 0.026 emits one particle aged 0.016 at
                        // fraction 1.0 (the previous position), then one aged 0.006 at fraction
                        // 0.375, leaving 0.006.
                        var time = emitterContext.EmitCount + delta;
                        while (time >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            time -= emissionRate;

                            var particleTime = time * deltaInverse;
                            InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], particleTime);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, time);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], time);
                                layer.ParticlesCount++;
                            }
                        }

                        // When the limit stopped the loop early, whole intervals are dropped:
                        // 0.035 with rate 0.01 becomes 0.005, so no backlog builds up.
                        if (time >= emissionRate)
                        {
                            time %= emissionRate;
                        }

                        emitterContext.EmitCount = time;
                    }
                }
            }
        }
    }

    /// <summary>
    /// KeyFrameIndex points at the keyframe being moved toward, so the test is against that
    /// keyframe's start, StartTimePercent times LifeTime: with LifeTime 2 and start 0.5 this
    /// returns true until the age reaches 1.0.
    /// </summary>
    protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;

        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
        // Gravity and wind are multiplied by scale once per Update instead of once per particle.
        Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
        Vector2D.Multiply(scale, environment.Wind, out context->Wind);
    }

    /// <summary>
    /// Advances one particle by timeInSeconds in explicit steps: colors, sizes and frame move at
    /// the rates set by NextKeyFrame, then acceleration changes the velocity and the updated
    /// velocity moves the position.
    /// </summary>
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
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

        Vector2D accel = Vector2D.Zero;
        // Radial and tangential acceleration need a direction from the emit point, so they are
        // skipped when the particle sits exactly on it.
        if (particle->Position.X != 0f || particle->Position.Y != 0f)
        {
            Vector2D unit = default, unit2;
            Vector2D.Normalize(particle->Position, out unit);

            // unit2 is unit turned a quarter turn as (y, -x), so tangential acceleration pushes
            // around the emit point while radial acceleration pushes away from it, or toward it
            // when negative.
            unit2.X = unit.Y;
            unit2.Y = -unit.X;

            unit.X *= particle->RadialAccel;
            unit.Y *= particle->RadialAccel;
            unit2.X *= particle->TangentialAccel;
            unit2.Y *= particle->TangentialAccel;

            accel.X = unit.X + unit2.X;
            accel.Y = unit.Y + unit2.Y;
        }
        accel.X += context->Gravity.X;
        accel.Y += context->Gravity.Y;

        Vector2D diff, resistance;

        // The magnetic pull grows with the distance from the particle's absolute position to
        // MagneticPoint, like a spring.
        diff.X  = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
        diff.Y  = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
        Vector2D.Add(accel, diff, out accel);

        // Air resistance opposes the current velocity in proportion to it.
        resistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
        resistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
        Vector2D.Add(accel, resistance, out accel);

        particle->Direction.X += accel.X * timeInSeconds;
        particle->Direction.Y += accel.Y * timeInSeconds;
        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        // Wind shifts the position directly and never enters the velocity, so air resistance does
        // not act on it.
        particle->Position.X += context->Wind.X * timeInSeconds;
        particle->Position.Y += context->Wind.Y * timeInSeconds;
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        // The blend weight toward BlendPosition grows with age: 0.5 s into a 2 s life with
        // multiplier 1 gives 0.25. Only RenderPosition is mixed, so the simulated Position is
        // unaffected.
        var blend = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
        Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blend, out particle->RenderPosition);
    }

    /// <summary>
    /// Moves a particle on to its next keyframe and sets per-second rates that take each flagged
    /// property from its current value to the next keyframe's value, with variance, by that
    /// keyframe's start time. The flags come from the keyframe being left.
    /// </summary>
    protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
    {
        // With Loopback set, the particle restarts at key frame 0 with its age reset. Without it
        // or with no lifetime, false tells the caller that the particle has ended.
        if (particle->KeyFrameIndex >= keyframes.Length - 1)
        {
            // With fewer than two keyframes there is no next keyframe to move to even after a
            // restart.
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
            {
                return false;
            }

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
        }

        ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
        var flags = keyframe.UpdateFlags;
        particle->KeyFrameIndex++;

        ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];
        // timeInverse is 1 over the time left until the next keyframe. With LifeTime 2, next start
        // 0.5 and age 0.2 it is 1 / 0.8 = 1.25, so a color going from 0.2 to 1.0 gets a rate of
        // 1.0 per second and arrives at age 1.0.
        var timeInverse = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
        if ((flags & ParticlesFlags.ColorR) != 0)
        {
            var rand1 = 1 - random.NextFloat() * 2;
            // Target colors use the particle's stored mask, as its first color did; the size
            // targets below have no mask.
            var colorR = nextKeyframe.Color.R * particle->ColorMaskR;
            particle->DeltaColorR = ((colorR + nextKeyframe.ColorVariance.R * rand1) - particle->ColorR) * timeInverse;
        }
        else
        {
            particle->DeltaColorR = 0f;
        }

        if ((flags & ParticlesFlags.ColorG) != 0)
        {
            var rand1 = 1 - random.NextFloat() * 2;
            var colorG = nextKeyframe.Color.G * particle->ColorMaskG;
            particle->DeltaColorG = ((colorG + nextKeyframe.ColorVariance.G * rand1) - particle->ColorG) * timeInverse;
        }
        else
        {
            particle->DeltaColorG = 0f;
        }

        if ((flags & ParticlesFlags.ColorB) != 0)
        {
            var rand1 = 1 - random.NextFloat() * 2;
            var colorB = nextKeyframe.Color.B * particle->ColorMaskB;
            particle->DeltaColorB = ((colorB + nextKeyframe.ColorVariance.B * rand1) - particle->ColorB) * timeInverse;
        }
        else
        {
            particle->DeltaColorB = 0f;
        }

        if ((flags & ParticlesFlags.ColorA) != 0)
        {
            var rand1 = 1 - random.NextFloat() * 2;
            var colorA = nextKeyframe.Color.A * particle->ColorMaskA;
            particle->DeltaColorA = ((colorA + nextKeyframe.ColorVariance.A * rand1) - particle->ColorA) * timeInverse;
        }
        else
        {
            particle->DeltaColorA = 0f;
        }

        if ((flags & ParticlesFlags.SizeX) != 0)
        {
            var rand1 = 1 - random.NextFloat() * 2;
            particle->DeltaSizeX = ((nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * rand1) - particle->SizeX) * timeInverse;
        }
        else
        {
            particle->DeltaSizeX = 0f;
        }

        if ((flags & ParticlesFlags.SizeY) != 0)
        {
            var rand1 = 1 - random.NextFloat() * 2;
            particle->DeltaSizeY = ((nextKeyframe.Size.Y + nextKeyframe.SizeVariance.Y * rand1) - particle->SizeY) * timeInverse;
        }
        else
        {
            particle->DeltaSizeY = 0f;
        }

        // This draw is taken whether or not the Frame flag is set. With the flag, the frame speed
        // is set to reach the target frame on time; without it, a new random emitter frame speed
        // is used.
        var rand = 1 - random.NextFloat() * 2;
        if ((flags & ParticlesFlags.Frame) != 0)
        {
            particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * rand - particle->Frame) * timeInverse;
        }
        else
        {
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }

        return true;
    }
}
