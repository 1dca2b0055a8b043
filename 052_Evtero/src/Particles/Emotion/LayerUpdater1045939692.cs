/*
 * Advances one layer of 2D particles each frame; the particles are Particle5750856 structs packed
 * into the layer's byte buffer. Update first ages every live particle. ProcessLifeTime adds the
 * frame time. StepParticle integrates the particle while it is short of its target keyframe, and
 * otherwise NextKeyFrame either retargets it or reports it ended, after which the slot is refilled
 * from the end of the array. New particles then come from each emitter context's pending burst
 * count and from the continuous emission rate; InitParticle rolls their starting state and
 * NextKeyFrame sets their first rates. All random draws come from one XorshiftRandom in a fixed
 * order, so reordering them changes every result for a given random state.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1045939692 : LayerUpdater
    {
        /// <summary>
        /// Bytes per particle, the stride at which Update reinterprets the layer's byte buffer as a
        /// Particle5750856 array.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Rolls a new particle's starting state. Update passes delta 0 for bursts and, for rate
        /// emission, the fraction of the frame left after that particle's birth.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D v3, particlePosition;
            ref Emitter emitter = ref layer.Emitter;
            float num1;

            // 1 - 2r turns a draw r into a signed spread factor. For example r = 0.25 gives 0.5,
            // so LifeTime 2 with LifeTimeVariance 0.5 becomes 2.25.
            num1 = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * num1;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emissionDelta = default;
            // Backs the emit point up along the emitter's motion. With Position (10,0),
            // PrevPosition (0,0) and delta 0.7, the offset is (-7,0) and EmitPosition is (3,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emissionDelta);
            Vector2D.Multiply(in emissionDelta, delta, out emissionDelta);
            Vector2D.Add(in emitterContext.Position, in emissionDelta, out particle->EmitPosition);

            // Emit supplies a local offset that becomes the start position and, once
            // DirectionOrigin is added, the launch direction.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out particlePosition);

            v3.X = random.NextFloat();
            // Each axis gets its own jitter scaled by PositionVariance, then the emitter offset
            // relative to origin.
            particlePosition.X += (v3.X * 2.0f - 1.0f) * emitter.PositionVariance.X + emitter.EmitterPosition.X - origin.X;

            v3.Y = random.NextFloat();
            particlePosition.Y += (v3.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y + emitter.EmitterPosition.Y - origin.Y;

            // The 2×2 matrix maps the offset into Position, which stays relative to EmitPosition;
            // StepParticle relies on that for radial and tangential acceleration.
            particle->Position.X = transform.A * particlePosition.X + transform.B * particlePosition.Y;
            particle->Position.Y = transform.C * particlePosition.X + transform.D * particlePosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            particlePosition.X += emitter.DirectionOrigin.X;
            particlePosition.Y += emitter.DirectionOrigin.Y;

            // Normalization is skipped for a zero vector. A particle whose offset equals
            // -DirectionOrigin therefore gets a zero direction and keeps only inherited velocity.
            if (particlePosition.X != 0.0f || particlePosition.Y != 0.0f)
            {
                Vector2D.Normalize(in particlePosition, out particlePosition);
            }

            // The unit direction goes through the same matrix, so a scaling transform also scales
            // the launch speed.
            particle->Direction.X = transform.A * particlePosition.X + transform.B * particlePosition.Y;
            particle->Direction.Y = transform.C * particlePosition.X + transform.D * particlePosition.Y;

            num1 = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * num1;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            num1 = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * num1;

            num1 = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * num1;

            // Inherited emitter velocity is added after the speed roll, so it is not multiplied by
            // speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            num1 = 1.0f - random.NextFloat() * 2.0f;
            // Each colour channel blends keyframe 0's colour toward the context colour by
            // ColorInheritance, then adds variance. For example R 1.0, context 0.0 and inheritance
            // 0.25 give 0.75 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * num1;

            num1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * num1;

            num1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * num1;

            num1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * num1;

            num1 = 1.0f - random.NextFloat() * 2.0f;
            // Size uses the same blend but only its X component, and RenderSizeX mirrors it as
            // StepParticle does.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * num1;
            particle->RenderSizeX = particle->SizeX;

            num1 = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * num1;

            num1 = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * num1;

            num1 = 1.0f - random.NextFloat() * 2.0f;
            // NextKeyFrame overwrites this FrameSpeed whenever it returns true.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * num1;
        }

        /// <summary>
        /// frameTime is taken in milliseconds and scaled by 0.001. Its reciprocal turns leftover
        /// emission time into the delta fraction that InitParticle uses.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float reverseTimeInSeconds = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // Pinning lets the byte buffer be addressed as particles, and the slot pointers are
            // valid only inside this block.
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                var particle = (Particle5750856*)pParticlesData;

                // One stack context carries this frame's scaled gravity and wind to every
                // StepParticle call.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                // update existing particles
                for (int index = 0; index < layer.ParticlesCount; index++)
                {
                    // True means the particle is still before its target keyframe, so it
                    // integrates for the whole frame.
                    if (ProcessLifeTime(particle + index, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, particle + index, timeInSeconds);
                        continue;
                    }
                    else if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle + index))
                    {
                        // An ended particle is replaced by copying the last live one into its
                        // slot. That particle has not been aged yet, so the index-- below makes
                        // the loop process it here.
                        layer.ParticlesCount--;
                        particle[index] = particle[layer.ParticlesCount];
                    }
                    else
                    {
                        // After retargeting, the frame time is taken back so the repeat pass
                        // through ProcessLifeTime adds it again against the new keyframe. A long
                        // frame can cross several keyframes this way.
                        particle[index].ElapsedTime -= timeInSeconds;
                    }

                    // Both non-continue branches revisit the same slot.
                    index--;
                }

                // update emitters
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The particle limit never exceeds layer.Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // emitter events
                for (int e = 0; e < layer.EmittersCount; e++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[e];
                    // Pending burst particles start at the current position with no pre-aging. Any
                    // still pending when the limit is hit stay in EmitParticleCount for a later
                    // frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particle + layer.ParticlesCount, 0.0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds between particles, because each emission subtracts
                // it from the accumulated time.
                float emitRate = emitterEnvironment.EmissionRate;
                if (emitRate > 0.0f)
                {
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[e];
                        float emitterElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means no time limit. This skip and the ones below leave
                        // EmitCount untouched, so skipped time is not banked.
                        if (emitterEnvironment.Duration != -1.0f && emitterElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The emit window is a fraction of the context's LifeTime, and the
                        // defaults 0 and 1 bypass the check.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float minEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float maxEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < minEmitTime || emitterContext.ElapsedTime > maxEmitTime)
                            {
                                continue;
                            }
                        }

                        // Example: EmitCount 0.005, a 0.05 s frame and rate 0.02 give 0.055, so
                        // two particles are emitted with leftovers 0.035 and 0.015. The first is
                        // pre-aged 0.035 s at delta 0.7, nearer the previous position, and 0.015
                        // is carried over.
                        float rateDelta = (emitterContext.EmitCount + timeInSeconds);
                        while (rateDelta >= emitRate && layer.ParticlesCount < particleLimit)
                        {
                            rateDelta -= emitRate;

                            // rateDelta after the subtraction is how long before the frame's end
                            // this particle was born.
                            InitParticle(random, layer, ref emitterContext, origin, transform, particle + layer.ParticlesCount, rateDelta * reverseTimeInSeconds);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount);

                            // The new particle is pre-aged by the time it has existed inside this
                            // frame. If that time passes a keyframe, the particle moves on to its
                            // next keyframe as a live particle does, and it is not counted only
                            // when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, rateDelta);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount))
                                kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, physicsContext, particle + layer.ParticlesCount, rateDelta);
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the limit stopped emission. The modulo drops whole
                        // missed intervals so no backlog builds; for example 0.07 with rate 0.02
                        // keeps 0.01.
                        if (rateDelta >= emitRate)
                        {
                            rateDelta %= emitRate;
                        }

                        emitterContext.EmitCount = rateDelta;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before the start of keyframe
        /// KeyFrameIndex, the one it is moving toward. For example LifeTime 2 with StartTimePercent
        /// 0.5 ends the span at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by scale once per frame instead of once per particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances a particle by timeInSeconds. Keyframe rates change colour, size, rotation and
        /// frame, then velocity is updated before position, so the new velocity moves the particle
        /// in the same step.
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

            Vector2D vAccel = Vector2D.Zero;
            // Radial and tangential acceleration use the offset from EmitPosition; at exactly zero
            // offset they are left out because the offset has no direction.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D vRadial, vTangential;

                Vector2D.Normalize(particle->Position, out vRadial);
                // (y, -x) turns the radial direction a quarter turn to give the tangential axis.
                vTangential = new Vector2D(vRadial.Y, -vRadial.X);
                vRadial.X *= particle->RadialAccel;
                vRadial.Y *= particle->RadialAccel;
                vTangential.X *= particle->TangentialAccel;
                vTangential.Y *= particle->TangentialAccel;
                vAccel.X = vRadial.X + vTangential.X;
                vAccel.Y = vRadial.Y + vTangential.Y;
            }

            vAccel.X += context->Gravity.X;
            vAccel.Y += context->Gravity.Y;

            Vector2D vMagnetic;
            // The magnetic pull grows with the distance from the particle's absolute position
            // (EmitPosition + Position) to MagneticPoint.
            vMagnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            vMagnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(vAccel, vMagnetic, out vAccel);

            Vector2D vAirResistance;
            // Drag is proportional to the current velocity and opposes it.
            vAirResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            vAirResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(vAccel, vAirResistance, out vAccel);

            particle->Direction.X += vAccel.X * timeInSeconds;
            particle->Direction.Y += vAccel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position without entering Direction, so it is a steady drift that
            // never builds up speed.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blending changes only RenderPosition, so physics keeps using the unblended Position.
            // For example ElapsedTime 1, LifeTime 2 and multiplier 0.5 give blendAlpha 0.25.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);
        }

        /// <summary>
        /// Retargets a particle from keyframe KeyFrameIndex to the next one. It sets per-second
        /// rates that reach the next keyframe's rolled values at that keyframe's start time, and
        /// returns false when the particle has ended.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // The last keyframe has no successor to interpolate toward. Without Loopback, or with
            // no lifetime, the particle ends here. With Loopback it restarts from keyframe 0 with
            // its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 currKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Flags on the keyframe being left decide which properties animate. Random draws
            // happen only for set flags, so the flags change the draw sequence.
            ParticlesFlags updateFlags = currKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            float randomValue, color;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // convertTime is 1 over the seconds left until the next keyframe starts. For example
            // ColorR 0.2 heading to 1.0, with next start 0.5 × LifeTime 2 and ElapsedTime 0.2,
            // gives 1/0.8 and a rate of 1.0 per second.
            float convertTime = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.R;
                particle->DeltaColorR = (color + nextKeyFrame.ColorVariance.R * randomValue - particle->ColorR) * convertTime;
            }
            else
            {
                // An unflagged property holds its value for this span.
                particle->DeltaColorR = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.G;
                particle->DeltaColorG = (color + nextKeyFrame.ColorVariance.G * randomValue - particle->ColorG) * convertTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.B;
                particle->DeltaColorB = (color + nextKeyFrame.ColorVariance.B * randomValue - particle->ColorB) * convertTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                color = nextKeyFrame.Color.A;
                particle->DeltaColorA = (color + nextKeyFrame.ColorVariance.A * randomValue - particle->ColorA) * convertTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randomValue - particle->SizeX) * convertTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * randomValue - particle->Rotate) * convertTime;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }
            // The frame draw is made whether or not the Frame flag is set, so exactly one draw is
            // spent here.
            randomValue = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * randomValue - particle->Frame) * convertTime;
            }
            else
            {
                // Without the Frame flag, the frame keeps running at a freshly rolled emitter
                // FrameSpeed instead of aiming at a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
            }

            return true;
        }
    }
}
