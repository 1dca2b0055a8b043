/*
 * Advances one particle layer per frame for particles with full RGBA color, one size component, an
 * animation frame and radial and tangential acceleration. Particles live packed as Particle5488712
 * structs in ParticlesData. Slots below ParticlesCount are live, and a removal copies the last
 * particle into the freed slot. Update first ages and steps every live particle, then lets each
 * emitter context spawn new ones into the same pinned buffer. NextKeyFrame sets per-second rates
 * that carry each property linearly to the next keyframe, ProcessLifeTime says whether that
 * keyframe is still ahead, and StepParticle applies the rates and integrates the accelerations
 * into velocity and position.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5488760 : LayerUpdater
    {
        /// <summary>
        /// Update reads ParticlesData as an array of this struct, so this size is the per-particle
        /// stride of that buffer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a fresh particle in the slot at ParticlesCount. delta is the share of the frame by
        /// which the particle was born early, and it places EmitPosition between the context's
        /// Position and PrevPosition. Example: ft 0.02 and a leftover of 0.005 give delta 0.25, a
        /// quarter of the way back toward PrevPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random,
            Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            var r = default(Vector2D);
            ref Emitter e = ref layer.Emitter;
            // Each c is 1 - 2·NextFloat, a signed factor for a variance term. Example: NextFloat
            // 0.25 gives c 0.5, so a LifeTime of 2 with variance 0.4 becomes 2.2.
            float c = 1f - random.NextFloat() * 2f;
            particle->LifeTime = e.LifeTime + e.LifeTimeVariance * c;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            var velocity = default(Vector2D);
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out velocity);
            Vector2D.Multiply(in velocity, delta, out velocity);
            Vector2D.Add(in emitterContext.Position, in velocity, out particle->EmitPosition);

            // o starts as the emitter-function offset. A jitter of up to PositionVariance on each
            // axis and the emitter's offset from origin are added to it before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D o);
            r.X = random.NextFloat();
            o.X += (r.X * 2f - 1f) * e.PositionVariance.X;
            o.X += e.EmitterPosition.X - origin.X;
            r.Y = random.NextFloat();
            o.Y += (r.Y * 2f - 1f) * e.PositionVariance.Y;
            o.Y += e.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of transform (A, B, C, D) is applied, so Position stays an offset
            // from EmitPosition. EmitPosition is fixed at birth, so later emitter motion does not
            // drag the particle.
            particle->Position.X = transform.A * o.X + transform.B * o.Y;
            particle->Position.Y = transform.C * o.X + transform.D * o.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            c = 1f - random.NextFloat() * 2f;
            // Angle is in degrees, and its cosine and sine give a unit direction that is then
            // transformed.
            MathHelper.CosSin(MathHelper.ToRadians(e.Angle + e.AngleVariance * c),
                out float x,
                out float y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;
            c = 1f - random.NextFloat() * 2f;
            // Direction becomes the starting velocity: the transformed unit direction times Speed
            // plus its variance.
            float velValue = e.Speed + e.SpeedVariance * c;
            particle->Direction.X *= velValue;
            particle->Direction.Y *= velValue;
            c = 1f - random.NextFloat() * 2f;
            // The radial and tangential accelerations are drawn once per particle, and
            // StepParticle uses them on every step.
            particle->RadialAccel = e.RadialAccel + e.RadialAccelVariance * c;
            c = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = e.TangentialAccel + e.TangentialAccelVariance * c;
            c = 1f - random.NextFloat() * 2f;
            // Each color channel, alpha, size and frame starts from keyframe 0 with its own
            // variance draw. NextKeyFrame then sets the rates toward keyframe 1.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * c;
            c = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * c;
            c = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * c;
            c = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * c;
            c = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * c;
            c = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame +
                layer.KeyFrames[0].FrameVariance * c;
            c = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = e.FrameSpeed + e.FrameSpeedVariance * c;
        }

        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            // frameTime is scaled by 0.001 into ft, the step handed to every timeInSeconds
            // parameter. timeIncrement turns a leftover emission time into a fraction of ft for
            // InitParticle.
            float ft = frameTime * 0.001f;
            float timeIncrement = 1f / ft;
            layer.ElapsedTime += ft;
            // Pins the byte buffer for the whole update so the typed pointer stays valid; every
            // particle read and write below goes through it.
            fixed (byte* data = layer.ParticlesData)
            {
                var particles = (Particle5488712*)data;
                var physicsEnvironment = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironment->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironment);
                // A particle swapped in from the end sits in a slot this loop has not reached yet,
                // so each particle is visited once per frame.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, ft))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironment, &particles[i], ft);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // A particle that crosses a keyframe is not stepped for the part of ft
                            // before the boundary. On the retry it is stepped for the whole ft
                            // with the new rates.
                            particles[i].ElapsedTime -= ft;
                        }
                        // Revisit slot i, either for the particle just moved into it or for the
                        // same particle under its new keyframe. ProcessLifeTime runs again, so ft
                        // is taken back first for the same particle and counted only once.
                        i--;
                    }
                }

                // Runs once per update, before any Emit call made by InitParticle.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so writes to particles[ParticlesCount] stay
                // inside the buffer. A negative ParticleLimit wraps to a large uint in the cast
                // and so ends up at Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is the time between two emissions. Zero or less turns off spawning
                // for every context.
                float emissionRate = environment.EmissionRate;

                if (emissionRate > 0f)
                {
                    for (int en = 0; en < layer.EmittersCount; en++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[en];
                        float totalEmitTime = emitterContext.ElapsedTime += ft;
                        // A context that failed its probability roll never emits over time.
                        if (totalEmitTime < 0) continue;
                        // A Duration of -1 means emitting never ends. Otherwise a context stops
                        // once its elapsed time passes Duration.
                        if (environment.Duration == -1f || totalEmitTime <= environment.Duration)
                        {
                            // The start/end window is a fraction of the context's LifeTime. The
                            // check is skipped when the window is the whole 0-to-1 range.
                            if (environment.StartEmitTimePercent != 0f ||
                                environment.EndEmitTimePercent != 1f)
                            {
                                float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime ||
                                    emitterContext.ElapsedTime > endEmitTime) continue;
                            }
                            // EmitCount carries the unspent time from earlier frames. Example:
                            // rate 0.01, carry 0.004 and ft 0.02 give 0.024, so two particles are
                            // emitted with leftovers 0.014 and 0.004, and 0.004 is carried on.
                            float emitTime = emitterContext.EmitCount + ft;
                            while (emitTime >= emissionRate &&
                                layer.ParticlesCount < particleLimit)
                            {
                                emitTime -= emissionRate;
                                InitParticle(random, layer, ref emitterContext, in origin, in transform,
                                    &particles[layer.ParticlesCount], emitTime * timeIncrement);
                                // The slot at ParticlesCount is scratch until the count is
                                // incremented, so a rejected particle is overwritten by the next
                                // InitParticle.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames,
                                    &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitTime);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironment,
                                        &particles[layer.ParticlesCount], emitTime);
                                    layer.ParticlesCount++;
                                }
                            }
                            // emitTime can still reach the rate only when the particle limit cut
                            // the loop short. The modulo drops the backlog of whole intervals and
                            // keeps the fraction.
                            if (emitTime >= emissionRate) emitTime %= emissionRate;
                            emitterContext.EmitCount = emitTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex names the target keyframe. The result is true while the particle is still
        /// before that keyframe's start, which is StartTimePercent of the particle's own LifeTime.
        /// Example: LifeTime 2 and StartTimePercent 0.5 give true until ElapsedTime reaches 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            // The deltas are per-second rates set by NextKeyFrame. RenderSizeX mirrors SizeX after
            // each step.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D pointSpeed = Vector2D.Zero;
            var velocity = default(Vector2D);
            // Both accelerations need a direction away from the emission point, so a particle
            // exactly at its EmitPosition gets none on this step.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out velocity);
                // tangential is the unit radial vector turned a quarter turn. Example: Position
                // (3,4) gives radial (0.6,0.8) and tangential (0.8,-0.6); RadialAccel 10 and
                // TangentialAccel 5 then give pointSpeed (10,5).
                var tangential = new Vector2D(velocity.Y, -velocity.X);

                velocity.X *= particle->RadialAccel;
                velocity.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                pointSpeed.X = velocity.X + tangential.X;
                pointSpeed.Y = velocity.Y + tangential.Y;
            }

            // Velocity is updated before position, so this step already moves with the new
            // velocity. RenderPosition is then rebuilt from the fixed EmitPosition.
            particle->Direction.X += pointSpeed.X * timeInSeconds;
            particle->Direction.Y += pointSpeed.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle to its next target keyframe and sets linear rates that reach that
        /// target at its start time. A false result means the particle ends.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random,
            in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // On the last keyframe there is no later target. Looping restarts the particle's clock
            // and index at 0, then it moves to keyframe 1 as usual. A particle with no lifetime
            // ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // With fewer than 2 keyframes there is no keyframe 1 to target, so the particle
                // ends.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 prevKeyframe = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties animate toward the next
            // one. Unflagged properties get a zero rate and keep their current value.
            ParticlesFlags updateFlags = prevKeyframe.UpdateFlags;
            particle->KeyFrameIndex++;
            float timeSpent;
            float rnd;
            ref KeyFrame2 kf = ref keyframes[particle->KeyFrameIndex];
            // timeSpent is one over the time left until the target keyframe. Example: ColorR 1,
            // target red 0, a keyframe at 1s and ElapsedTime 0 give a rate of -1 per second, which
            // reaches 0 at 1s.
            timeSpent = 1f / (kf.StartTimePercent * particle->LifeTime -
                particle->ElapsedTime);

            // Each channel has its own flag and its own variance draw. A random number is drawn
            // only for a flagged channel.
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                float val = kf.Color.R;
                particle->DeltaColorR = (val + kf.ColorVariance.R *
                    rnd - particle->ColorR) * timeSpent;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                float val = kf.Color.G;
                particle->DeltaColorG = (val + kf.ColorVariance.G *
                    rnd - particle->ColorG) * timeSpent;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                float val = kf.Color.B;
                particle->DeltaColorB = (val + kf.ColorVariance.B *
                    rnd - particle->ColorB) * timeSpent;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                float val = kf.Color.A;
                particle->DeltaColorA = (val + kf.ColorVariance.A *
                    rnd - particle->ColorA) * timeSpent;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (kf.Size.X + kf.SizeVariance.X *
                    rnd - particle->SizeX) * timeSpent;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }
            // rnd is drawn before the branch because both branches use it. Without the Frame flag,
            // FrameSpeed is redrawn from the emitter instead of aimed at the keyframe's frame.
            rnd = 1f - random.NextFloat() * 2f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (kf.Frame + kf.FrameVariance * rnd - particle->Frame) * timeSpent;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
            }

            return true;
        }
    }
}
