/*
 * Advances one particle layer by one frame for particles whose animated values are the red and
 * blue channels, an X size and a rotation. Update first runs every live particle through
 * ProcessLifeTime. Particles still short of their keyframe are moved by StepParticle. The rest are
 * either advanced by NextKeyFrame or removed by swapping in the last particle. Emission then
 * builds each new particle with InitParticle and targets keyframe 1 with NextKeyFrame. It ages and
 * moves the particle by the time since its emission before counting it. Leftover emission time is
 * carried between calls in each emitter context's EmitCount.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// This class supports Emotion particle library.
    /// 
    /// Color [RB]
    /// Size [X]
    /// </summary>
    public class LayerUpdater1392824 : LayerUpdater
    {
        /// <summary>
        /// Returns particle size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1392648);
        /// <summary>
        /// Sets lifetime, emit position, relative position, velocity, red, blue, size and rotation
        /// for a new particle. delta is the fraction of this frame since the particle's emission.
        /// The interpolation rates are left for the NextKeyFrame call that the caller makes right
        /// after.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1392648* particle, float delta)
        {
            Vector2D particlePos;
            ref var emitter = ref layer.Emitter;
            // life
            var randBase = 1f - (random.NextFloat() * 2f);
            // The spread is symmetric around the base value. LifeTime 3 with variance 1 and
            // randBase 0.5 gives 3.5 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randBase;
            // Starting at keyframe 0 with zero age lets the next NextKeyFrame call aim the
            // particle at keyframe 1.
            particle->KeyFrameIndex = default;
            particle->ElapsedTime = 0;
            // calculate emit position
            Vector2D emitRange;
            // The emit point lies between the emitter's current and previous positions. delta 0
            // uses Position, and delta 0.4 is 40% of the way back toward PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitRange);
            Vector2D.Multiply(in emitRange, delta, out emitRange);
            Vector2D.Add(in emitterContext.Position, in emitRange, out particle->EmitPosition);
            // position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out particlePos);
            // The emitter function's sample gets a random offset of up to ±PositionVariance per
            // axis, then the emitter position relative to the system origin.
            particlePos.X += ((random.NextFloat() * 2f) - 1f) * emitter.PositionVariance.X;
            particlePos.X += emitter.EmitterPosition.X - origin.X;
            particlePos.Y += ((random.NextFloat() * 2f) - 1f) * emitter.PositionVariance.Y;
            particlePos.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the linear 2×2 part of the matrix is used. The translation comes from
            // EmitPosition, which is added when RenderPosition is formed.
            particle->Position.X = (transform.A * particlePos.X) + (transform.B * particlePos.Y);
            particle->Position.Y = (transform.C * particlePos.X) + (transform.D * particlePos.Y);
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // direction
            randBase = 1f - (random.NextFloat() * 2f);
            // The angle, in degrees and varied by up to ±AngleVariance, becomes a direction
            // vector, which is rotated and scaled by the same matrix as the position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randBase), out float x, out float y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;
            // speed
            randBase = 1f - (random.NextFloat() * 2f);
            var speed = emitter.Speed + emitter.SpeedVariance * randBase;
            // Multiplying by the varied speed turns Direction into a velocity per second.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            // color
            randBase = 1f - (random.NextFloat() * 2f);
            // Red and blue each draw their own random spread, so the two channels vary
            // independently around keyframe 0's color.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randBase;
            randBase = 1f - (random.NextFloat() * 2f);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randBase;
            // size
            randBase = 1f - (random.NextFloat() * 2f);
            // The starting size and rotation also come from keyframe 0; NextKeyFrame interpolates
            // away from these values.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randBase;
            // rotation
            randBase = 1f - (random.NextFloat() * 2f);
            particle->Rotate = (layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randBase);
        }
        /// <summary>
        /// Updates specifed system layer.
        /// </summary>
        /// <param name="layer">Layer.</param>
        /// <param name="random">Random number generator.</param>
        /// <param name="origin">Origin of the particle system.</param>
        /// <param name="transform">Transformation matrix.</param>
        /// <param name="scale">Scale of the particle system.</param>
        /// <param name="frameTime">Frame time in milliseconds.</param>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds become seconds, and frameTimeScale later turns a leftover span of
            // seconds into a fraction of the frame.
            var timeInSeconds = frameTime * 0.001f;
            var frameTimeScale = 1f / timeInSeconds;
            // elapsed
            layer.ElapsedTime += timeInSeconds;
            // The byte buffer is pinned so it can be treated as an array of particle structs for
            // the whole update.
            fixed (byte* pData = layer.ParticlesData)
            {
                var pSource = (Particle1392648*)pData;
                // prepare environment
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                // One context per call is built on the stack, with gravity scaled once before any
                // particle is stepped.
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, scale, physicsContext);
                // process old particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time to the particle's age and reports
                    // whether the particle is still short of its current keyframe.
                    if (ProcessLifeTime(pSource + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, pSource + i, timeInSeconds);
                    }
                    else
                    {
                        // The particle has reached its keyframe; a false result means it has no
                        // further keyframe and must be removed.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pSource + i))
                        {
                            layer.ParticlesCount--;
                            // The last live particle fills the gap, so the buffer stays packed but
                            // unordered.
                            pSource[i] = pSource[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time is removed so that the revisit's ProcessLifeTime adds
                            // it back without double counting, this time against the new keyframe.
                            pSource[i].ElapsedTime -= timeInSeconds;
                        }
                        // Stepping back re-examines slot i, which now holds either the swapped-in
                        // particle or the same particle with a new target.
                        i--;
                    }
                }
                // prepare emission
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emittersContexts = layer.EmitterContexts;
                // The cap is the lower of ParticleLimit and the buffer Capacity. The uint cast
                // turns a negative limit into a large value, which Capacity then bounds.
                var capacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (capacity > layer.Capacity)
                    capacity = layer.Capacity;
                // emit new particles
                ref var environment = ref layer.EmitterEnvironment;
                var emissionRate = environment.EmissionRate;
                // With a rate of zero or below, no emitter context emits.
                if (emissionRate > 0)
                {
                    // emitters
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref var emitterContext = ref emittersContexts[emitterIndex];
                        // The context's age is always advanced, even when it does not emit this
                        // call.
                        var elapsed = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsed < 0) continue;
                        // A Duration of -1 disables the end of emission.
                        if (environment.Duration != -1f && elapsed > environment.Duration)
                        { // done
                            continue;
                        }
                        // Start and end are fractions of the context's LifeTime. With 0.1 and 0.5
                        // and LifeTime 10, emission runs only from 1 to 5 seconds.
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        { // has partial time constraints
                            var start = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            var end = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                            {
                                continue;
                            }
                        }
                        // emit
                        var emitCount = (float)emitterContext.EmitCount + timeInSeconds;
                        // emit particles
                        while (emitCount >= emissionRate && layer.ParticlesCount < capacity)
                        {
                            // decrease count
                            emitCount -= emissionRate;
                            // init and update particle
                            var eDelta = emitCount * frameTimeScale;
                            // emitCount counts seconds, and each full emissionRate interval yields
                            // one particle. With rate 0.03, a carry of 0 and a frame of 0.1,
                            // particles are emitted at leftovers 0.07, 0.04 and 0.01, with eDelta
                            // 0.7, 0.4 and 0.1.
                            InitParticle(random, layer, ref emitterContext, origin, transform, pSource + layer.ParticlesCount, eDelta);
                            // This must come after InitParticle, since it computes rates from the
                            // freshly set values.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pSource + layer.ParticlesCount);
                            // Ages the new particle by the time since it was emitted within this
                            // frame. If that time passes a keyframe, the particle moves on to its
                            // next keyframe as a live particle does, and it is not counted only
                            // when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(pSource + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            // Later keyframes are consumed without adding time, until the
                            // particle's age falls before one of them or NextKeyFrame ends it.
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pSource + layer.ParticlesCount))
                                kept = ProcessLifeTime(pSource + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                // The new particle is integrated over its time since emission,
                                // then counted. If it was dropped, its slot is simply overwritten
                                // by the next emission.
                                StepParticle(layer.PhysicsEnvironment, physicsContext, pSource + layer.ParticlesCount, emitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        // The loop stopped on capacity with time left over. The modulo keeps only
                        // the part below one interval, so no burst builds up.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }
                        // The remainder carries into the next call for this context.
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }
        /// <summary>
        /// The particle is aged by timeInSeconds, and the result is true while that age is below
        /// StartTimePercent × LifeTime of the keyframe it is heading to.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool ProcessLifeTime(Particle1392648* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Gravity is multiplied by the system scale, and the result is stored in the frame
        /// context.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }
        /// <summary>
        /// Red, blue, size and rotation move by their per-second rates, and the render size is
        /// refreshed from SizeX.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1392648* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            Vector2D temp;
            temp = Vector2D.Zero;
            temp.X += context->Gravity.X;
            temp.Y += context->Gravity.Y;
            // Velocity picks up gravity before the position step, so the position uses the new
            // velocity.
            particle->Direction.X += temp.X * timeInSeconds;
            particle->Direction.Y += temp.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // The drawn position is the emit point plus the relative position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// Computes linear per-second rates that bring red, blue, size and rotation from their
        /// current values to the next keyframe's varied values by that keyframe's start time.
        /// Channels not flagged on the keyframe being left get a rate of 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1392648* particle)
        {
            // At the last keyframe, the particle ends unless Loopback is set and it has a
            // lifetime. With Loopback, the index and elapsed time restart at 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive lifetime;
                // otherwise the particle ends.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            // These flags belong to the keyframe the particle is leaving, not the one it is
            // heading to.
            var updateFlags = keyframe.UpdateFlags;
            // prepare everything for the next increment
            particle->KeyFrameIndex++;
            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // scale is 1 over the seconds left until the next keyframe. With start 0.75, LifeTime
            // 4 and elapsed 1, that is 2 seconds. Red going from 1 to 0 then gets a rate of -0.5
            // per second.
            var scale = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rnd, temp;
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                temp = nextKeyFrame.Color.R;
                temp = temp + nextKeyFrame.ColorVariance.R * rnd - particle->ColorR;
                // The target includes the next keyframe's variance, so each particle aims at a
                // slightly different value.
                particle->DeltaColorR = temp * scale;
            }
            else
            {
                particle->DeltaColorR = 0; // No update.
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                temp = nextKeyFrame.Color.B;
                temp = temp + nextKeyFrame.ColorVariance.B * rnd - particle->ColorB;
                particle->DeltaColorB = temp * scale;
            }
            else
            {
                particle->DeltaColorB = 0; // No update.
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                temp = nextKeyFrame.Size.X;
                temp = temp + nextKeyFrame.SizeVariance.X * rnd - particle->SizeX;
                particle->DeltaSizeX = temp * scale;
            }
            else
            {
                particle->DeltaSizeX = 0; // No update.
            }
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                temp = nextKeyFrame.Rotate;
                temp = temp + nextKeyFrame.RotateVariance * rnd - particle->Rotate;
                particle->DeltaRotate = temp * scale;
            }
            else
            {
                particle->DeltaRotate = 0; // No update.
            }
            // The particle continues toward the new KeyFrameIndex.
            return true;
        }
    }
}
