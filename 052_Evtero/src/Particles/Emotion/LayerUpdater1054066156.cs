/*
 * Updates one layer of a 2D particle effect each frame and stores the particles as packed structs
 * in the layer's byte buffer. Update first ages live particles, moving each to its next keyframe
 * or removing it. It then spawns new particles from every emitter context, first the queued count
 * and then at a timed rate, up to a particle limit. InitParticle fills a new particle from the
 * emitter settings with random variance and a color mask sample. NextKeyFrame turns the next
 * keyframe into per-second rates, which StepParticle applies along with the physics, so a new
 * particle must pass through InitParticle and then NextKeyFrame before it is stepped.
 */
using System;
using System.Numerics;

using Evtero.Utils;

namespace Evtero.Particles.Emotion {
    public class LayerUpdater1054066156 : LayerUpdater {
        /// <summary>
        /// Byte size of one particle; Update reads ParticlesData as a contiguous array of this
        /// struct, so the buffer's length must be a multiple of this.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// Writes every starting field of a new particle. The delta argument is the fraction of the
        /// frame by which the particle is older than the frame's end: 0 for queued emissions, and
        /// the leftover time divided by the frame time for timed ones.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin,
            in Matrix2D transform, Particle13877320* particle, float delta) {
            Vector2D temp, position;
            ref Emitter emitter = ref layer.Emitter;
            float t;

            // t = 1 - 2r, so a draw of 0.25 gives t = 0.5 and lifetime = base + half the variance;
            // the same pattern spreads every randomized value around its base.
            t = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitOffset = default;
            // The emit point is moved from Position toward PrevPosition by delta, so with delta
            // 0.25 it sits a quarter of the way back along the emitter's last move. Particles
            // spawned within one frame therefore trail the moving emitter instead of stacking.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitOffset);
            Vector2D.Multiply(in emitOffset, delta, out emitOffset);
            Vector2D.Add(in emitterContext.Position, in emitOffset, out particle->EmitPosition);
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            // temp keeps these raw draws, because the color mask below is sampled with the same
            // values as the position jitter.
            temp.X = random.NextFloat();
            position.X += (temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            // Shifts the shape point into the emitter's placement relative to origin, before the
            // 2x2 transform is applied.
            position.X += emitter.EmitterPosition.X - origin.X;
            temp.Y = random.NextFloat();
            position.Y += (temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // The transform applies A, B, C and D as a 2x2 matrix with rows (A, B) and (C, D); it
            // has no translation part, which is carried separately by EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            // RenderPosition is always EmitPosition plus Position; Position stays relative to the
            // emit point, and the radial and tangential forces in StepParticle depend on that.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Adding DirectionOrigin moves the point that particles fly away from. The zero check
            // avoids normalizing a zero vector; a particle at that exact point gets no direction,
            // so its speed has no effect and only the inherited motion below moves it.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;
            if (position.X != 0.0f || position.Y != 0.0f) {
                Vector2D.Normalize(in position, out position);
            }
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            // Speed.
            t = 1.0f - random.NextFloat() * 2.0f;
            float magnitude = emitter.Speed + emitter.SpeedVariance * t;
            particle->Direction.X *= magnitude;
            particle->Direction.Y *= magnitude;
            // Radial Accel.
            t = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;
            // Tangential Accel.
            t = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;

            // Inheritance is added after scaling, so the emitter's own motion is not multiplied by
            // the particle's random speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Color mask.
            int maskX = (int)(temp.X * (emitter.ColorMaskImageSize.Width - 1));
            int maskY = (int)(temp.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* ptr = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
            ptr += maskX + maskY * emitter.ColorMaskImageSize.Width;
            Color color1 = default;
            color1.Argb = *ptr;
            ColorF mask = default;
            // Pixel channels are scaled to 0..1 so they can act as multipliers on the keyframe
            // color.
            mask.R = color1.R * (1.0f / 255);
            mask.G = color1.G * (1.0f / 255);
            mask.B = color1.B * (1.0f / 255);
            mask.A = color1.A * (1.0f / 255);

            // Color R.
            t = 1.0f - random.NextFloat() * 2.0f;
            // The channel is the keyframe color times the mask, then blended toward the emitter
            // context's color by ColorInheritance, then offset by the variance. For example, color
            // 1, mask 0.5, inheritance 0.25 and context 0.8 give 0.5 * 0.75 + 0.8 * 0.25 = 0.575.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is kept per particle, because NextKeyFrame multiplies every later target
            // color by it.
            particle->ColorMaskR = mask.R;
            particle->ColorR *= mask.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t;

            // Color G.
            t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = mask.G;
            particle->ColorG *= mask.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;

            // Color B.
            t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = mask.B;
            particle->ColorB *= mask.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t;

            // Color A.
            t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = mask.A;
            particle->ColorA *= mask.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * t;

            // Size.
            t = 1.0f - random.NextFloat() * 2.0f;
            // Only the X size is tracked; RenderSizeX mirrors it for drawing.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
            particle->RenderSizeX = particle->SizeX;

            // Frame.
            t = 1.0f - random.NextFloat() * 2.0f;
            // Frame and FrameSpeed follow the same base-plus-variance pattern as the other fields;
            // NextKeyFrame sets FrameSpeed again when the particle enters its first segment.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t;

            // Frame Speed.
            t = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
        }

        /// <summary>
        /// frameTime is taken in milliseconds. Live particles are updated before new ones are
        /// emitted, so particles born in this call are aged only by their own leftover time and are
        /// not stepped a second time.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime) {
            // 16 ms gives 0.016 s and a timeDivider of 62.5; the divider turns leftover seconds
            // into the frame fraction that InitParticle expects.
            float timeInSeconds = frameTime * (1.0f / 1000.0f);
            float timeDivider = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* pData = layer.ParticlesData) {
                Particle13877320* particles = (Particle13877320*)pData;

                // A single physics context is built per call with gravity and wind already scaled,
                // and every StepParticle call in this update shares it.
                PhysicsEnvironmentContext* physicsEnvContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvContext);

                // Update existing particles.
                for (int pidx = 0; pidx < layer.ParticlesCount; pidx++) {
                    // When a particle reaches the start of its target keyframe, it either moves to
                    // the next segment or is removed. Both paths decrement pidx so that the same
                    // slot is processed again.
                    if (ProcessLifeTime(&particles[pidx], layer.KeyFrames, timeInSeconds)) {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvContext, &particles[pidx], timeInSeconds);
                    }
                    else {
                        // Removal swaps the last particle into this slot, which keeps the array
                        // dense without shifting. The moved particle is then reprocessed in this
                        // slot; if the removed one was last, the loop just ends.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[pidx])) {
                            layer.ParticlesCount--;
                            particles[pidx] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The time is subtracted here because the repeat visit calls
                            // ProcessLifeTime again and would otherwise add this frame's time
                            // twice.
                            particles[pidx].ElapsedTime -= timeInSeconds;
                        }
                        pidx--;
                    }
                }

                // Emit new particles.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emittersCtx = layer.EmitterContexts;
                // The limit is capped by Capacity because new particles are written directly at
                // index ParticlesCount in the buffer.
                uint maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticles > layer.Capacity) maxParticles = layer.Capacity;

                // Emit delayed particles.
                for (int eidx = 0; eidx < layer.EmittersCount; eidx++) {
                    ref EmitterContext emitterCtx = ref emittersCtx[eidx];
                    while (emitterCtx.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles) {
                        InitParticle(random, layer, ref emitterCtx, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterCtx.EmitParticleCount--;
                    }
                }

                // Emit particles in time.
                ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;
                // EmissionRate works as seconds per particle: emitCount builds up elapsed seconds
                // and each spawn uses up one rate. With a rate of 0.01, a carried 0.002 and a
                // 0.025 s frame, 0.027 gives two particles aged 0.017 and 0.007, and 0.007 is
                // carried over.
                float emissionRate = emitterEnv.EmissionRate;
                if (emissionRate > 0.0f) {
                    for (int eidx = 0; eidx < layer.EmittersCount; eidx++) {
                        ref EmitterContext ctx = ref emittersCtx[eidx];
                        float t1 = (ctx.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (t1 < 0) continue;
                        // A Duration of -1 means the context keeps emitting for its whole time.
                        if (emitterEnv.Duration != -1 && t1 > emitterEnv.Duration) continue;
                        // The check is skipped for the default 0 to 1 window; otherwise emission
                        // is limited to that fraction of the context's LifeTime.
                        if (emitterEnv.StartEmitTimePercent != 0.0f || emitterEnv.EndEmitTimePercent != 1.0f) {
                            float t2 = emitterEnv.StartEmitTimePercent * ctx.LifeTime;
                            float t3 = emitterEnv.EndEmitTimePercent * ctx.LifeTime;
                            if (ctx.ElapsedTime < t2 || ctx.ElapsedTime > t3) continue;
                        }
                        float emitCount = ctx.EmitCount + timeInSeconds;
                        while (emitCount >= emissionRate && layer.ParticlesCount < maxParticles) {
                            emitCount -= emissionRate;
                            InitParticle(random, layer, ref ctx, origin, transform, &particles[layer.ParticlesCount], emitCount * timeDivider);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The new particle is aged by the leftover time so particles spawned
                            // within one frame do not bunch together. If that time passes a
                            // keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A particle that is not kept is left uncounted, so the next spawn
                            // overwrites its slot.
                            if (kept) {
                                StepParticle(layer.PhysicsEnvironment, physicsEnvContext, &particles[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        // This is reached only when the particle limit stopped the loop; the
                        // modulo drops the whole backlog so it does not burst out once slots free
                        // up.
                        if (emitCount >= emissionRate) {
                            emitCount %= emissionRate;
                        }
                        ctx.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the target keyframe, so this returns true while the particle has
        /// not reached that keyframe's start time. For example, LifeTime 2 with StartTimePercent
        /// 0.5 stays true until 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by the layer scale once per update, not once per
        /// particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
            // Gravity.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            // Wind.
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Uses semi-implicit Euler: velocity (Direction) is updated first, and position then moves
        /// with the new velocity. Wind is added to position directly, so it never builds up into
        /// velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle13877320* particle, float timeInSeconds) {
            // Color, size and frame change linearly at the per-second rates that NextKeyFrame set
            // for the current segment.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            // Radial acceleration points away from the emit point along Position, and tangential
            // is that direction turned a quarter turn. The zero check avoids normalizing a zero
            // vector, so a particle sitting exactly on its emit point gets neither.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f) {
                Vector2D radialAccel = default;
                Vector2D.Normalize(in particle->Position, out radialAccel);
                Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);
                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;
                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;
                acceleration.X = radialAccel.X + tangentialAccel.X;
                acceleration.Y = radialAccel.Y + tangentialAccel.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magForce = default;
            // The pull toward MagneticPoint uses the particle's absolute position (EmitPosition
            // plus Position) and grows with distance.
            Vector2D.Subtract(in physicsEnvironment.MagneticPoint, in particle->EmitPosition, out magForce);
            Vector2D.Subtract(in magForce, in particle->Position, out magForce);
            magForce.X *= physicsEnvironment.MagneticForce;
            magForce.Y *= physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magForce, out acceleration);

            Vector2D airRes = default;
            // Drag is proportional to the current velocity and opposes it.
            Vector2D.Multiply(in particle->Direction, -physicsEnvironment.AirResistance, out airRes);
            Vector2D.Add(in acceleration, in airRes, out acceleration);

            // Velocity
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blend position to other position.
            float t1 = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, t1, out particle->RenderPosition);
        }

        /// <summary>
        /// Returns false when the particle should end. Otherwise it advances KeyFrameIndex and sets
        /// every rate so each enabled value reaches the new keyframe's target exactly at that
        /// keyframe's start time.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle) {
            // At the last keyframe the particle dies unless Loopback is set and it has a lifetime.
            // With loopback, time and index restart, and the particle keeps its current values as
            // the new start.
            if (particle->KeyFrameIndex >= keyframes.Length - 1) {
                // Bail out if loopback disabled or the particle has no lifetime.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) {
                    return false;
                }
                // The index restarts at 0 and is then advanced to 1 below, so a looping particle
                // heads toward keyframe 1 from its current values.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 prevKeyframe = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe being left and control which values change during the
            // segment now starting.
            ParticlesFlags flags = prevKeyframe.UpdateFlags;
            particle->KeyFrameIndex++;
            float invTime;
            float t1;

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // invTime is 1 over the seconds left until the target keyframe; remaining values of
            // 0.5 s and a color change from 0.2 to 0.8 give a DeltaColorR of 1.2 per second.
            invTime = 1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Color R.
            if ((flags & ParticlesFlags.ColorR) != 0) {
                t1 = (1.0f - random.NextFloat() * 2.0f);
                // The target is masked as the starting color was, so the particle's mask tint
                // stays through every keyframe.
                float endColor = keyframe.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((endColor + keyframe.ColorVariance.R * t1) - particle->ColorR) * invTime;
            }
            else {
                particle->DeltaColorR = 0.0f;
            }

            // Color G.
            if ((flags & ParticlesFlags.ColorG) != 0) {
                t1 = (1.0f - random.NextFloat() * 2.0f);
                float endColor = keyframe.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((endColor + keyframe.ColorVariance.G * t1) - particle->ColorG) * invTime;
            }
            else {
                particle->DeltaColorG = 0.0f;
            }

            // Color B.
            if ((flags & ParticlesFlags.ColorB) != 0) {
                t1 = (1.0f - random.NextFloat() * 2.0f);
                float endColor = keyframe.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((endColor + keyframe.ColorVariance.B * t1) - particle->ColorB) * invTime;
            }
            else {
                particle->DeltaColorB = 0.0f;
            }

            // Color A.
            if ((flags & ParticlesFlags.ColorA) != 0) {
                t1 = (1.0f - random.NextFloat() * 2.0f);
                float endColor = keyframe.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((endColor + keyframe.ColorVariance.A * t1) - particle->ColorA) * invTime;
            }
            else {
                particle->DeltaColorA = 0.0f;
            }

            // Size X.
            if ((flags & ParticlesFlags.SizeX) != 0) {
                t1 = (1.0f - random.NextFloat() * 2.0f);
                particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * t1 - particle->SizeX) * invTime;
            }
            else {
                particle->DeltaSizeX = 0.0f;
            }

            // Frame.
            t1 = (1.0f - random.NextFloat() * 2.0f);
            if ((flags & ParticlesFlags.Frame) != 0) {
                particle->FrameSpeed = (keyframe.Frame + keyframe.FrameVariance * t1 - particle->Frame) * invTime;
            }
            else {
                // Without the Frame flag the frame advances at a fresh emitter speed and does not
                // aim at the keyframe's frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t1;
            }

            return true;
        }
    }
}
