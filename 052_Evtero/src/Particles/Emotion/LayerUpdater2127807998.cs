/*
 * Runs one particle layer in which each particle blends linearly from keyframe to keyframe while a
 * small physics model moves it. Update ages and steps the live particles and hands each expired
 * one to the death layer as a new emitter context. It then spawns the queued burst particles for
 * each emitter context, followed by the particles due from the time-based emission rate.
 * InitParticle sets a new particle's start state from the emitter, keyframe zero and the context.
 * NextKeyFrame sets per-second rates toward the next keyframe, ProcessLifeTime ages a particle
 * against that keyframe's start time, and StepParticle applies the rates and the physics.
 */
using Evtero.Components;
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Particles are stored as raw Particle13877320 structs packed in layer.ParticlesData and
    /// reached only through pointers.
    /// </summary>
    public class LayerUpdater2127807998 : LayerUpdater
    {
        /// <summary>
        /// Gives the byte size of one particle, so the layer's byte buffer can be sized to hold the
        /// particle structs.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// Fills every start field of a new particle; delta is the fraction of the frame that came
        /// before the spawn, from 0 at the current emitter position to 1 at its previous one.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;
            // rv is 1 - 2r, so for r in [0,1] it lies in [-1,1] and each property becomes base
            // plus variance times a symmetric factor; the same pattern repeats for every
            // randomised field below.
            var rv = 1f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rv;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D texcoord;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0 it is the
            // current position and with delta 1 the previous one, so particles spawned earlier in
            // a frame lie along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var velocity);
            Vector2D.Multiply(in velocity, delta, out velocity);
            Vector2D.Add(in emitterContext.Position, in velocity, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var emitPosition);
            texcoord.X = random.NextFloat();
            // texcoord keeps the raw random values behind the position jitter, so the colour mask
            // pixel read below matches where in the variance box the particle started.
            emitPosition.X += (texcoord.X * 2 - 1) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            texcoord.Y = random.NextFloat();
            emitPosition.Y += (texcoord.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the linear part A, B, C, D of the transform is applied to the offset, after the
            // origin has been subtracted; Position stays relative to EmitPosition.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The emission angle is in degrees and becomes a unit direction, which is rotated by
            // the same transform and then scaled by the randomised speed.
            rv = 1f - random.NextFloat() * 2f;
            MathHelper.CosSin(
                MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rv),
                out float emitX, out float emitY);

            particle->Direction.X = transform.A * emitX + transform.B * emitY;
            particle->Direction.Y = transform.C * emitX + transform.D * emitY;

            rv = 1f - random.NextFloat() * 2f;
            var speed = emitter.Speed + emitter.SpeedVariance * rv;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rv = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rv;
            rv = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rv;
            // Part of the emitter context's own direction is added, scaled by SpeedInheritance, so
            // a moving source carries its particles along.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Maps texcoord in [0,1] to a pixel index; with a width of 64 and texcoord.X 0.5 the
            // column is (int)(0.5 * 63) = 31. The pixel is read as a packed 32-bit value at
            // row-major offset x + y * width.
            int colorMaskX = (int)(texcoord.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorMaskY = (int)(texcoord.Y * (emitter.ColorMaskImageSize.Height - 1));
            var pixels = (uint*)emitter.ColorMaskImage;
            pixels += colorMaskX + (colorMaskY * emitter.ColorMaskImageSize.Width);
            Color rgba = new Color(*pixels);
            ColorF base4;
            // Byte channels are scaled to [0,1]; the mask values are kept on the particle because
            // NextKeyFrame multiplies every later keyframe colour by them.
            base4.R = rgba.R * (1f / 255f);
            base4.G = rgba.G * (1f / 255f);
            base4.B = rgba.B * (1f / 255f);
            base4.A = rgba.A * (1f / 255f);

            rv = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = base4.R;
            particle->ColorR *= base4.R;
            // Each channel is keyframe colour times mask, blended toward the context colour by
            // ColorInheritance, plus variance. With key 1.0, mask 0.5, inheritance 0.25 and
            // context 0.2: 0.5 * 0.75 + 0.2 * 0.25 = 0.425.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) +
                emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rv;
            rv = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = base4.G;
            particle->ColorG *= base4.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) +
                emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rv;
            rv = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = base4.B;
            particle->ColorB *= base4.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) +
                emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rv;
            rv = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = base4.A;
            particle->ColorA *= base4.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) +
                emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rv;
            // Size follows the same inheritance blend for the X component only, and RenderSizeX
            // starts equal to it.
            rv = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) +
                emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rv;
            particle->RenderSizeX = particle->SizeX;
            rv = 1f - random.NextFloat() * 2f;
            // The start frame comes from keyframe zero and the frame speed from the emitter;
            // NextKeyFrame may replace that speed straight away.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rv;
            rv = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rv;
        }

        /// <summary>
        /// Order matters: live particles are stepped or retired first, the burst queue is emitted
        /// next, and rate-based emission runs last, so particles created this frame are not stepped
        /// twice.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; delta is in seconds.
            var delta = frameTime * 0.001f;  // to seconds
            // ifps turns a leftover emission time into a fraction of this frame for InitParticle.
            var ifps = 1f / delta;
            layer.ElapsedTime += delta;
            fixed (byte* pData = layer.ParticlesData)
            {
                var particle = (Particle13877320*)pData;
                var deathLayer = layer.DeathLayer;

                // One physics context per call holds gravity and wind already multiplied by scale,
                // so StepParticle does not rescale them for every particle.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);
                // The loop bound is read on every pass because removals shrink ParticlesCount
                // inside the loop.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle has not reached its target keyframe, in which case
                    // it is simply stepped by a full delta.
                    if (ProcessLifeTime(particle + i, layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, particle + i, delta);
                    }
                    else
                    {
                        // False means the last keyframe has been reached with no loop, so the
                        // particle dies and seeds the death layer.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle + i))
                        {
                            // emit a death emitter
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particle[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particle[i].Direction;
                            emitterContext.Color.R = particle[i].ColorR;
                            emitterContext.Color.G = particle[i].ColorG;
                            emitterContext.Color.B = particle[i].ColorB;
                            emitterContext.Color.A = particle[i].ColorA;
                            emitterContext.Size.X = particle[i].RenderSizeX;
                            // The death context inherits the particle's render position, velocity,
                            // colour and size, and gets the death layer's initial burst count
                            // queued.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0;
                            emitterContext.LifeTime = particle[i].LifeTime;
                            // One roll against EmitProbability decides whether the context ever
                            // emits over time; float.MinValue keeps its elapsed time negative.
                            emitterContext.ElapsedTime =
                                random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            // Removal swaps the last particle into slot i, so order is not kept
                            // but the array stays packed.
                            layer.ParticlesCount--;
                            particle[i] = particle[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's aging, because i-- makes the same slot run
                            // ProcessLifeTime again, which adds delta back and checks it against
                            // the new keyframe; several keyframes can be passed in one frame this
                            // way.
                            particle[i].ElapsedTime -= delta;
                        }
                        // Reprocesses slot i, which now holds either the moved last particle or
                        // the same particle with a new target keyframe.
                        i--;
                    }
                }

                // Prepare runs once before any Emit call in this frame's emission.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // ParticleLimit is clamped to Capacity, so ParticlesCount never goes past Capacity
                // in either emission loop.
                var limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                    limit = layer.Capacity;
                // Burst particles spawn at the context's current position (delta 0) and are not
                // stepped until the next frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Any burst that does not fit under the limit stays in EmitParticleCount and
                    // is emitted on later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform,
                            particle + layer.ParticlesCount, 0);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate is used as seconds between particles: it is subtracted from an
                // accumulated time, and zero or less turns off time-based emission.
                ref var environment = ref layer.EmitterEnvironment;
                var emissionRate = environment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        var time = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (time < 0) continue;
                        // A Duration of -1 means the context emits for as long as it exists;
                        // otherwise emission stops once its elapsed time passes Duration.
                        if (environment.Duration == -1f || time <= environment.Duration)
                        {
                            // check emit time
                            if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                            {
                                var startTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                var endTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startTime ||
                                    emitterContext.ElapsedTime > endTime)
                                    continue;
                            }

                            // emitCount is the stored leftover plus this frame's time. With delta
                            // 0.016, rate 0.005 and leftover 0.002 it is 0.018, and the loop
                            // spawns three particles with remaining times 0.013, 0.008 and 0.003.
                            var emitCount = emitterContext.EmitCount + delta;
                            while (emitCount >= emissionRate && layer.ParticlesCount < limit)
                            {
                                emitCount -= emissionRate;
                                // emitCount * ifps gives the spawn fraction for InitParticle; in
                                // the example above the fractions are 0.8125, 0.5 and 0.1875.
                                InitParticle(random, layer, ref emitterContext, origin, transform,
                                    particle + layer.ParticlesCount, emitCount * ifps);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount);

                                // The new particle is aged and stepped by that same remaining time,
                                // so particles spawned earlier in the frame are already further
                                // along. If that time passes a keyframe, the particle moves on to
                                // its next keyframe as a live particle does, and it is not counted
                                // only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, context,
                                        particle + layer.ParticlesCount, emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit ends the loop early, the backlog is cut to less than
                            // one interval so it does not build up while the layer is full.
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and returns true while the age is below its target
        /// keyframe's start time; with LifeTime 2 and StartTimePercent 0.5 it stays true until an
        /// age of 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames,
            float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime <
                keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer scale into the per-frame context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment,
            in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves a particle forward by timeInSeconds using semi-implicit Euler: forces change
        /// Direction first, and the new Direction then moves Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment
            , PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            // The deltas are per-second rates set by NextKeyFrame, so the linear blend reaches the
            // keyframe value at the keyframe's start time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            var vec = Vector2D.Zero;
            // Radial and tangential acceleration need a direction away from the emit point, so a
            // particle that is exactly at it gets neither.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D radialAccel);
                // (y, -x) is the radial unit vector turned by 90 degrees.
                Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;
                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;

                vec.X = radialAccel.X + tangentialAccel.X;
                vec.Y = radialAccel.Y + tangentialAccel.Y;
            }
            vec.X += context->Gravity.X;
            vec.Y += context->Gravity.Y;

            // The magnetic pull grows linearly with the distance from the particle's world
            // position, EmitPosition plus Position, to MagneticPoint.
            Vector2D magneticForce;
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X)
                * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y)
                * physicsEnvironment.MagneticForce;
            Vector2D.Add(in vec, in magneticForce, out vec);

            Vector2D airResistance;
            // Air resistance is linear drag against the current velocity.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in vec, in airResistance, out vec);

            particle->Direction.X += vec.X * timeInSeconds;
            particle->Direction.Y += vec.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and does not build up in Direction.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The render position is mixed toward BlendPosition by age fraction times
            // BlendAlphaMultiplier; the simulated Position is not changed by it.
            var delta = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, delta,
                out particle->RenderPosition);

            // A cubic Bezier offset sampled at the age fraction t is added on top of the render
            // position.
            var t = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1,
                physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, t, out Vector2D position);
            Vector2D.Add(in particle->RenderPosition, in position,
                out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle's target to the next keyframe and sets rates that reach it linearly
        /// by that keyframe's start time; it returns false only when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
            Particle13877320* particle)
        {
            // On the last keyframe there is nothing to blend toward; without Loopback, or with no
            // lifetime, the particle expires, otherwise it restarts from keyframe zero with its
            // age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            // UpdateFlags on the keyframe being left choose which properties blend toward the next
            // one; unflagged ones get a zero rate and stay constant.
            ref KeyFrame2 prev = ref keyframes[particle->KeyFrameIndex];
            var flags = prev.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
            // ifps is one over the time left before the next keyframe. With LifeTime 2,
            // StartTimePercent 0.5 and age 0 it is 1, so ColorR going from 0.2 to 0.8 gets a rate
            // of 0.6 per second.
            var ifps = 1f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rv, base0, base1, base2, base3;
            // Target colours are multiplied by the particle's mask channel, so the mask tints
            // every keyframe and not only the first.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rv = 1f - random.NextFloat() * 2f;
                base0 = next.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((float)(base0 + next.ColorVariance.R * rv) - particle->ColorR) * ifps;
            }
            else particle->DeltaColorR = 0;
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rv = 1f - random.NextFloat() * 2f;
                base1 = next.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((float)(base1 + next.ColorVariance.G * rv) - particle->ColorG) * ifps;
            }
            else particle->DeltaColorG = 0;
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rv = 1f - random.NextFloat() * 2f;
                base2 = next.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((float)(base2 + next.ColorVariance.B * rv) - particle->ColorB) * ifps;
            }
            else particle->DeltaColorB = 0;
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rv = 1f - random.NextFloat() * 2f;
                base3 = next.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((float)(base3 + next.ColorVariance.A * rv) - particle->ColorA) * ifps;
            }
            else particle->DeltaColorA = 0;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rv = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = ((float)(next.Size.X + next.SizeVariance.X * rv) - particle->SizeX) * ifps;
            }
            else particle->DeltaSizeX = 0;

            // rv is drawn whether or not the Frame flag is set, so each call takes the same number
            // of random values for the frame step.
            rv = 1f - random.NextFloat() * 2f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With Frame flagged, FrameSpeed is set so the frame reaches the keyframe's frame
                // on time; otherwise a fresh randomised emitter speed is used.
                particle->FrameSpeed = ((float)(next.Frame + next.FrameVariance * rv) - particle->Frame) * ifps;
            }
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rv;
            return true;
        }
    }
}
