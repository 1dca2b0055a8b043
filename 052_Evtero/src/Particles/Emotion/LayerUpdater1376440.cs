/*
 * Advances one particle layer by one frame for particles that carry a single animated blue
 * channel, an X size and a rotation. Update first ages the live particles, then emits new ones per
 * emitter context. A live particle that passes its current keyframe either moves on through
 * NextKeyFrame or is swap-removed from the layer's raw particle buffer. Each new particle is built
 * by InitParticle and aimed at keyframe 1 by NextKeyFrame. It is then aged and moved by the part
 * of the frame left after its emission. EmitCount in each emitter context carries leftover time
 * between calls.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// This class supports Emotion particle library.
    /// 
    /// Size [X]
    /// Color [B]
    /// </summary>
    public class LayerUpdater1376440 : LayerUpdater
    {
        /// <summary>
        /// Returns particle size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1376264);
        /// <summary>
        /// Fills every field of a fresh particle from the emitter and keyframe 0. delta is the
        /// fraction of the frame that has passed since this particle's emission time. It leaves the
        /// keyframe deltas unset, so the caller must run NextKeyFrame afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1376264* particle, float delta)
        {
            Vector2D particlePos;
            ref var emitter = ref layer.Emitter;
            // life
            var randBase = 1f - (random.NextFloat() * 2f);
            // Each varied value is base + variance × randBase. For example, LifeTime 2 with
            // variance 0.5 and randBase -0.4 gives 1.8 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randBase;
            // Index 0 with zero elapsed time lets the following NextKeyFrame call step the
            // particle to keyframe 1 and compute its rates.
            particle->KeyFrameIndex = default;
            particle->ElapsedTime = 0;
            // calculate emit position
            Vector2D emitRange;
            // This interpolates from the current emitter position back toward the previous one.
            // With delta 0.8, the particle starts 80% of the way toward PrevPosition, so particles
            // emitted earlier in the frame trail along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitRange);
            Vector2D.Multiply(in emitRange, delta, out emitRange);
            Vector2D.Add(in emitterContext.Position, in emitRange, out particle->EmitPosition);
            // position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out particlePos);
            // The emitter-shape sample gets a random jitter within ±PositionVariance per axis,
            // plus the emitter's offset from the system origin.
            particlePos.X += ((random.NextFloat() * 2f) - 1f) * emitter.PositionVariance.X;
            particlePos.X += emitter.EmitterPosition.X - origin.X;
            particlePos.Y += ((random.NextFloat() * 2f) - 1f) * emitter.PositionVariance.Y;
            particlePos.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2×2 part of the transform is applied, with no translation. Position stays
            // relative, and EmitPosition is added separately to get RenderPosition.
            particle->Position.X = (transform.A * particlePos.X) + (transform.B * particlePos.Y);
            particle->Position.Y = (transform.C * particlePos.X) + (transform.D * particlePos.Y);
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // direction
            randBase = 1f - (random.NextFloat() * 2f);
            // The angle is in degrees, varied by up to ±AngleVariance, and turned into a direction
            // that goes through the same 2×2 transform as the position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randBase), out float x, out float y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;
            // speed
            randBase = 1f - (random.NextFloat() * 2f);
            var speed = emitter.Speed + emitter.SpeedVariance * randBase;
            // After this scaling, Direction is a velocity in units per second; StepParticle
            // multiplies it by elapsed seconds.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            // color
            randBase = 1f - (random.NextFloat() * 2f);
            // The starting blue, size and rotation come from keyframe 0 plus its variance.
            // NextKeyFrame later reads these values as the start of the first interpolation.
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randBase;
            // size
            randBase = 1f - (random.NextFloat() * 2f);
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
            // frameTime arrives in milliseconds. frameTimeScale converts a span of seconds into a
            // fraction of this frame for the emit-position interpolation.
            var timeInSeconds = frameTime * 0.001f;
            var frameTimeScale = 1f / timeInSeconds;
            // elapsed
            layer.ElapsedTime += timeInSeconds;
            // Pinning the byte array keeps the typed pointer valid while particles are read and
            // written as raw structs.
            fixed (byte* pData = layer.ParticlesData)
            {
                var pSource = (Particle1376264*)pData;
                // prepare environment
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                // The context lives only for this call. Gravity is scaled once here so every
                // particle step reads the same value.
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, scale, physicsContext);
                // process old particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Each particle's ElapsedTime grows by the frame time. While it stays before
                    // its current keyframe's start time, the particle is only integrated.
                    if (ProcessLifeTime(pSource + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, pSource + i, timeInSeconds);
                    }
                    else
                    {
                        // The particle reached its target keyframe; NextKeyFrame returns false
                        // when there is nowhere left to go.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pSource + i))
                        {
                            layer.ParticlesCount--;
                            // Swap-remove: the last particle is copied into slot i, so particle
                            // order is not kept.
                            pSource[i] = pSource[layer.ParticlesCount];
                        }
                        else
                        {
                            // This undoes the time just added, because the revisit below adds it
                            // again. The net elapsed time is unchanged but is now tested against
                            // the new keyframe. After a loopback reset to 0, the pair leaves it at
                            // 0.
                            pSource[i].ElapsedTime -= timeInSeconds;
                        }
                        // Slot i is revisited, either to handle the particle swapped in or to
                        // retest the one that changed keyframe.
                        i--;
                    }
                }
                // prepare emission
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emittersContexts = layer.EmitterContexts;
                // The limit is the smaller of the environment's ParticleLimit and the buffer's
                // Capacity. A negative limit cast to uint becomes huge and is clamped to Capacity.
                var capacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (capacity > layer.Capacity)
                    capacity = layer.Capacity;
                // emit new particles
                ref var environment = ref layer.EmitterEnvironment;
                var emissionRate = environment.EmissionRate;
                // A rate of zero or less turns emission off entirely.
                if (emissionRate > 0)
                {
                    // emitters
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref var emitterContext = ref emittersContexts[emitterIndex];
                        // The context's elapsed time advances on every call, including calls where
                        // it then skips emitting.
                        var elapsed = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsed < 0) continue;
                        // A Duration of -1 means the emitter never finishes.
                        if (environment.Duration != -1f && elapsed > environment.Duration)
                        { // done
                            continue;
                        }
                        // The window is a fraction of the context's LifeTime. For example, start
                        // 0.25 and end 0.75 with LifeTime 4 emits only between 1 and 3 seconds.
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
                            // emitCount accumulates seconds, and one particle is emitted each time
                            // it reaches emissionRate. With rate 0.02, a carry of 0.01 and a frame
                            // of 0.05, the total is 0.06. Three particles are emitted, leaving
                            // 0.04, 0.02 and 0, with eDelta 0.8, 0.4 and 0.
                            InitParticle(random, layer, ref emitterContext, origin, transform, pSource + layer.ParticlesCount, eDelta);
                            // This must follow InitParticle, because the keyframe rates are
                            // computed from the values just set.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pSource + layer.ParticlesCount);
                            // Ages the new particle by the time since its emission. If that time
                            // passes a keyframe, the particle moves on to its next keyframe as a
                            // live particle does, and it is not counted only when NextKeyFrame ends
                            // it.
                            bool kept = ProcessLifeTime(pSource + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            // Further keyframes are passed with zero added time, until one lies
                            // ahead of the particle's age or NextKeyFrame ends it.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pSource + layer.ParticlesCount))
                                kept = ProcessLifeTime(pSource + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                // The remaining emitCount is the time since emission, so the
                                // particle is moved that far before it is counted. A particle that
                                // was not kept leaves its slot free for the next one.
                                StepParticle(layer.PhysicsEnvironment, physicsContext, pSource + layer.ParticlesCount, emitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        // This only happens when the capacity stopped the loop early. The backlog
                        // is cut to less than one interval instead of bursting out later.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }
        /// <summary>
        /// KeyFrameIndex names the keyframe the particle is heading toward. The result is true
        /// while the particle's age is below that keyframe's start time, StartTimePercent ×
        /// LifeTime.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool ProcessLifeTime(Particle1376264* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// The layer's gravity is multiplied by the system scale, so a scaled system falls at a
        /// matching rate.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }
        /// <summary>
        /// Linear rates set by NextKeyFrame are applied to blue, size and rotation, and RenderSizeX
        /// mirrors SizeX.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1376264* particle, float timeInSeconds)
        {
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            Vector2D temp;
            temp = Vector2D.Zero;
            temp.X += context->Gravity.X;
            temp.Y += context->Gravity.Y;
            // Gravity changes velocity first, and the position then uses the updated velocity.
            particle->Direction.X += temp.X * timeInSeconds;
            particle->Direction.Y += temp.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        /// <summary>
        /// This sets per-second rates that carry blue, size and rotation linearly from their
        /// current values to the next keyframe's values. The targets are varied by that keyframe's
        /// variance. A channel not flagged on the departing keyframe gets a rate of 0 and holds its
        /// value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1376264* particle)
        {
            // At the last keyframe, the particle ends unless Loopback is set and it has a
            // lifetime. With Loopback, the index and elapsed time restart at 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // A single keyframe, or a particle with no lifetime, cannot loop.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            // The flags are taken from the keyframe being left, before the index moves on.
            var updateFlags = keyframe.UpdateFlags;
            // prepare everything for the next increment
            particle->KeyFrameIndex++;
            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // scale is 1 over the seconds remaining until the next keyframe. With next start 0.5,
            // LifeTime 2 and elapsed 0, that is 1 second. Blue going from 0.2 to 0.8 then gets a
            // rate of 0.6 per second.
            var scale = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rnd, temp;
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
            // True means the particle keeps living and aims at the new KeyFrameIndex.
            return true;
        }
    }
}
