/*
 * Runs the per-frame life cycle of one particle layer whose particles carry ColorB, ColorA, SizeX
 * and Rotate values that change between keyframes. Update ages and integrates the live particles,
 * moves on or removes those that reach a keyframe, then spawns new ones from each emitter
 * context's accumulated time. The layer's ParticleLimit and Capacity cap emission, and each
 * context's duration and emit window shape it. One random generator serves every step, so the
 * number and order of draws decide which particles a seed produces.
 */
using Evtero.Utils;
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

#pragma warning disable CS0809, CS0169

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1507576 : LayerUpdater
    {
        /// <summary>
        /// Update casts the layer's byte buffer to Particle1507400 records of this size, so the
        /// buffer must be laid out for the same struct.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle1507400);

        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1507400* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            float rnd;
            // 1 - 2u turns the random value u into a signed factor, so each base value is spread
            // by up to its variance on either side when u lies in 0..1. The same pattern is used
            // for every property below.
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D emitOffset = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitOffset);
            Vector2D.Multiply(in emitOffset, delta, out emitOffset);
            Vector2D.Add(in emitterContext.Position, in emitOffset, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D position);
            rnd = random.NextFloat();
            position.X += ((rnd * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            rnd = random.NextFloat();
            position.Y += ((rnd * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // The offset goes through transform's linear map (A x + B y, C x + D y). The heading
            // below uses the same map, so the initial direction turns and scales together with the
            // position.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Scaling the transformed heading by speed makes Direction the particle's velocity in
            // units per second; StepParticle then accelerates and integrates it.
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // ColorB, ColorA, SizeX and Rotate are seeded here from keyframe 0 plus variance. The
            // NextKeyFrame call that follows InitParticle in Update then sets their rates toward
            // keyframe 1.
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rnd;
        }

        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            // Pinning ParticlesData keeps the array from moving while raw particle pointers into
            // it are used for the rest of the update.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle1507400* particles = (Particle1507400*)particlesData;
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                // Gravity is combined with scale once per frame into the stack context that every
                // StepParticle call below reads.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Live pass: each particle is aged by the whole frame. While it is still
                    // before the start of the keyframe it is heading to, it is integrated over
                    // that frame.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + i, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                // Prepare runs once per frame, after the live pass and before any Emit call made
                // through InitParticle.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // New particles are written only below this bound, the smaller of ParticleLimit
                // and the buffer Capacity. Emission therefore stops at Capacity even when
                // ParticleLimit is larger.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window check is skipped for the default 0..1 range. Otherwise
                        // emission happens only while elapsed time lies between the two fractions
                        // of the context's LifeTime: 0.25 and 0.5 of 4 s gives 1 s to 2 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                            emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startEmitTime =
                                emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime =
                                emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime ||
                                emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        float emittedTime = emitterContext.EmitCount + timeInSeconds;
                        while (emittedTime >= emissionRate &&
                               layer.ParticlesCount < particleLimit)
                        {
                            emittedTime -= emissionRate;
                            // The leftover is how long ago in this frame the particle was born.
                            // Dividing it by the frame time gives the delta InitParticle
                            // interpolates with, for example 0.013 / 0.016 = 0.8125.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emittedTime * invTimeInSeconds);
                            // A new particle starts at index 0, so this moves it to keyframe 1 and
                            // sets its rates for the first segment before it is aged.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emittedTime);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Integrating over the leftover time puts the particle where it
                                // would be had it been born mid-frame. Only then is it counted, so
                                // a particle that was not kept is overwritten by the next
                                // emission.
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emittedTime);
                                layer.ParticlesCount++;
                            }
                        }

                        if (emittedTime >= emissionRate)
                        {
                            emittedTime %= emissionRate;
                        }

                        // Storing the remainder carries the part of an interval not yet used into
                        // the next frame, so the long-run rate holds even when frame times vary.
                        emitterContext.EmitCount = emittedTime;
                    }
                }
            }
        }

        protected unsafe bool ProcessLifeTime(Particle1507400* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D scaleValue = scale;
            Vector2D gravity = environment.Gravity;
            Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds in explicit steps: the changing values move by
        /// their per-second rates, acceleration changes the velocity, and the new velocity moves
        /// the position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1507400* particle, float timeInSeconds)
        {
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D radialVector = new Vector2D();
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out radialVector);
                // (y, -x) is the radial unit vector turned a quarter turn. For an offset of (3,4),
                // the radial vector is (0.6,0.8) and the tangent is (0.8,-0.6).
                Vector2D tangentialVector = new Vector2D(radialVector.Y, -radialVector.X);
                radialVector.X *= particle->RadialAccel;
                radialVector.Y *= particle->RadialAccel;
                tangentialVector.X *= particle->TangentialAccel;
                tangentialVector.Y *= particle->TangentialAccel;
                radialVector.X = radialVector.X + tangentialVector.X;
                radialVector.Y = radialVector.Y + tangentialVector.Y;
            }
            radialVector.X = radialVector.X + context->Gravity.X;
            radialVector.Y = radialVector.Y + context->Gravity.Y;

            // Velocity is updated before position, so this frame's acceleration already affects
            // this frame's movement.
            particle->Direction.X += radialVector.X * timeInSeconds;
            particle->Direction.Y += radialVector.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(
            XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle1507400* particle)
        {
            // At the last keyframe the particle ends, unless Loopback is set, there are at least
            // two keyframes and LifeTime is positive. In that case it restarts from keyframe 0
            // with its age reset, replaying the first segment.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, before the index advances, so each
            // keyframe decides which values change during the segment that follows it.
            ParticlesFlags particlesFlags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float invTimeLeft = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rnd;
            if ((particlesFlags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                float value = keyFrame.Color.B;
                particle->DeltaColorB = ((value + keyFrame.ColorVariance.B * rnd) - particle->ColorB) * invTimeLeft;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            if ((particlesFlags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                float value = keyFrame.Color.A;
                particle->DeltaColorA = ((value + keyFrame.ColorVariance.A * rnd) - particle->ColorA) * invTimeLeft;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((particlesFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                particle->DeltaSizeX = ((keyFrame.Size.X + keyFrame.SizeVariance.X * rnd) - particle->SizeX) * invTimeLeft;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((particlesFlags & ParticlesFlags.Rotate) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
                // Rotate follows the same rule as the other values. From 0 toward 90 with 2 s left
                // in the segment, DeltaRotate is 45 per second.
                particle->DeltaRotate = ((keyFrame.Rotate + keyFrame.RotateVariance * rnd) - particle->Rotate) * invTimeLeft;
            }
            else
            {
                // An unflagged value keeps its current level for the whole segment.
                particle->DeltaRotate = 0.0f;
            }

            return true;
        }
    }
}
