/*
 * Advances one layer of keyframed particles each frame and emits new ones into a packed buffer.
 * Update pins the layer's bytes as Particle1277960 values and ages each live particle with
 * ProcessLifeTime. While a particle is before its current keyframe, StepParticle moves it;
 * otherwise NextKeyFrame aims it at the next keyframe or Update drops it. Each emitter context
 * then spends its banked time on new particles, each built by InitParticle, aimed by NextKeyFrame
 * and aged by the time left in the frame. Green, blue, alpha and X size move linearly between
 * keyframes at per-second rates set in NextKeyFrame.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1278008 : LayerUpdater
    {
        public override unsafe int ParticleSize => sizeof(Particle1277960);

        /// <summary>
        /// delta is the fraction of the frame that passed after this particle was due. Every random
        /// draw advances the shared generator, so reordering the draws changes all later values for
        /// a given seed.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1277960* particle, float delta)
        {
            Vector2D position;
            Vector2D vector2D = default;
            ref Emitter emitter = ref layer.Emitter;
            // Signed factor from NextFloat, e.g. 0.25 gives 0.5 and 0.75 gives -0.5, so each
            // variance spreads both ways around its base value.
            float num1 = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * num1;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            Vector2D result = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, e.g. Position (10,0),
            // PrevPosition (0,0) and delta 0.25 give (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out result);
            Vector2D.Multiply(in result, delta, out result);
            Vector2D.Add(in emitterContext.Position, in result, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            vector2D.X = random.NextFloat();
            position.X += (vector2D.X * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            vector2D.Y = random.NextFloat();
            position.Y += (vector2D.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 linear part of the transform turns the offset; EmitPosition is added
            // afterwards without it.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            num1 = 1f - random.NextFloat() * 2f;
            // Angle is in degrees; the unit heading is turned by the transform, then scaled by the
            // speed draw, so Direction is velocity per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * num1), out var x2, out var y2);
            particle->Direction.X = transform.A * x2 + transform.B * y2;
            particle->Direction.Y = transform.C * x2 + transform.D * y2;
            num1 = 1f - random.NextFloat() * 2f;
            float num = emitter.Speed + emitter.SpeedVariance * num1;
            particle->Direction.X *= num;
            particle->Direction.Y *= num;
            num1 = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * num1;
            num1 = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * num1;
            num1 = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * num1;
            num1 = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * num1;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, e.g. 16 gives 0.016 s; num1 turns leftover emission
            // time into a fraction of this frame.
            float timeInSeconds = frameTime * 0.001f;
            float num1 = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (byte* particles = layer.ParticlesData)
            {
                Particle1277960* particle = (Particle1277960*)particles;
                // One context on the stack, alive until Update returns, shared by every
                // StepParticle call of this frame.
                PhysicsEnvironmentContext* physicsEnvironmentContextPtr = stackalloc PhysicsEnvironmentContext[1] {
        new PhysicsEnvironmentContext {
          ElapsedTime = layer.ElapsedTime
        }
      };
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContextPtr);
                for (int index = 0; index < layer.ParticlesCount; ++index)
                {
                    // True while the particle is still before its current keyframe's start, so it
                    // keeps its present rates.
                    if (ProcessLifeTime(&particle[index], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContextPtr, &particle[index], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[index]))
                        {
                            // Removal moves the last particle into this slot, so buffer order is
                            // not kept; the --index below then processes the moved one, which had
                            // not been reached yet. If this was the last slot, it copies onto
                            // itself and the loop ends.
                            --layer.ParticlesCount;
                            particle[index] = particle[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's aging so the repeat pass adds it once more
                            // against the new keyframe; after a loopback reset this gives
                            // -timeInSeconds, which that pass brings back to 0.
                            particle[index].ElapsedTime -= timeInSeconds;
                        }
                        --index;
                    }
                }
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Emission is capped at the smaller of ParticleLimit and Capacity, e.g. 500 and
                // 256 give 256.
                uint num2 = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (num2 > layer.Capacity)
                    num2 = layer.Capacity;
                EmitterEnvironment emitterEnvironment = layer.EmitterEnvironment;
                float rate = emitterEnvironment.EmissionRate;
                // EmissionRate is used as the seconds between emissions; zero or less ends Update
                // after the live particles were processed.
                if ((double)rate <= 0.0)
                    return;
                for (int index = 0; index < layer.EmittersCount; ++index)
                {
                    ref EmitterContext local1 = ref emitterContexts[index];
                    ref float local2 = ref local1.ElapsedTime;
                    float elapsedTime;
                    float num3 = elapsedTime = local2 + timeInSeconds;
                    local2 = elapsedTime;
                    // A context that failed its probability roll never emits over time.
                    if (num3 < 0) continue;
                    // Duration -1 means no time limit; past Duration the context stops emitting
                    // and its EmitCount is left as it was.
                    if ((double)emitterEnvironment.Duration == -1.0 || (double)num3 <= (double)emitterEnvironment.Duration)
                    {
                        // A window other than 0..1 limits emission to a span of the context's
                        // LifeTime, e.g. 0.2 and 0.5 of 4 s allow 0.8 s to 2 s; time outside the
                        // span is not banked.
                        if ((double)emitterEnvironment.StartEmitTimePercent != 0.0 || (double)emitterEnvironment.EndEmitTimePercent != 1.0)
                        {
                            float num4 = emitterEnvironment.StartEmitTimePercent * local1.LifeTime;
                            float num5 = emitterEnvironment.EndEmitTimePercent * local1.LifeTime;
                            if ((double)local1.ElapsedTime < (double)num4 || (double)local1.ElapsedTime > (double)num5)
                                continue;
                        }
                        // EmitCount carries leftover time. Trace: rate 0.005, EmitCount 0.002 and
                        // frame 0.016 give 0.018; particles are made at leftovers 0.013, 0.008 and
                        // 0.003, fractions 0.8125, 0.5 and 0.1875, and 0.003 is banked.
                        float deltaTime = local1.EmitCount + timeInSeconds;
                        while (deltaTime >= rate && layer.ParticlesCount < num2)
                        {
                            deltaTime -= rate;
                            // The slot at ParticlesCount is filled before the count grows, so a
                            // particle that ends at once leaves its slot to the next emission.
                            InitParticle(random, layer, ref local1, origin, transform, &particle[layer.ParticlesCount], deltaTime * num1);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, deltaTime);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContextPtr, &particle[layer.ParticlesCount], deltaTime);
                                ++layer.ParticlesCount;
                            }
                        }
                        // True only when the limit stopped the loop; whole intervals are dropped
                        // so a full buffer causes no later burst, e.g. 0.012 with rate 0.005 keeps
                        // 0.002.
                        if (deltaTime >= rate)
                            deltaTime %= rate;
                        local1.EmitCount = deltaTime;
                    }
                }
            }
        }

        /// <summary>
        /// The keyframe starts at StartTimePercent times LifeTime, e.g. 0.5 of a 2 s life is 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1277960* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1277960* particle, float timeInSeconds)
        {
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            Vector2D zero = Vector2D.Zero;
            particle->Direction.X += zero.X * timeInSeconds;
            particle->Direction.Y += zero.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Returns false only when there is no keyframe to go to. Each rate is (target plus signed
        /// variance minus current value) over the seconds left until the next keyframe, e.g. alpha
        /// 1 to 0 with the next keyframe at 0.5 of a 2 s life and 0.2 s elapsed gives -1 / 0.8 =
        /// -1.25 per second.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1277960* particle)
        {
            // Looping needs Loopback, at least two keyframes and a positive LifeTime; it restarts
            // the clock but keeps the current colour and size as the starting values.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref KeyFrame2 local1 = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe being left and choose which values change on this
            // segment; a clear flag holds that value steady.
            ParticlesFlags updateFlags = local1.UpdateFlags;
            ++particle->KeyFrameIndex;
            ref KeyFrame2 local2 = ref keyframes[particle->KeyFrameIndex];
            float num1 = 1f / (local2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorG) != ParticlesFlags.None)
            {
                float num3 = 1f - random.NextFloat() * 2f;
                float g = local2.Color.G;
                particle->DeltaColorG = (g + local2.ColorVariance.G * num3 - particle->ColorG) * num1;
            }
            else
                particle->DeltaColorG = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorB) != ParticlesFlags.None)
            {
                float num3 = 1f - random.NextFloat() * 2f;
                float b = local2.Color.B;
                particle->DeltaColorB = (b + local2.ColorVariance.B * num3 - particle->ColorB) * num1;
            }
            else
                particle->DeltaColorB = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorA) != ParticlesFlags.None)
            {
                float num3 = 1f - random.NextFloat() * 2f;
                float a = local2.Color.A;
                particle->DeltaColorA = (a + local2.ColorVariance.A * num3 - particle->ColorA) * num1;
            }
            else
                particle->DeltaColorA = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeX) != ParticlesFlags.None)
            {
                float num3 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (local2.Size.X + local2.SizeVariance.X * num3 - particle->SizeX) * num1;
            }
            else
                particle->DeltaSizeX = 0.0f;
            return true;
        }
    }
}
