/*
 * Three layer updaters advance a particle layer by one frame, each over its own particle struct
 * stored in the raw byte buffer layer.ParticlesData. Update first ages every live particle with
 * ProcessLifeTime and moves it with StepParticle while it is still heading toward its target
 * keyframe. Once that target is passed, Update calls NextKeyFrame, which either picks the next
 * target or signals that the particle is to be removed. Update then lets each emitter context
 * spend its accumulated time on new particles, built by InitParticle and brought up to their
 * starting age by the same three helpers. The classes differ in the channels they interpolate:
 * alpha and width, width with an animation frame, or width alone.
 */
using System.Runtime.CompilerServices;
using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Updater whose particles interpolate an alpha channel and a width between keyframes; the
    /// starting velocity is the emit direction alone, with no speed factor.
    /// </summary>
    public class LayerUpdater1179800 : LayerUpdater
    {
        /// <summary>
        /// Update indexes ParticlesData as an array of this struct with indices below
        /// layer.Capacity, so the byte buffer is expected to hold Capacity times this many bytes.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1179656);

        /// <summary>
        /// Fills a fresh slot with lifetime, keyframe reset, world emit point, local offset,
        /// direction and the keyframe-0 values of alpha and width. delta is the particle's leftover
        /// emit time divided by the frame time, so 0 places it at the emitter's current position
        /// and larger values reach back toward PrevPosition. The slopes toward keyframe 1 are not
        /// set here; Update calls NextKeyFrame right after this.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1179656* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            // set life time
            float vvv;
            // 1 - 2r maps a NextFloat value r in [0, 1) to (-1, 1], a symmetric spread; with
            // LifeTime 2 and LifeTimeVariance 0.5 the lifetime falls in (1.5, 2.5].
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * vvv);

            // reset the interpolation
            particle->KeyFrameIndex = 0;
            // Index 0 with age 0 means the particle sits on keyframe 0, so the following
            // NextKeyFrame call makes keyframe 1 its target.
            particle->ElapsedTime = 0.0f;

            // compute emit position
            Vector2D i;
            // Interpolates from the emitter's current position toward its previous one by delta:
            // with Position (10, 0), PrevPosition (0, 0) and delta 0.25 the emit point is (7.5,
            // 0). Particles born within one frame are thus spread along the emitter's path instead
            // of stacking on one point.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out i);
            Vector2D.Multiply(in i, delta, out i);
            Vector2D.Add(in emitterContext.Position, in i, out particle->EmitPosition);

            // emit a new particle
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D temp);

            // apply position 
            float v;
            v = random.NextFloat();
            // Adds a uniform offset in [-PositionVariance, PositionVariance) on each axis, then
            // the emitter's position relative to origin, all still before the transform.
            temp.X += (v * 2.0f - 1.0f) * emitter.PositionVariance.X;
            temp.X += emitter.EmitterPosition.X - origin.X;
            v = random.NextFloat();
            temp.Y += (v * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            temp.Y += emitter.EmitterPosition.Y - origin.Y;

            // apply transform
            particle->Position.X = (transform.A * temp.X + transform.B * temp.Y);
            // Only the 2x2 part of the matrix is applied, so the offset is rotated, scaled or
            // skewed but not translated; the translation comes from EmitPosition.
            particle->Position.Y = (transform.C * temp.X + transform.D * temp.Y);

            // transform emitter position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            // Position stays relative to EmitPosition for the particle's whole life, and
            // StepParticle rebuilds RenderPosition from the two after every step.
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // apply angle
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            // ToRadians implies Angle is given in degrees; CosSin yields a unit vector, and since
            // no speed is applied in this updater the starting velocity has length 1 before the
            // matrix.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * vvv), out float dirX, out float dirY);

            // rotate
            particle->Direction.X = (transform.A * dirX + transform.B * dirY);
            // The direction passes through the same 2x2 matrix as the offset, so velocity and
            // position share one frame of reference.
            particle->Direction.Y = (transform.C * dirX + transform.D * dirY);

            // apply color A
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            // Alpha starts at keyframe 0's value plus its spread; KeyFrames must hold at least one
            // entry, or this indexing throws.
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * vvv;

            // apply size x
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * vvv;
        }

        /// <summary>
        /// frameTime is scaled by 0.001 into the unit that the particle and emitter timers use.
        /// Live particles are advanced before any new ones are emitted, so a newborn particle is
        /// not stepped by the full frame; it receives only its leftover time from the emit loop.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float updatesTime = frameTime * 0.001f;
            // Turns a leftover emit time into a fraction of this frame for the position blend in
            // InitParticle.
            float emitFactor = 1 / updatesTime;

            layer.ElapsedTime += updatesTime;

            fixed (byte* _particlesData = layer.ParticlesData)
            {
                // Get the particle buffer
                Particle1179656* particles = (Particle1179656*)_particlesData;

                // Transform the physics environment parameters
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                // The context lives on the stack for this call only, is filled once, and is then
                // shared by every StepParticle call below, for old and new particles alike.
                physicsContext->ElapsedTime = layer.ElapsedTime;
                // Gravity is combined with the render scale here once, so StepParticle reads the
                // scaled value directly.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // Update the particles
                for (int id = 0; id < layer.ParticlesCount; id++)
                {
                    // Move it!
                    if (ProcessLifeTime(&particles[id], layer.KeyFrames, updatesTime))
                    {
                        // The age is still below the target keyframe's start time, so the particle
                        // moves by the full frame time.
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[id], updatesTime);
                    }
                    else
                    {
                        // The target keyframe has been reached or passed: move on to the next one,
                        // or drop the particle by moving the last live one into its slot.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[id]))
                        {
                            // remove this particle
                            layer.ParticlesCount--;
                            // move the last particle to this position
                            particles[id] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime already added updatesTime; taking it back lets the
                            // re-run add it once more against the new target. Example: LifeTime 2,
                            // targets at 50% and 100%, age 0.95, frame 0.1: 1.05 passes the 1.0
                            // target, NextKeyFrame makes 2.0 the target, the age returns to 0.95,
                            // and the re-run reaches 1.05 below 2.0 and steps by 0.1. After a
                            // loopback the age was set to 0, so it goes to -0.1 and the re-run
                            // lands on 0.
                            particles[id].ElapsedTime -= updatesTime;
                        }
                        // Re-runs this slot: after a removal it holds the particle moved from the
                        // end, which has not been processed this frame; after an advance it is the
                        // same particle checked against its new target. The swap removal does not
                        // keep particle order.
                        id--;
                    }
                }

                // Called once per Update, before any Emit call of this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Clamped to layer.Capacity because ParticlesCount serves directly as the write
                // index into the particle buffer.
                uint particlesLimit = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);
                if (particlesLimit > layer.Capacity)
                {
                    particlesLimit = layer.Capacity;
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // A rate of zero or below turns emission off for the frame, and the contexts keep
                // their ElapsedTime and EmitCount untouched.
                if (emissionRate > 0)
                {
                    // Each context keeps its own clock and counter, but all share one buffer and
                    // one limit, so contexts earlier in the array can take the remaining room.
                    for (int eci = 0; eci < layer.EmittersCount; eci++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[eci];

                        // increment time
                        if (((emitterContext.ElapsedTime += updatesTime) > emitterEnvironment.Duration) && emitterEnvironment.Duration != -1f)
                        {
                            // The context's age grows inside the condition even when Duration is
                            // -1, which marks endless emission; past a finite Duration the context
                            // stops emitting and its EmitCount is left as it was.
                            continue;
                        }
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        // The emit window is given as fractions of the context's LifeTime, and the
                        // defaults 0 and 1 skip the check; with LifeTime 4 and fractions 0.25 and
                        // 0.75, emission happens only while the context age lies within [1, 3].
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // accumulate count
                        float emitCounter = emitterContext.EmitCount + updatesTime;
                        // emitCounter holds time, and each particle costs emissionRate of it, so
                        // the rate acts as the interval between particles. Example: EmitCount
                        // 0.02, frame 0.16, rate 0.05 gives 0.18, and three particles are made
                        // with leftovers 0.13, 0.08 and 0.03, which become their starting ages;
                        // 0.03 is carried into the next frame.
                        while (emitCounter >= emissionRate && layer.ParticlesCount < particlesLimit)
                        {
                            // subtract
                            emitCounter -= emissionRate;
                            
                            // store the particle
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCounter * emitFactor);

                            // update keyframe
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // initialize the particle
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCounter);
                            // InitParticle wrote slot ParticlesCount and NextKeyFrame made
                            // keyframe 1 the target. The particle is aged by its leftover time,
                            // and if that already passes the target, further keyframes are taken
                            // with no extra time until one lies ahead or none remain.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A particle that died during this catch-up is not counted, so the
                            // next particle overwrites its slot, though it still used up one
                            // emissionRate of the counter.
                            if (kept)
                            {
                                // Moves the particle by its leftover time, so one born 0.13 into
                                // the past is 0.13 further along its path than one born now.
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCounter);
                                layer.ParticlesCount++;
                            }
                        }

                        // Adjust last remains
                        if (emitCounter >= emissionRate)
                        {
                            // Reached only when the particle limit stopped the loop; whole
                            // intervals that could not be used are dropped, so no backlog bursts
                            // out once room frees up. Example: 0.18 with rate 0.05 becomes 0.03.
                            emitCounter %= emissionRate;
                        }

                        // update the particle system
                        emitterContext.EmitCount = emitCounter;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and reports whether the age is still below the start
        /// time of its target keyframe, StartTimePercent times LifeTime. With LifeTime 2, target
        /// 0.5 and age 0.9 plus 0.2 it returns false, since 1.1 is not below 1.0. The time is added
        /// even when false is returned, which is why Update subtracts it again before re-running
        /// the slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool ProcessLifeTime(Particle1179656* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return (particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime));
        }

        /// <summary>
        /// Fills the per-update context from the layer's physics settings; Gravity is the only
        /// value derived here, taken through Vector2D.Multiply with scale.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Advances one particle by the given time: alpha and width follow the slopes set by
        /// NextKeyFrame, then gravity changes velocity before velocity moves position, so the new
        /// velocity already counts in this step. Example: velocity (0, 0), gravity (0, 10), time
        /// 0.1 gives velocity (0, 1) and a move of 0.1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1179656* particle, float timeInSeconds)
        {
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D acceleration = Vector2D.Zero;
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // transform emitter position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Makes the next keyframe the target and computes slopes so that each flagged channel
        /// reaches its target value, with a fresh random spread, just as the age reaches that
        /// keyframe's start time. Returns false only when the particle is to be removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1179656* particle)
        {
            // At the last keyframe there is nowhere to interpolate to. Without Loopback, or with
            // no lifetime, the particle dies. With Loopback the age and index restart at 0, and
            // the code then continues with the transition from keyframe 0 to keyframe 1.
            if (particle->KeyFrameIndex >= (keyframes.Length - 1))
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // The flags of the keyframe being left, not of the one ahead, choose which channels
            // change on the way to the next.
            ParticlesFlags updateFlags = keyframes[particle->KeyFrameIndex].UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the time left until the new target: with LifeTime 2, StartTimePercent
            // 0.5 and age 0.2 it is 1 / 0.8 = 1.25.
            float invMillisecondsToNextKeyFrame = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float variance;

            // color:a
            if ((ParticlesFlags.ColorA & updateFlags) != 0)
            {
                variance  = 1.0f - (random.NextFloat() * 2.0f);

                float target = nextKeyFrame.Color.A;
                // Slope = (target + spread - current) times the reciprocal: from alpha 1 to target
                // 0 with 0.8 left it is -1.25 per unit time, and StepParticle reaches 0 after 0.8.
                particle->DeltaColorA = (target + (nextKeyFrame.ColorVariance.A * variance) - particle->ColorA) * invMillisecondsToNextKeyFrame;
            }
            else
            {
                // An unflagged channel holds its current value until the next keyframe.
                particle->DeltaColorA = 0.0f;
            }

            // size:x
            if ((ParticlesFlags.SizeX & updateFlags) != 0)
            {
                variance = 1.0f - (random.NextFloat() * 2.0f);

                particle->DeltaSizeX = (nextKeyFrame.Size.X + (nextKeyFrame.SizeVariance.X * variance) - particle->SizeX) * invMillisecondsToNextKeyFrame;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            return true;
        }
    }

    /// <summary>
    /// Updater whose particles interpolate a width and an animation frame; the starting velocity is
    /// the emit direction times a randomized speed.
    /// </summary>
    public class LayerUpdater5243064 : LayerUpdater
    {
        public override unsafe int ParticleSize => sizeof(Particle5242888);

        /// <summary>
        /// Follows the same steps as the first updater's InitParticle, adding Speed to the
        /// direction and a starting Frame and FrameSpeed; width and frame start from keyframe 0.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5242888* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            // set life time
            float vvv;
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * vvv);

            // reset the interpolation
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // compute emit position
            Vector2D i;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out i);
            Vector2D.Multiply(in i, delta, out i);
            Vector2D.Add(in emitterContext.Position, in i, out particle->EmitPosition);

            // emit a new particle
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D temp);

            // apply position 
            float v;
            v = random.NextFloat();
            temp.X += (v * 2.0f - 1.0f) * emitter.PositionVariance.X;
            temp.X += emitter.EmitterPosition.X - origin.X;
            v = random.NextFloat();
            temp.Y += (v * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            temp.Y += emitter.EmitterPosition.Y - origin.Y;

            // apply transform
            particle->Position.X = (transform.A * temp.X + transform.B * temp.Y);
            particle->Position.Y = (transform.C * temp.X + transform.D * temp.Y);

            // transform emitter position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // apply angle/speed
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            float angle = emitter.Angle + emitter.AngleVariance * vvv;
            MathHelper.CosSin(MathHelper.ToRadians(angle), out float dirX, out float dirY);
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            // Speed scales the unit direction before the matrix, so Speed 100 with SpeedVariance
            // 20 gives a length in (80, 120], which the matrix may then stretch.
            float speed = emitter.Speed + emitter.SpeedVariance * vvv;

            // rotate
            dirX *= speed;
            dirY *= speed;
            particle->Direction.X = (transform.A * dirX + transform.B * dirY);
            particle->Direction.Y = (transform.C * dirX + transform.D * dirY);

            // apply size x
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * vvv;

            // frame
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            // Frame starts at keyframe 0's frame plus its spread; FrameSpeed is how far Frame
            // advances per unit time in StepParticle until NextKeyFrame replaces it.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * vvv;

            vvv = 1.0f - (random.NextFloat() * 2.0f);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * vvv;
        }

        /// <summary>
        /// Same flow as the other updaters: live particles are aged, moved or retired first, then
        /// each emitter context emits into the free slots.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float updatesTime = frameTime * 0.001f;
            float emitFactor = 1 / updatesTime;

            layer.ElapsedTime += updatesTime;

            fixed (byte* _particlesData = layer.ParticlesData)
            {
                // Get the particle buffer
                Particle5242888* particles = (Particle5242888*)_particlesData;

                // Transform the physics environment parameters
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // Update the particles
                for (int id = 0; id < layer.ParticlesCount; id++)
                {
                    // Move it!
                    if (ProcessLifeTime(&particles[id], layer.KeyFrames, updatesTime))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[id], updatesTime);
                    }
                    else
                    {
                        // Target reached: move on to the next keyframe, or remove the particle by
                        // moving the last live one into this slot.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[id]))
                        {
                            // remove this particle
                            layer.ParticlesCount--;
                            // move the last particle to this position
                            particles[id] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the time ProcessLifeTime just added, so the repeated check on
                            // this slot counts the frame once.
                            particles[id].ElapsedTime -= updatesTime;
                        }
                        // Re-examines this slot, which holds either the same particle with a new
                        // target or the one moved from the end.
                        id--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // ParticleLimit is capped by Capacity because ParticlesCount indexes the buffer
                // directly.
                uint particlesLimit = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);
                if (particlesLimit > layer.Capacity)
                {
                    particlesLimit = layer.Capacity;
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int eci = 0; eci < layer.EmittersCount; eci++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[eci];

                        // increment time
                        if (((emitterContext.ElapsedTime += updatesTime) > emitterEnvironment.Duration) && emitterEnvironment.Duration != -1f)
                        {
                            // A finite Duration ends emission for this context; Duration -1 never
                            // does.
                            continue;
                        }
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        // The two percentages bound the emit window as parts of the context's
                        // LifeTime.
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }
                        
                        // accumulate count
                        float emitCounter = emitterContext.EmitCount + updatesTime;
                        // Both the time budget and the particle limit bound this loop, and each
                        // pass spends one emissionRate interval.
                        while (emitCounter >= emissionRate && layer.ParticlesCount < particlesLimit)
                        {
                            // subtract
                            emitCounter -= emissionRate;
                            
                            // store the particle
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCounter * emitFactor);

                            // update keyframe
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // initialize the particle
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCounter);
                            // Catch-up for a leftover age that already passes keyframe 1: keep
                            // advancing with no added time until a target lies ahead or the
                            // particle dies.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCounter);
                                // Counted only if it survived; otherwise the next particle reuses
                                // the slot.
                                layer.ParticlesCount++;
                            }
                        }

                        // Adjust last remains
                        if (emitCounter >= emissionRate)
                        {
                            // Drops the whole intervals left over when the limit stopped emission.
                            emitCounter %= emissionRate;
                        }

                        // update the particle system
                        emitterContext.EmitCount = emitCounter;
                    }
                }
            }
        }

        /// <summary>
        /// Same age check as in the other updaters: true while the age is below the target
        /// keyframe's start time.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool ProcessLifeTime(Particle5242888* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return (particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Width follows its slope and Frame grows by FrameSpeed, then gravity updates velocity
        /// before velocity updates position.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5242888* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            // FrameSpeed is the slope toward the target frame when the keyframe being left has the
            // Frame flag, and the emitter's rolled speed otherwise.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // transform emitter position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Works like the first updater's NextKeyFrame, with the frame in place of alpha; at the
        /// last keyframe the particle is removed or loops back by the same rule.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5242888* particle)
        {
            if (particle->KeyFrameIndex >= (keyframes.Length - 1))
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ParticlesFlags updateFlags = keyframes[particle->KeyFrameIndex].UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the time left until the new target keyframe's start, shared by both
            // channels.
            float invMillisecondsToNextKeyFrame = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float variance;

            // size:x
            if ((ParticlesFlags.SizeX & updateFlags) != 0)
            {
                variance = 1.0f - (random.NextFloat() * 2.0f);

                particle->DeltaSizeX = (nextKeyFrame.Size.X + (nextKeyFrame.SizeVariance.X * variance) - particle->SizeX) * invMillisecondsToNextKeyFrame;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // One spread value is drawn whether or not the Frame flag is set, so every call that
            // gets this far uses one random number here, for either the target frame or the rolled
            // FrameSpeed.
            variance = 1.0f - (random.NextFloat() * 2.0f);

            // frame
            if ((ParticlesFlags.Frame & updateFlags) != 0)
            {
                // FrameSpeed becomes a slope: from Frame 0 to target 8 with 0.5 left it is 16 per
                // unit time, so Frame reaches 8 at the keyframe.
                particle->FrameSpeed = (nextKeyFrame.Frame + (nextKeyFrame.FrameVariance * variance) - particle->Frame) * invMillisecondsToNextKeyFrame;
            }
            else
            {
                // Without the flag, Frame keeps advancing at a freshly rolled emitter speed rather
                // than standing still.
                particle->FrameSpeed = emitter.FrameSpeed + ((emitter.FrameSpeedVariance * variance));
            }

            return true;
        }
    }

    /// <summary>
    /// Updater whose particles interpolate only the width; the starting velocity is the emit
    /// direction times a randomized speed.
    /// </summary>
    public class LayerUpdater1048760 : LayerUpdater
    {
        public override unsafe int ParticleSize => sizeof(Particle1048584);

        /// <summary>
        /// Follows the same steps as the second updater's InitParticle, without the frame fields.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1048584* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            // set life time
            float vvv;
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * vvv);

            // reset the interpolation
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // compute emit position
            Vector2D i;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out i);
            Vector2D.Multiply(in i, delta, out i);
            // Blends from the current emitter position toward the previous one by delta, the
            // particle's share of the frame it was born early.
            Vector2D.Add(in emitterContext.Position, in i, out particle->EmitPosition);

            // emit a new particle
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D temp);

            // apply position 
            float v;
            v = random.NextFloat();
            temp.X += (v * 2.0f - 1.0f) * emitter.PositionVariance.X;
            temp.X += emitter.EmitterPosition.X - origin.X;
            v = random.NextFloat();
            temp.Y += (v * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            temp.Y += emitter.EmitterPosition.Y - origin.Y;

            // apply transform
            particle->Position.X = (transform.A * temp.X + transform.B * temp.Y);
            particle->Position.Y = (transform.C * temp.X + transform.D * temp.Y);

            // transform emitter position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // apply angle/speed
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            float angle = emitter.Angle + emitter.AngleVariance * vvv;
            MathHelper.CosSin(MathHelper.ToRadians(angle), out float dirX, out float dirY);
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            float speed = emitter.Speed + emitter.SpeedVariance * vvv;

            // rotate
            dirX *= speed;
            dirY *= speed;
            particle->Direction.X = (transform.A * dirX + transform.B * dirY);
            // Velocity goes through the same 2x2 matrix as the offset, with no translation.
            particle->Direction.Y = (transform.C * dirX + transform.D * dirY);

            // apply size x
            vvv = 1.0f - (random.NextFloat() * 2.0f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * vvv;
        }

        /// <summary>
        /// Ages and retires live particles first, then emits per context; the steps match the other
        /// two updaters.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float updatesTime = frameTime * 0.001f;
            float emitFactor = 1 / updatesTime;

            layer.ElapsedTime += updatesTime;

            fixed (byte* _particlesData = layer.ParticlesData)
            {
                // Get the particle buffer
                Particle1048584* particles = (Particle1048584*)_particlesData;

                // Transform the physics environment parameters
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // Update the particles
                for (int id = 0; id < layer.ParticlesCount; id++)
                {
                    // Move it!
                    if (ProcessLifeTime(&particles[id], layer.KeyFrames, updatesTime))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[id], updatesTime);
                    }
                    else
                    {
                        // Target reached: advance to the next keyframe, or remove the particle by
                        // moving the last live one into this slot.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[id]))
                        {
                            // remove this particle
                            layer.ParticlesCount--;
                            // move the last particle to this position
                            particles[id] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the frame time so the re-run of this slot adds it once,
                            // against the new target.
                            particles[id].ElapsedTime -= updatesTime;
                        }
                        // Re-checks this slot, now holding the same particle with a new target or
                        // the one moved from the end.
                        id--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particlesLimit = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);
                if (particlesLimit > layer.Capacity)
                {
                    particlesLimit = layer.Capacity;
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int eci = 0; eci < layer.EmittersCount; eci++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[eci];

                        // increment time
                        if (((emitterContext.ElapsedTime += updatesTime) > emitterEnvironment.Duration) && emitterEnvironment.Duration != -1f)
                        {
                            // Past a finite Duration this context stops emitting and keeps its
                            // EmitCount as it was.
                            continue;
                        }
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // accumulate count
                        float emitCounter = emitterContext.EmitCount + updatesTime;
                        // Each pass spends one emissionRate interval of accumulated time on one
                        // particle, while room remains under the limit.
                        while (emitCounter >= emissionRate && layer.ParticlesCount < particlesLimit)
                        {
                            // subtract
                            emitCounter -= emissionRate;
                            
                            // store the particle
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCounter * emitFactor);

                            // update keyframe
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // initialize the particle
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCounter);
                            // Keeps taking keyframes with no added time while the leftover age
                            // lies past the current target.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCounter);
                                // Only a surviving particle is counted; a dead one's slot is
                                // reused by the next.
                                layer.ParticlesCount++;
                            }
                        }

                        // Adjust last remains
                        if (emitCounter >= emissionRate)
                        {
                            // Drops whole intervals that the particle limit kept from being used.
                            emitCounter %= emissionRate;
                        }

                        // update the particle system
                        emitterContext.EmitCount = emitCounter;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool ProcessLifeTime(Particle1048584* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return (particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Width follows its slope, then gravity updates velocity before velocity updates position.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1048584* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D acceleration = Vector2D.Zero;
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // transform emitter position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Sets the next target keyframe and the width slope toward it; at the last keyframe the
        /// particle is removed or loops back by the same rule as the other updaters.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1048584* particle)
        {
            if (particle->KeyFrameIndex >= (keyframes.Length - 1))
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ParticlesFlags updateFlags = keyframes[particle->KeyFrameIndex].UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the time left until the new target; with LifeTime 4, StartTimePercent
            // 0.75 and age 1 it is 1 / 2 = 0.5.
            float invMillisecondsToNextKeyFrame = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float variance;

            // size:x
            if ((ParticlesFlags.SizeX & updateFlags) != 0)
            {
                variance = 1.0f - (random.NextFloat() * 2.0f);

                // Width slope = (target + spread - current) times the reciprocal: from width 10 to
                // 20 with 2 left it is 5 per unit time.
                particle->DeltaSizeX = (nextKeyFrame.Size.X + (nextKeyFrame.SizeVariance.X * variance) - particle->SizeX) * invMillisecondsToNextKeyFrame;
            }
            else
            {
                // Without the flag the width holds steady until the next keyframe.
                particle->DeltaSizeX = 0.0f;
            }

            return true;
        }
    }
}
