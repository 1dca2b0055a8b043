/*
 * Advances, retires and spawns the particles of one layer each frame, keeping them as packed
 * Particle7585864 records inside the layer's byte buffer. Update first walks the live particles:
 * ProcessLifeTime ages each one toward the start of its current target keyframe, StepParticle
 * integrates color, size, frame and motion, and NextKeyFrame either sets fresh per-second deltas
 * toward the following keyframe or ends the particle. Update then emits queued burst particles and
 * rate-based particles per emitter context, each built by InitParticle and given its first deltas
 * by NextKeyFrame. The live count stays below the smaller of the environment's particle limit and
 * the layer capacity.
 */
using Evtero;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2121516524 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the stride at which Update reads ParticlesData as an
        /// array of Particle7585864.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);
        /// <summary>
        /// delta places the emit point part of the way back from the context's current Position
        /// toward PrevPosition, so 0 means the current position. For example, Position (10,0),
        /// PrevPosition (0,0) and delta 0.25 give an offset of (-2.5,0) and an EmitPosition of
        /// (7.5,0).
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D position7585864 = default, direction7585864;
            ref Emitter emitter7585864 = ref layer.Emitter;
            // 1 - r * 2 maps a draw r from 0..1 onto 1..-1, so every Variance field acts as a
            // symmetric spread. For example, r = 0.25 gives 0.5, and LifeTime 2 with
            // LifeTimeVariance 0.4 then gives 2.2.
            float variance7585864 = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter7585864.LifeTime + emitter7585864.LifeTimeVariance * variance7585864;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            Vector2D frameOffset7585864 = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out frameOffset7585864);
            Vector2D.Multiply(in frameOffset7585864, delta, out frameOffset7585864);
            Vector2D.Add(in emitterContext.Position, in frameOffset7585864, out particle->EmitPosition);
            // The emitted vector first becomes the spawn offset, after adding jitter and the
            // emitter position relative to origin. With DirectionOrigin added below, it then also
            // gives the launch direction.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out direction7585864);
            // position7585864 only holds the two random draws; each one is mapped through * 2 - 1
            // onto plus or minus PositionVariance.
            position7585864.X = random.NextFloat();
            direction7585864.X += (position7585864.X * 2 - 1) * emitter7585864.PositionVariance.X;
            direction7585864.X += emitter7585864.EmitterPosition.X - origin.X;
            position7585864.Y = random.NextFloat();
            direction7585864.Y += (position7585864.Y * 2 - 1) * emitter7585864.PositionVariance.Y;
            direction7585864.Y += emitter7585864.EmitterPosition.Y - origin.Y;
            // The offset goes through transform as a 2x2 matrix (A B over C D). Position stays
            // relative to EmitPosition, and RenderPosition is the absolute sum of the two.
            particle->Position.X = transform.A * direction7585864.X + transform.B * direction7585864.Y;
            particle->Position.Y = transform.C * direction7585864.X + transform.D * direction7585864.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            direction7585864.X += emitter7585864.DirectionOrigin.X;
            direction7585864.Y += emitter7585864.DirectionOrigin.Y;
            // A zero vector is not normalized, so it stays zero and such a particle starts with no
            // launch speed of its own, only what SpeedInheritance adds.
            if (direction7585864.X != 0 || direction7585864.Y != 0)
                Vector2D.Normalize(in direction7585864, out direction7585864);
            particle->Direction.X = transform.A * direction7585864.X + transform.B * direction7585864.Y;
            particle->Direction.Y = transform.C * direction7585864.X + transform.D * direction7585864.Y;
            variance7585864 = 1 - random.NextFloat() * 2;
            // Speed scales the transformed unit direction into a velocity.
            float speed7585864 = emitter7585864.Speed + emitter7585864.SpeedVariance * variance7585864;
            particle->Direction.X *= speed7585864;
            particle->Direction.Y *= speed7585864;
            variance7585864 = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter7585864.RadialAccel + emitter7585864.RadialAccelVariance * variance7585864;
            variance7585864 = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter7585864.TangentialAccel + emitter7585864.TangentialAccelVariance * variance7585864;
            // Emitter motion is added after the transform and speed scaling, so the inherited part
            // is neither rotated nor scaled.
            particle->Direction.X += emitterContext.Direction.X * emitter7585864.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter7585864.SpeedInheritance;
            // Each channel gets its own draw, so channels vary independently. Every draw here uses
            // the shared random sequence, so reordering these steps changes all later values for
            // the same random state.
            variance7585864 = 1 - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // ColorInheritance blends keyframe 0 with the context color: 0 keeps the keyframe and
            // 1 takes the context. For example, keyframe R 1, context R 0 and inheritance 0.25
            // give 0.75; ColorVariance 0.1 with variance -0.5 then gives 0.70.
            particle->ColorR = particle->ColorR * (1 - emitter7585864.ColorInheritance) + emitterContext.Color.R * emitter7585864.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance7585864;
            variance7585864 = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter7585864.ColorInheritance) + emitterContext.Color.G * emitter7585864.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance7585864;
            variance7585864 = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter7585864.ColorInheritance) + emitterContext.Color.B * emitter7585864.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance7585864;
            variance7585864 = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter7585864.ColorInheritance) + emitterContext.Color.A * emitter7585864.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance7585864;
            variance7585864 = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size uses the same blend as color. RenderSize starts equal to it, and StepParticle
            // keeps it in step.
            particle->SizeX = particle->SizeX * (1 - emitter7585864.SizeInheritance) + emitterContext.Size.X * emitter7585864.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance7585864;
            particle->RenderSizeX = particle->SizeX;
            variance7585864 = 1 - random.NextFloat() * 2;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter7585864.SizeInheritance) + emitterContext.Size.Y * emitter7585864.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance7585864;
            particle->RenderSizeY = particle->SizeY;
            variance7585864 = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance7585864;
            variance7585864 = 1 - random.NextFloat() * 2;
            // This FrameSpeed holds only until NextKeyFrame runs, which either replaces it with a
            // rate toward the next keyframe's frame or redraws it from the emitter.
            particle->FrameSpeed = emitter7585864.FrameSpeed + emitter7585864.FrameSpeedVariance * variance7585864;
        }
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds. For example, 16 ms gives dt 0.016 s and dtInv 62.5,
            // which InitParticle uses to turn leftover seconds into a fraction of the frame.
            float dt7585864 = frameTime * 0.001f;
            float dtInv7585864 = 1 / dt7585864;
            layer.ElapsedTime += dt7585864;
            // fixed pins the byte buffer so the pointer stays valid while the records are read and
            // written through it.
            fixed (byte* ptrParticles7585864 = layer.ParticlesData)
            {
                Particle7585864* particles7585864 = (Particle7585864*) ptrParticles7585864;
                // One per-frame context holds gravity and wind after scaling, so StepParticle does
                // not rescale them for each particle.
                PhysicsEnvironmentContext* context7585864 = stackalloc PhysicsEnvironmentContext[1];
                context7585864->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context7585864);
                // addTime is the time still to be added to the particle at the current index. It
                // drops to 0 when a particle is revisited after a keyframe change, so the frame's
                // time is never counted twice.
                float addTime7585864 = dt7585864;
                for (int index7585864 = 0; index7585864 < layer.ParticlesCount; index7585864++)
                {
                    // A particle that reaches its target keyframe is not stepped here.
                    // NextKeyFrame retargets it, index-- visits it again with 0 added time, and
                    // that second pass steps it.
                    if (ProcessLifeTime(&particles7585864[index7585864], layer.KeyFrames, addTime7585864))
                    {
                        StepParticle(layer.PhysicsEnvironment, context7585864, &particles7585864[index7585864], dt7585864);
                        addTime7585864 = dt7585864;
                    }
                    else
                    {
                        addTime7585864 = 0;
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles7585864[index7585864]))
                        {
                            // Swap-remove: the last live record is copied into this slot and
                            // index-- processes it next with the full dt, because it has not been
                            // aged yet. If the removed particle was the last one, it copies onto
                            // itself and the loop ends. Array order is not kept.
                            layer.ParticlesCount--;
                            particles7585864[index7585864] = particles7585864[layer.ParticlesCount];
                            addTime7585864 = dt7585864;
                        }
                        index7585864--;
                    }
                }

                // Prepare runs once per frame, before any Emit call made by InitParticle.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts7585864 = layer.EmitterContexts;
                // The emission cap is the smaller of the environment's ParticleLimit and the layer
                // capacity, so writes stay inside the buffer.
                uint emitLimit7585864 = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (emitLimit7585864 > layer.Capacity)
                    emitLimit7585864 = layer.Capacity;
                for (int emitterIndex7585864 = 0; emitterIndex7585864 < layer.EmittersCount; emitterIndex7585864++)
                {
                    ref EmitterContext emitterContext7585864 = ref emitterContexts7585864[emitterIndex7585864];
                    // Burst emission: when the cap is reached, the remaining EmitParticleCount
                    // stays on the context and is emitted in a later frame once there is room.
                    // Delta 0 places these particles at the context's current position.
                    while (emitterContext7585864.EmitParticleCount > 0 && layer.ParticlesCount < emitLimit7585864)
                    {
                        InitParticle(random, layer, ref emitterContext7585864, origin, transform, &particles7585864[layer.ParticlesCount], 0);
                        // Gives the new particle its per-second deltas toward keyframe 1.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles7585864[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext7585864.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment7585864 = ref layer.EmitterEnvironment;
                // EmissionRate is compared with accumulated seconds, so it acts as the interval
                // between particles, and EmitCount carries the leftover time across frames.
                float emissionRate7585864 = environment7585864.EmissionRate;
                if (emissionRate7585864 > 0)
                {
                    for (int emitterIndex7585864 = 0; emitterIndex7585864 < layer.EmittersCount; emitterIndex7585864++)
                    {
                        ref EmitterContext emitterContext7585864 = ref emitterContexts7585864[emitterIndex7585864];
                        // ElapsedTime advances before the checks below, so time still passes for
                        // contexts that are skipped.
                        float emitElapsedTime7585864 = emitterContext7585864.ElapsedTime += dt7585864;
                        // A context that failed its probability roll never emits over time.
                        if (emitElapsedTime7585864 < 0)
                            continue;
                        // A Duration of -1 means the context emits with no time limit.
                        if (environment7585864.Duration != -1f && emitElapsedTime7585864 > environment7585864.Duration)
                            continue;
                        // The emit window is a fraction of the context's LifeTime. It is checked
                        // only when it differs from the full 0..1 range. For example, Start 0.2,
                        // End 0.5 and LifeTime 4 emit only between 0.8 s and 2 s.
                        if (environment7585864.StartEmitTimePercent != 0 || environment7585864.EndEmitTimePercent != 1)
                        {
                            float startEmitTime7585864 = environment7585864.StartEmitTimePercent * emitterContext7585864.LifeTime;
                            float endEmitTime7585864 = environment7585864.EndEmitTimePercent * emitterContext7585864.LifeTime;
                            if (emitterContext7585864.ElapsedTime < startEmitTime7585864 || emitterContext7585864.ElapsedTime > endEmitTime7585864)
                                continue;
                        }
                        // For example, rate 0.005, a carried EmitCount of 0.002 and dt 0.016 give
                        // total 0.018. The loop then spawns three particles with leftovers 0.013,
                        // 0.008 and 0.003, which are frame fractions 0.8125, 0.5 and 0.1875, and
                        // stores 0.003.
                        float total7585864 = emitterContext7585864.EmitCount + dt7585864;
                        while (total7585864 >= emissionRate7585864 && layer.ParticlesCount < emitLimit7585864)
                        {
                            total7585864 -= emissionRate7585864;
                            // The leftover time, as a fraction of the frame, sets how far back
                            // along the emitter's path this particle appears, since earlier spawns
                            // have more time left over.
                            InitParticle(random, layer, ref emitterContext7585864, origin, transform, &particles7585864[layer.ParticlesCount], total7585864 * dtInv7585864);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles7585864[layer.ParticlesCount]);
                            // Ages the new particle by its leftover time so particles spawned
                            // within one frame are spread out. If that time passes a keyframe, the
                            // particle moves on to its next keyframe as a live particle does, and
                            // it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles7585864[layer.ParticlesCount], layer.KeyFrames, total7585864);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles7585864[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles7585864[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Steps the particle by its leftover time so its motion matches
                                // its earlier spawn moment.
                                StepParticle(layer.PhysicsEnvironment, context7585864, &particles7585864[layer.ParticlesCount], total7585864);
                                layer.ParticlesCount++;
                            }
                        }
                        // When the cap stops the loop, total can hold several whole intervals. The
                        // modulo drops them, so no backlog is spawned in a burst later. For
                        // example, rate 0.005 and total 0.018 leave 0.003.
                        if (total7585864 >= emissionRate7585864)
                            total7585864 %= emissionRate7585864;
                        emitterContext7585864.EmitCount = total7585864;
                    }
                }
            }
        }
        /// <summary>
        /// KeyFrameIndex already points at the keyframe being approached, because NextKeyFrame
        /// increments it. This returns true while the particle has not reached that keyframe's
        /// start. For example, LifeTime 2 and StartTimePercent 0.5 keep it true until ElapsedTime
        /// reaches 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Gravity and wind are multiplied by scale into the shared context before any particle is
        /// stepped.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Explicit step: property deltas are applied first, then the summed acceleration updates
        /// velocity (Direction), and the new velocity moves Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D acceleration = Vector2D.Zero;
            Vector2D norm = default, magneticForce, dragForce, cubic = default;
            // Radial acceleration acts along the normalized offset from the emit point, and
            // tangential acceleration acts along (y, -x), perpendicular to it. A particle exactly
            // at its emit point has no direction here, so both are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out norm);
                Vector2D norm2 = new Vector2D(norm.Y, -norm.X);
                norm.X *= particle->RadialAccel;
                norm.Y *= particle->RadialAccel;
                norm2.X *= particle->TangentialAccel;
                norm2.Y *= particle->TangentialAccel;
                acceleration.X = norm.X + norm2.X;
                acceleration.Y = norm.Y + norm2.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            // The magnetic pull grows linearly with the distance from the particle's absolute
            // position to MagneticPoint.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticForce, out acceleration);
            // Drag opposes velocity in proportion to its size and AirResistance.
            dragForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            dragForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in dragForce, out acceleration);
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves Position directly instead of adding to velocity, so it gives a steady
            // drift that drag does not slow.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // RenderPosition is mixed with BlendPosition by weight ElapsedTime / LifeTime times
            // BlendAlphaMultiplier. For example, half the life and a multiplier of 0.5 give 0.25.
            float blendDelta = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, physicsEnvironment.BlendPosition, blendDelta, out particle->RenderPosition);
            float cubicDelta = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, cubicDelta, out cubic);
            Vector2D.Add(in particle->RenderPosition, in cubic, out particle->RenderPosition);
        }
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // At the last key frame the particle is removed, unless the emitter loops back. A loop
            // restarts at key frame 0 with ElapsedTime reset to 0. A particle with no lifetime is
            // removed even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            // The current keyframe's UpdateFlags choose which properties change on the way to the
            // next keyframe. Properties whose flag is unset get a zero delta and stay constant.
            ref KeyFrame2 current7585864 = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags7585864 = current7585864.UpdateFlags;
            particle->KeyFrameIndex++;
            float timeDelta7585864, variance7585864, tmpValue7585864, colorG7585864, colorB7585864, colorA7585864;
            ref KeyFrame2 next7585864 = ref keyframes[particle->KeyFrameIndex];
            // timeDelta is 1 over the seconds left until the next keyframe starts, so each delta
            // reaches its target exactly then. For example, ColorR 0.2, target 1.0, LifeTime 2,
            // next start 0.5 and ElapsedTime 0.2 leave 0.8 s, giving 1.0 per second.
            timeDelta7585864 = 1 / (next7585864.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags7585864 & ParticlesFlags.ColorR) != 0)
            {
                variance7585864 = 1 - random.NextFloat() * 2;
                tmpValue7585864 = next7585864.Color.R;
                particle->DeltaColorR = (tmpValue7585864 + next7585864.ColorVariance.R * variance7585864 - particle->ColorR) * timeDelta7585864;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags7585864 & ParticlesFlags.ColorG) != 0)
            {
                variance7585864 = 1 - random.NextFloat() * 2;
                colorG7585864 = next7585864.Color.G;
                particle->DeltaColorG = (colorG7585864 + next7585864.ColorVariance.G * variance7585864 - particle->ColorG) * timeDelta7585864;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags7585864 & ParticlesFlags.ColorB) != 0)
            {
                variance7585864 = 1 - random.NextFloat() * 2;
                colorB7585864 = next7585864.Color.B;
                particle->DeltaColorB = (colorB7585864 + next7585864.ColorVariance.B * variance7585864 - particle->ColorB) * timeDelta7585864;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags7585864 & ParticlesFlags.ColorA) != 0)
            {
                variance7585864 = 1 - random.NextFloat() * 2;
                colorA7585864 = next7585864.Color.A;
                particle->DeltaColorA = (colorA7585864 + next7585864.ColorVariance.A * variance7585864 - particle->ColorA) * timeDelta7585864;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags7585864 & ParticlesFlags.SizeX) != 0)
            {
                variance7585864 = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (next7585864.Size.X + next7585864.SizeVariance.X * variance7585864 - particle->SizeX) * timeDelta7585864;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags7585864 & ParticlesFlags.SizeY) != 0)
            {
                variance7585864 = 1 - random.NextFloat() * 2;
                particle->DeltaSizeY = (next7585864.Size.Y + next7585864.SizeVariance.Y * variance7585864 - particle->SizeY) * timeDelta7585864;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            // This draw happens whether or not the Frame flag is set, so the random sequence
            // advances the same way in both cases.
            variance7585864 = 1 - random.NextFloat() * 2;
            if ((flags7585864 & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed becomes the rate that reaches the next
                // keyframe's frame on time. Without it, FrameSpeed is redrawn from the emitter.
                particle->FrameSpeed = (next7585864.Frame + next7585864.FrameVariance * variance7585864 - particle->Frame) * timeDelta7585864;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance7585864;
            }
            return true;
        }
    }
}
