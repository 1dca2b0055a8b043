/*
 * Runs one layer of a keyframed particle effect whose particles hold a lifetime, a fixed offset
 * from their emit point, an RGBA color, one size value and a rotation. Update turns the frame time
 * into seconds, then ages every live particle and either steps it, moves it to its next keyframe
 * or removes it. After that, each emitter context spawns new particles at a fixed interval, up to
 * the particle limit. The particles sit packed in the layer's byte buffer as Particle1556480
 * records, and the first ParticlesCount of them are live. Each keyframe change sets per-second
 * deltas that StepParticle adds linearly, and KeyFrames must hold at least one entry because
 * InitParticle reads index 0.
 */
using System.Runtime.CompilerServices;

using Evtero.Particles;
using Evtero.Particles.Emotion;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1556480 : LayerUpdater
    {
        /// <summary>
        /// The byte size of one record, which is the layout Update reads ParticlesData as.
        /// </summary>
        public override unsafe int ParticleSize { get => sizeof(Particle1556480); }

        /// <summary>
        /// Fills the record at particle with a new particle. delta is the spawn's age as a fraction
        /// of the frame, and it places EmitPosition that far back from the emitter's current
        /// position toward its previous one, so particles spawned in one frame spread along the
        /// emitter's path instead of stacking.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1556480* particle, float delta)
        {
            Vector2D positionRandom = default, particlePos;

            ref Emitter emitter = ref layer.Emitter;

            // 1 - 2r turns a random r into a signed factor: r = 0.25 gives 0.5, so LifeTime 2 with
            // LifeTimeVariance 0.4 gives 2.2 seconds.
            float variance = 1f - random.NextFloat() * 2f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;

            // The particle starts at keyframe 0 with no age; the NextKeyFrame call that follows in
            // Update moves it toward keyframe 1 using the start values set here.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D emitDelta = Vector2D.Zero;
            // EmitPosition = Position + (PrevPosition - Position) * delta: with Position (10, 0),
            // PrevPosition (0, 0) and delta 0.25 it lands at (7.5, 0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitDelta);
            Vector2D.Multiply(in emitDelta, delta, out emitDelta);
            Vector2D.Add(in emitterContext.Position, in emitDelta, out particle->EmitPosition);

            // The emitter function gives the shape offset; Update calls Prepare on it once before
            // any Emit.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out particlePos);

            positionRandom.X = random.NextFloat();
            // Adds jitter of up to PositionVariance either way, then shifts by the emitter's place
            // relative to origin.
            particlePos.X += (positionRandom.X * 2f - 1f) * emitter.PositionVariance.X;
            particlePos.X += emitter.EmitterPosition.X - origin.X;

            positionRandom.Y = random.NextFloat();
            particlePos.Y += (positionRandom.Y * 2f - 1f) * emitter.PositionVariance.Y;
            particlePos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 linear part of transform is applied here; the world offset enters
            // through EmitPosition when RenderPosition is summed.
            particle->Position.X = transform.A * particlePos.X + transform.B * particlePos.Y;
            particle->Position.Y = transform.C * particlePos.X + transform.D * particlePos.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // color

            variance = 1f - random.NextFloat() * 2f;
            // Start color is keyframe 0's color plus a separate random variance per channel.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            // size
            variance = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;

            // rotate
            variance = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;
        }

        /// <summary>
        /// Advances the layer by frameTime milliseconds in two passes: live particles first, then
        /// spawns, which are stepped only by their own leftover age, so no particle is stepped
        /// twice in one call.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // 16 ms gives time 0.016 s and rtime 62.5, which InitParticle's delta uses to turn
            // leftover seconds into a fraction of the frame.
            float time = frameTime * 0.001f;
            float rtime = 1f / time;
            
            layer.ElapsedTime += time;

            // Pins the byte array so its address stays fixed while particle pointers into it are
            // used.
            fixed (byte* dataPtr = layer.ParticlesData)
            {
                Particle1556480* particle = (Particle1556480*)dataPtr;

                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle's age is still before its target keyframe's start,
                    // so it only needs a step.
                    if (ProcessLifeTime(&particle[i], layer.KeyFrames, time))
                        StepParticle(in layer.PhysicsEnvironment, context, &particle[i], time);
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[i]))
                        {
                            // Swap-remove: the last live record is copied into slot i and the
                            // count shrinks, so particle order is not kept.
                            layer.ParticlesCount--;
                            particle[i] = particle[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time just added, so the retry through i-- adds it
                            // only once.
                            particle[i].ElapsedTime -= time;
                        }
                        // Reprocesses slot i: either the swapped-in particle, which has not aged
                        // yet this frame, or the same particle against its new keyframe, so
                        // several short keyframes can pass in one frame.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit becomes a large uint here and is then cut to Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // Each spawn uses up rate seconds of banked time, so rate is seconds per particle:
                // 0.01 gives 100 per second, and zero or less turns emission off.
                float rate = environment.EmissionRate;

                if (rate > 0)
                {
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitter = ref emitterContexts[j];

                        // The context's age advances before any check, so Duration and the emit
                        // window below measure its whole age.
                        float elapsedTime = emitter.ElapsedTime = emitter.ElapsedTime + time;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means the context emits for as long as it runs.
                        if (environment.Duration == -1f || elapsedTime <= environment.Duration)
                        {
                            // With StartEmitTimePercent 0.2, EndEmitTimePercent 0.8 and LifeTime
                            // 5, it emits only from 1 s to 4 s; the continue skips storing
                            // EmitCount, so time outside the window is not banked.
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                            {
                                float startEmitDT = environment.StartEmitTimePercent * emitter.LifeTime;
                                float endEmitDT = environment.EndEmitTimePercent * emitter.LifeTime;

                                if (emitter.ElapsedTime < startEmitDT || emitter.ElapsedTime > endEmitDT)
                                    continue;
                            }

                            // Banked 0.007 plus time 0.016 gives 0.023; with rate 0.01 two
                            // particles spawn, aged 0.013 and 0.003, and 0.003 is kept.
                            var emitCnt = emitter.EmitCount + time;

                            while (emitCnt >= rate && layer.ParticlesCount < particleLimit)
                            {
                                emitCnt -= rate;

                                // emitCnt after the subtraction is this spawn's age within the
                                // frame, so earlier spawns are older.
                                InitParticle(random, layer, ref emitter, in origin, in transform, &particle[layer.ParticlesCount], emitCnt * rtime);

                                // Moves the new particle toward keyframe 1 and sets its deltas;
                                // with only one keyframe this returns false and it stays on
                                // keyframe 0.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, emitCnt);
                                // Passing 0 re-tests the age against the new target without aging
                                // the particle again.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, context, &particle[layer.ParticlesCount], emitCnt);

                                    // A particle that was not kept stays past ParticlesCount, and
                                    // the next spawn overwrites it.
                                    layer.ParticlesCount++;
                                }
                            }

                            // Only true when the particle limit stopped the loop; whole intervals
                            // are dropped, so rate 0.01 and 0.035 leaves 0.005 and a later free
                            // slot causes no burst.
                            if (emitCnt >= rate)
                                emitCnt %= rate;

                            emitter.EmitCount = emitCnt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe the particle is moving toward; with StartTimePercent
        /// 0.5 and LifeTime 2 the particle stays on it until its age reaches 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1556480* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Adds each per-second delta times the step; Position is not changed here, so
        /// RenderPosition is rebuilt from the offset set at spawn.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext *context, Particle1556480* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas that reach that
        /// keyframe's values at its start time; it returns false at the last keyframe unless a loop
        /// reset is allowed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1556480* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // A loop needs Loopback, two or more keyframes and a positive lifetime.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                // The reset to keyframe 0 with no age lets the code below move it toward keyframe
                // 1 again.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 ref_keyframe = ref keyframes[particle->KeyFrameIndex];

            // The flags come from the keyframe being left, so a flag set on keyframe k makes that
            // value move between k and k + 1.
            ParticlesFlags propFlags = ref_keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            float variance;
            // Inverse of the time left until the target keyframe: StartTimePercent 0.5, LifeTime 2
            // and age 0.2 leave 0.8 s, so rdt is 1.25.
            float rdt = 1f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Alpha 1 moving to 0 over that 0.8 s gives a delta of -1.25 per second; an unset flag
            // gives 0, which holds the value, and only set flags draw random numbers.
            if ((propFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float xDeltaColorRed = keyframe.Color.R;
                particle->DeltaColorR = (xDeltaColorRed + keyframe.ColorVariance.R * variance
                    - particle->ColorR) * rdt;
            }
            else
                particle->DeltaColorR = 0;

            if ((propFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float xDeltaColorGreen = keyframe.Color.G;
                particle->DeltaColorG = (xDeltaColorGreen + keyframe.ColorVariance.G * variance
                    - particle->ColorG) * rdt;
            }
            else
                particle->DeltaColorG = 0;

            if ((propFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float xDeltaColorBlue = keyframe.Color.B;
                particle->DeltaColorB = (xDeltaColorBlue + keyframe.ColorVariance.B * variance
                    - particle->ColorB) * rdt;
            }
            else
                particle->DeltaColorB = 0;

            if ((propFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float xDeltaColorAlpha = keyframe.Color.A;
                // calculate
                particle->DeltaColorA = (xDeltaColorAlpha + keyframe.ColorVariance.A * variance
                    - particle->ColorA) * rdt;
            }
            else
                particle->DeltaColorA = 0;

            // size
            if ((propFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                // calculate
                particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * variance
                    - particle->SizeX) * rdt;
            }
            else
                particle->DeltaSizeX = 0;

            // rotate
            if ((propFlags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (keyframe.Rotate + keyframe.RotateVariance * variance
                    - particle->Rotate) * rdt;
            }
            else
                particle->DeltaRotate = 0;

            // Also returns true after a loop reset.
            return true;
        }
    }
}
