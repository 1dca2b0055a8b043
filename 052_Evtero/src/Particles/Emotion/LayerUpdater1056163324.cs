/*
 * Advances one layer of particles stored as raw structs in a pinned byte buffer, then spawns new
 * ones. Update ages every live particle with ProcessLifeTime, moves it with StepParticle while it
 * is still short of its target keyframe, and otherwise calls NextKeyFrame to retarget it or
 * removes it. New particles come first from each emitter context's pending EmitParticleCount, then
 * from timed emission driven by EmissionRate. Each spawn runs InitParticle and then NextKeyFrame,
 * because NextKeyFrame sets the per-second deltas that StepParticle applies. The Layer holds the
 * shared state: ParticlesCount, ElapsedTime and each context's EmitCount carry over between calls.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

using Evtero.Particles;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1056163324 : LayerUpdater
    {
        public override unsafe int ParticleSize { get => sizeof(Particle15974472); }

        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D randomPosition, position;
            ref Emitter emitter = ref layer.Emitter;
            float v;

            // A draw r becomes 1 - 2r, so r = 0.25 gives v = 0.5, and LifeTime 2 with variance 0.5
            // gives 2.25. Every later "v =" line follows the same pattern.
            v = 1.0F - random.NextFloat() * 2.0F;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0F;

            // EmitPosition = Position + (PrevPosition - Position) * delta. A delta of 0 spawns at
            // the current emitter position. With Position (10,0), PrevPosition (0,0) and delta
            // 0.25, the result is (7.5,0), partway back along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D emitPositionVelocity);
            Vector2D.Multiply(in emitPositionVelocity, delta, out emitPositionVelocity);
            Vector2D.Add(in emitterContext.Position, in emitPositionVelocity, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            // The two uniform draws kept in randomPosition also pick the color-mask pixel further
            // down, so the mask sample is tied to the position jitter.
            randomPosition.X = random.NextFloat();
            position.X += (randomPosition.X * 2.0F - 1.0F) * emitter.PositionVariance.X + (emitter.EmitterPosition.X - origin.X);
            randomPosition.Y = random.NextFloat();
            position.Y += (randomPosition.Y * 2.0F - 1.0F) * emitter.PositionVariance.Y + (emitter.EmitterPosition.Y - origin.Y);

            // Only the 2x2 part of the transform is applied, with no translation. Position stays
            // an offset relative to EmitPosition, and StepParticle later integrates that offset.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            v = 1.0F - random.NextFloat() * 2.0F;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v), out float cosa, out float sina);
            // The direction is rotated by the same transform before scaling, so speed variance
            // changes length only and not angle.
            particle->Direction.X = transform.A * cosa + transform.B * sina;
            particle->Direction.Y = transform.C * cosa + transform.D * sina;
            v = 1.0F - random.NextFloat() * 2.0F;
            float speed = emitter.Speed + emitter.SpeedVariance * v;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            v = 1.0F - random.NextFloat() * 2.0F;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v;

            v = 1.0F - random.NextFloat() * 2.0F;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v;

            // The emitter's own velocity is added after the speed scaling, so SpeedInheritance
            // scales it independently of Speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The pixel index is the draw scaled to size - 1. With width 64 and a draw of 0.5, ix
            // = (int)(31.5) = 31. Pixels are read row-major, as ix + iy * Width.
            int ix = (int)(randomPosition.X * (emitter.ColorMaskImageSize.Width - 1));
            int iy = (int)(randomPosition.Y * (emitter.ColorMaskImageSize.Height - 1));

            uint* ptr = (uint*)(IntPtr)emitter.ColorMaskImage;
            ptr += ix + iy * emitter.ColorMaskImageSize.Width;

            Color argb;
            argb.Argb = *ptr;

            ColorF colorMask;
            // Each byte channel becomes a float multiplier. It is kept on the particle as
            // ColorMask*, so NextKeyFrame masks later keyframe targets the same way.
            colorMask.R = argb.R * 0.003921569F;
            colorMask.G = argb.G * 0.003921569F;
            colorMask.B = argb.B * 0.003921569F;
            colorMask.A = argb.A * 0.003921569F;

            v = 1.0F - random.NextFloat() * 2.0F;
            // The order per channel is: keyframe color times mask, blended with the context color
            // by ColorInheritance, then variance added. For example, color 1, mask 0.5,
            // inheritance 0.25 and context 0.8 give 0.375 + 0.2 = 0.575 before variance. The
            // inherited part is not masked.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1.0F - emitter.ColorInheritance)
                + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * v;
            v = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1.0F - emitter.ColorInheritance)
                + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * v;
            v = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1.0F - emitter.ColorInheritance)
                + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * v;
            v = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1.0F - emitter.ColorInheritance)
                + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * v;

            v = 1.0F - random.NextFloat() * 2.0F;
            // Size uses the same blend and variance as color, with no mask.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0F - emitter.SizeInheritance)
                + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v;
            v = 1.0F - random.NextFloat() * 2.0F;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0F - emitter.SizeInheritance)
                + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * v;

            v = 1.0F - random.NextFloat() * 2.0F;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * v;
            v = 1.0F - random.NextFloat() * 2.0F;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
        }

        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            // frameTime is scaled by 0.001 into the unit that ProcessLifeTime and StepParticle
            // receive as timeInSeconds. inverseT later turns a leftover age into the delta
            // fraction for InitParticle.
            float t = frameTime * 0.001F;
            float inverseT = 1.0F / t;

            layer.ElapsedTime += t;

            // The particles pointer is valid only inside this fixed block, because the byte array
            // is pinned only here. All reads and writes through it stay inside the block.
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)pParticlesData;

                // Gravity and wind are scaled once per Update into this single stack-allocated
                // context, and every StepParticle call in this frame shares it.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // ProcessLifeTime adds t to the particle's age. It returns true while the
                    // particle is still short of the start time of its target keyframe.
                    if (ProcessLifeTime(
                        &particles[i],
                        layer.KeyFrames,
                        t))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], t);
                    }
                    else
                    {
                        if (!NextKeyFrame(
                            random, 
                            in layer.Emitter, 
                            layer.KeyFrames, 
                            &particles[i]))
                        {
                            // Removal swaps the last particle into slot i. This keeps the live
                            // range packed at the front but does not keep particle order.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // After a loopback, NextKeyFrame has reset ElapsedTime to zero.
                            // Subtracting t here and adding it back on reprocessing leaves the
                            // restarted particle at age zero, and it is then stepped by t.
                            particles[i].ElapsedTime -= t;
                        }

                        // Step back so this slot is processed again. It now holds either the
                        // swapped-in last particle or the same particle aimed at its next
                        // keyframe. t was taken back above, so that particle is aged by t once.
                        i--;
                    }
                }

                // Prepare runs before any Emit call in InitParticle this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // The limit is clamped to layer.Capacity. Spawns write to
                // particles[ParticlesCount] only while the count is below this limit.
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }

                for (int iem = 0; iem < layer.EmittersCount; ++iem)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[iem];

                    // Pending counts are drained with delta 0, at the current emitter position and
                    // with no pre-aging. If the limit stops the loop, the remaining count stays on
                    // the context for a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(
                            random,
                            layer,
                            ref emitterContext,
                            in origin,
                            in transform,
                            &particles[layer.ParticlesCount],
                            0.0F);

                        // NextKeyFrame moves the fresh particle from keyframe 0 toward keyframe 1
                        // and computes its deltas.
                        NextKeyFrame(
                            random, 
                            in layer.Emitter, 
                            layer.KeyFrames, 
                            &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the time between spawns, not as a count per second.
                // Timed emission runs only when it is positive.
                float emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0.0F)
                {
                    for (int iem = 0; iem < layer.EmittersCount; ++iem)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[iem];

                        // The context's elapsed time advances before the checks below. A context
                        // that is skipped still moves through its duration and start/end window.
                        float emitTime = emitterContext.ElapsedTime += t;
                        // A context that failed its probability roll never emits over time.
                        if (emitTime < 0)
                        {
                            continue;
                        }

                        // A Duration of exactly -1 means no time limit.
                        if (emitterEnvironment.Duration != -1.0F && emitTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }
                        
                        // The window is given as fractions of the context's LifeTime. Start 0.2
                        // and end 0.8 with LifeTime 5 allow emission only between ages 1 and 4.
                        // While skipped, EmitCount does not grow, so no backlog builds up.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0F || emitterEnvironment.EndEmitTimePercent != 1.0F)
                        {
                            float start = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float end = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries the time accumulated since the last spawn. For
                        // example, rate 0.1, EmitCount 0.05 and t 0.16 give 0.21. That spawns two
                        // particles with leftover ages 0.11 and 0.01, and 0.01 is carried over.
                        float newParticleAge = emitterContext.EmitCount + t;

                        while (newParticleAge >= emissionRate 
                            && layer.ParticlesCount < particleLimit)
                        {
                            newParticleAge -= emissionRate;

                            // The leftover age sets the delta fraction. With age 0.11 and t 0.16
                            // the delta is 0.6875, so older spawns start nearer the previous
                            // emitter position.
                            InitParticle(
                                random,
                                layer,
                                ref emitterContext,
                                origin,
                                transform,
                                &particles[layer.ParticlesCount],
                                newParticleAge * inverseT);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The particle is pre-aged by its leftover time. If that passes a
                            // keyframe start, it advances to further keyframes. The zero-time
                            // calls only recheck the new target. A particle with no next keyframe
                            // is not counted, so its slot is reused by the next spawn.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, newParticleAge);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if(kept)
                            {
                                // The particle is stepped by the whole leftover age, so it has
                                // moved as far as it would have since its spawn moment.
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], newParticleAge);

                                layer.ParticlesCount++;
                            }
                        }

                        // This happens when the particle limit ended the loop early. Only the part
                        // under one interval is kept, so 0.35 with rate 0.1 keeps 0.05 and avoids
                        // a burst once room frees up.
                        if (newParticleAge >= emissionRate)
                        {
                            newParticleAge %= emissionRate;
                        }

                        emitterContext.EmitCount = newParticleAge;
                    }
                }
            }
        }

        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            // KeyFrameIndex points at the keyframe being moved toward. With LifeTime 2 and a
            // target StartTimePercent of 0.5, this returns true until the age reaches 1.0.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are scaled per component by scale.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
        {
            // Color and size move linearly with the per-second deltas that NextKeyFrame set for
            // the current keyframe span.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // av starts as default so it is assigned even when Position is zero. It is then reused
            // for the magnetic force.
            Vector2D p, v, av = default;
            float t;

            p.X = Vector2D.Zero.X;
            p.Y = Vector2D.Zero.Y;

            // Radial and tangential acceleration depend on the direction of the offset from
            // EmitPosition. They are skipped at zero offset, where that direction cannot be
            // normalized. (y, -x) is perpendicular to the radial unit vector.
            if (particle->Position.X != Vector2D.Zero.X || particle->Position.Y != Vector2D.Zero.Y)
            {
                Vector2D.Normalize(in particle->Position, out av);
                Vector2D currentTAN = new Vector2D(av.Y, -av.X);

                av.X *= particle->RadialAccel;
                av.Y *= particle->RadialAccel;
                currentTAN.X *= particle->TangentialAccel;
                currentTAN.Y *= particle->TangentialAccel;

                p.X = av.X + currentTAN.X;
                p.Y = av.Y + currentTAN.Y;
            }

            p.X += context->Gravity.X;
            p.Y += context->Gravity.Y;
            // The magnetic pull grows with the distance from the particle's world position to
            // MagneticPoint. Air resistance opposes the current velocity in proportion to its
            // size.
            av.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            av.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in p, in av, out p);
            v.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            v.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in p, in v, out p);

            // Velocity is updated first, and position then uses the new velocity. Wind is added to
            // position directly, so it never builds up in Direction.
            particle->Direction.X += p.X * timeInSeconds;
            particle->Direction.Y += p.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend factor grows with age. Age 1, LifeTime 2 and BlendAlphaMultiplier 0.5 give
            // 0.25 toward BlendPosition.
            t = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, t, out particle->RenderPosition);
        }

        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle15974472* particle)
        {
            // On the last keyframe the particle either dies (false) or restarts its keyframe
            // sequence with its age reset to zero. A particle with no lifetime dies even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0F)
                {
                    return false;
                }

                // A looping particle keeps its current color, size and frame values, and
                // interpolates from them toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0F;
            }

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            
            // The flags come from the keyframe being left, so that keyframe decides which channels
            // animate toward the next one. Unflagged channels get delta 0 and hold their value.
            ParticlesFlags flags = keyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            float invStepTime;
            float v;
            float temp1;
            float temp2;
            float temp3;
            float temp4;

            // Each delta is (target - current) divided by the time left until the next keyframe
            // starts. For example, ColorR 0.2, target 1.0 times mask 0.5, and next start 0.5 times
            // LifeTime 2 = 1.0 at age 0.2 give 0.3 / 0.8 = 0.375 per second. This reaches 0.5
            // exactly at age 1.0.
            invStepTime = 1.0F / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                v = 1.0F - random.NextFloat() * 2.0F;
                temp1 = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (temp1 + nextKeyFrame.ColorVariance.R * v - particle->ColorR) * invStepTime;
            }
            else
            {
                particle->DeltaColorR = 0.0F;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                v = 1.0F - random.NextFloat() * 2.0F;
                temp2 = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (temp2 + nextKeyFrame.ColorVariance.G * v - particle->ColorG) * invStepTime;
            }
            else
            {
                particle->DeltaColorG = 0.0F;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                v = 1.0F - random.NextFloat() * 2.0F;
                temp3 = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (temp3 + nextKeyFrame.ColorVariance.B * v - particle->ColorB) * invStepTime;
            }
            else
            {
                particle->DeltaColorB = 0.0F;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                v = 1.0F - random.NextFloat() * 2.0F;
                temp4 = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (temp4 + nextKeyFrame.ColorVariance.A * v - particle->ColorA) * invStepTime;
            }
            else
            {
                particle->DeltaColorA = 0.0F;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                v = 1.0F - random.NextFloat() * 2.0F;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * v - particle->SizeX) * invStepTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0F;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                v = 1.0F - random.NextFloat() * 2.0F;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * v - particle->SizeY) * invStepTime;
            }
            else
            {
                particle->DeltaSizeY = 0.0F;
            }

            // One value is drawn whatever the Frame flag says, so both branches use the same
            // number of draws.
            v = 1.0F - random.NextFloat() * 2.0F;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed is set so that Frame reaches the next keyframe's
                // value at its start time. Without the flag, a fresh emitter speed is rolled.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * v - particle->Frame) * invStepTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
            }

            return true;
        }
    }
}
