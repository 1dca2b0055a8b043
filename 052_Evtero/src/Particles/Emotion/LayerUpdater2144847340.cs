/*
 * Simulates one layer of a 2D particle effect each frame, storing its particles as a packed array
 * of fixed-size structs inside the layer's byte buffer. Update first ages every live particle,
 * either advancing it through its keyframes with NextKeyFrame or removing it, and moves the
 * survivors with StepParticle. It then spawns burst particles and rate-based particles from each
 * emitter context. A new particle is set up by InitParticle and then needs a NextKeyFrame call,
 * which sets the per-second deltas that StepParticle applies until ProcessLifeTime reports the
 * next keyframe's start time.
 */
namespace Evtero.Particles.Emotion {
    using System;
    using Evtero.Utils;

    public class LayerUpdater2144847340 : LayerUpdater {
        /// <summary>
        /// Byte size of one particle struct, which is the stride of the packed array that Update
        /// reads from layer.ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize { get => sizeof(Particle14139464); }

        /// <summary>
        /// Fills a fresh particle from the emitter's base values plus random variance, using
        /// keyframe 0 for color, size, rotation and frame, and leaves the deltas for NextKeyFrame.
        /// delta is a fraction of the frame and places the spawn point between the context's
        /// current and previous positions.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta) {
            Vector2D randVec;
            Vector2D vector;

            ref Emitter emitter = ref layer.Emitter;

            // Maps a draw r to 1 - 2r, a symmetric factor for variance: r = 0.25 gives 0.5 and r =
            // 0.75 gives -0.5. Each variance in this method takes a fresh draw.
            float rand = 1F - random.NextFloat() * 2;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // With delta 0.25 the emit position lies a quarter of the way from Position back
            // toward PrevPosition, so particles spawned at different leftover times spread along a
            // moving emitter's path instead of stacking on one point.
            Vector2D offset = emitterContext.PrevPosition - emitterContext.Position;
            offset *= delta;

            particle->EmitPosition = emitterContext.Position + offset;
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out vector);

            // The raw draw is kept in randVec so the same value that jitters the position also
            // picks the color mask pixel below.
            randVec.X = random.NextFloat();
            vector.X += (randVec.X * 2 - 1) * emitter.PositionVariance.X;
            vector.X += emitter.EmitterPosition.X - origin.X;

            randVec.Y = random.NextFloat();
            vector.Y += (randVec.Y * 2 - 1) * emitter.PositionVariance.Y;
            vector.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is an offset from EmitPosition, passed through the 2x2 matrix. For example,
            // A=0, B=-1, C=1, D=0 turns the offset (1, 0) into (0, 1).
            particle->Position.X = transform.A * vector.X + transform.B * vector.Y;
            particle->Position.Y = transform.C * vector.X + transform.D * vector.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The direction is taken after DirectionOrigin is added to the untransformed offset,
            // so particles fly away from that point. A zero result is left unnormalized, which
            // gives no launch speed and leaves only inherited motion.
            vector.X += emitter.DirectionOrigin.X;
            vector.Y += emitter.DirectionOrigin.Y;
            if (vector.X != 0 || vector.Y != 0) {
                Vector2D.Normalize(in vector, out vector);
            }

            particle->Direction.X = transform.A * vector.X + transform.B * vector.Y;
            particle->Direction.Y = transform.C * vector.X + transform.D * vector.Y;

            rand = 1F - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * rand;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rand = 1F - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;

            rand = 1F - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;

            // Adds a share of the emitter context's own motion; a SpeedInheritance of 0 adds none.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Scales the position draw to pixel indices; a width of 64 and a draw of 0.5 give
            // column 31. The mask is read as row-major 32-bit ARGB pixels.
            int mapX = (int)(randVec.X * (emitter.ColorMaskImageSize.Width - 1));
            int mapY = (int)(randVec.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* maskPtr = (uint*)emitter.ColorMaskImage;
            maskPtr += mapX + mapY * emitter.ColorMaskImageSize.Width;
            Color mask;
            mask.Argb = *maskPtr;
            ColorF Mask;
            // Converts each channel from 0..255 to 0..1. The mask is also stored on the particle
            // because NextKeyFrame multiplies every later target color by it.
            Mask.R = mask.R * (1.0F / 255);
            Mask.G = mask.G * (1.0F / 255);
            Mask.B = mask.B * (1.0F / 255);
            Mask.A = mask.A * (1.0F / 255);

            rand = 1F - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = Mask.R;
            particle->ColorR *= Mask.R;
            // Blends the masked keyframe color with the context's color. Keyframe R 1, mask 0.5,
            // inheritance 0.25 and context R 0.2 give 0.5*0.75 + 0.2*0.25 = 0.425 before variance.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand;

            rand = 1F - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = Mask.G;
            particle->ColorG *= Mask.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rand;

            rand = 1F - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = Mask.B;
            particle->ColorB *= Mask.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand;

            rand = 1F - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = Mask.A;
            particle->ColorA *= Mask.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rand;

            rand = 1F - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
            // RenderSizeX starts equal to SizeX. StepParticle rebuilds it from SizeX each step and
            // adds turbulence only to this render copy.
            particle->RenderSizeX = particle->SizeX;
            
            rand = 1F - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rand;
            
            rand = 1F - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame;
            particle->Frame += layer.KeyFrames[0].FrameVariance * rand;
            
            rand = 1F - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }
        
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
            // frameTime arrives in milliseconds. invFrameTime turns a leftover time into a
            // fraction of this frame for InitParticle's delta, so frameTime must be nonzero for
            // that fraction to be finite.
            float timeInSeconds = frameTime * 0.001F;
            float invFrameTime = 1.0F / timeInSeconds;
            // The layer clock drives turbulence evolution in StepParticle.
            layer.ElapsedTime += timeInSeconds;
            // Pinning the buffer keeps the particle pointers valid for the whole update, including
            // emission.
            fixed (byte* pData = layer.ParticlesData) {
                Particle14139464* particles = (Particle14139464*)pData;
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are scaled componentwise by scale into a per-frame context, so
                // the layer's stored environment is left unchanged.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);
                for (int i = 0; i < layer.ParticlesCount; i++) {
                    // Live particles are aged before any spawning, so particles spawned later this
                    // frame are not stepped by this loop as well.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds)) {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, timeInSeconds);
                    } else {
                        bool hasNext = NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i);
                        if (!hasNext) {
                            // Removal swaps the last particle into this slot, so particle order is
                            // not kept. The i-- below then processes the moved particle, which has
                            // not been aged yet this frame.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else {
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // After a keyframe advance the slot is re-run through ProcessLifeTime with
                        // the same time step, which was taken back above, so elapsed time is counted
                        // once for that particle.
                        i--;
                    }
                }
                // Prepare runs once before any EmitterFunction.Emit call that InitParticle makes
                // this frame.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit becomes a large uint here and is then capped by
                // Capacity, so both emission loops stop at Capacity.
                uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particlesLimit > layer.Capacity) {
                    particlesLimit = layer.Capacity;
                }
                for (int i = 0; i < layer.EmittersCount; i++) {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Burst particles spawn at the context's current position with delta 0 and are
                    // not stepped this frame. Any count left when the limit is reached stays for
                    // later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit) {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0);
                        // Sets the deltas toward keyframe 1 and advances KeyFrameIndex from 0.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0) {
                    for (int i = 0; i < layer.EmittersCount; i++) {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // emissionRate is compared with accumulated seconds, so it acts as the
                        // interval between spawns.
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 puts no end on emission time.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration) {
                            // The window check runs only when the percentages differ from 0 and 1.
                            // Skipping with continue also leaves EmitCount unchanged, so time
                            // spent outside the window never builds up emissions.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1) {
                                float emitStartTimeLimit = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float emitEndTimeLimit = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < emitStartTimeLimit || emitterContext.ElapsedTime > emitEndTimeLimit) {
                                    continue;
                                }
                            }
                            // EmitCount holds the seconds left over since the last spawn. With
                            // rate 0.01, leftover 0.004 and a 0.016 s frame, the total is 0.020:
                            // one particle spawns aged 0.010 with delta 0.625, the next spawns
                            // aged 0, and 0 carries over.
                            float timeFromLastEmit = emitterContext.EmitCount + timeInSeconds;
                            while (timeFromLastEmit >= emissionRate && layer.ParticlesCount < particlesLimit) {
                                timeFromLastEmit -= emissionRate;
                                // After the subtraction, timeFromLastEmit is how long ago this
                                // particle notionally spawned, so particles spawned earlier in the
                                // frame sit nearer PrevPosition.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, timeFromLastEmit * invFrameTime);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The new particle is advanced by the time since it notionally
                                // spawned. If that reaches a keyframe, it moves on to its next
                                // keyframe as a live particle does, and it is not counted only
                                // when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, timeFromLastEmit);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept) {
                                    // The physics step uses the same age as ProcessLifeTime, so
                                    // the particle starts this frame already moved by that age.
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, timeFromLastEmit);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Time at or above the interval can remain here only when the particle
                            // limit ended the loop. The modulo drops whole intervals, so 0.035
                            // with rate 0.01 keeps 0.005, and blocked spawns do not pile up.
                            if (timeFromLastEmit >= emissionRate) {
                                timeFromLastEmit %= emissionRate;
                            }
                            emitterContext.EmitCount = timeFromLastEmit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still before the start time of
        /// the keyframe it is heading to; LifeTime 2 and StartTimePercent 0.5 put that boundary at
        /// 1.0 s. A false result leaves the extra time in ElapsedTime for the caller to handle.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by a time step. The deltas set by NextKeyFrame change color, size,
        /// rotation and frame linearly, then summed accelerations move the simulated offset. Render
        /// position and size are then rebuilt with blending, curve and turbulence effects that do
        /// not feed back into the simulation.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds) {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Sum all accelerations
            Vector2D acceleration = Vector2D.Zero;
            // Radial and tangential terms need a direction from the emit point, so they are
            // skipped when the offset is exactly zero.
            if (particle->Position.X != 0 || particle->Position.Y != 0) {
                Vector2D posNormalized;
                Vector2D.Normalize(in particle->Position, out posNormalized);
                // Rotating the unit offset by a quarter turn gives the tangent: (1, 0) becomes (0,
                // -1).
                Vector2D radialAccel = new Vector2D(posNormalized.Y, -posNormalized.X);
                posNormalized.X *= particle->RadialAccel;
                posNormalized.Y *= particle->RadialAccel;
                radialAccel.X *= particle->TangentialAccel;
                radialAccel.Y *= particle->TangentialAccel;
                acceleration.X = posNormalized.X + radialAccel.X;
                acceleration.Y = posNormalized.Y + radialAccel.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            
            Vector2D magneticAccel;
            // Pulls toward MagneticPoint in proportion to its distance from the particle's
            // absolute simulated position.
            magneticAccel.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAccel.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            acceleration += magneticAccel;

            Vector2D airResistance;
            // Drag opposes velocity in proportion to it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            acceleration += airResistance;
            
            // Sum physical properties
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts position directly rather than adding to velocity, so air resistance does
            // not slow it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            
            // The factor grows linearly with age: at half the lifetime with a multiplier of 0.5 it
            // is 0.25.
            float alpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, alpha, out particle->RenderPosition);

            float percentLifeTime = particle->ElapsedTime / particle->LifeTime;
            Vector2D globalFactor;
            // A curve sampled by the life fraction adds a position offset that depends only on
            // age, not on earlier steps.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, percentLifeTime, out globalFactor);
            Vector2D.Add(in particle->RenderPosition, in globalFactor, out particle->RenderPosition);

            /* Apply turbulence */

            int u = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime), v = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            u = u < 0 ? -u : u;
            v = v < 0 ? -v : v;

            // Tiles the map with mirroring: uq counts whole widths and tu is the remainder,
            // reflected when uq is odd. With width 4, u = 5 gives uq 1 and tu 1, reflected to 2,
            // so neighbouring tiles meet without a seam.
            int uq = u / physicsEnvironment.TurbulenceMapImageSize.Width, vq = v / physicsEnvironment.TurbulenceMapImageSize.Height;
            int tu = u - uq * physicsEnvironment.TurbulenceMapImageSize.Width, tv = v - vq * physicsEnvironment.TurbulenceMapImageSize.Height;
            tu += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (tu << 1)) * (uq & 1);
            tv += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (tv << 1)) * (vq & 1);
            // Turbulence ramps in from 0 to full strength over TurbulenceFadeInTime seconds of the
            // particle's age.
            float fade = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fade > 1) {
                fade = 1;
            }

            byte* turbulenceImage = (byte*)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulence;
            // The map holds one byte per pixel in rows. X reads the pixel at (tu, tv) and Y reads
            // the vertically flipped row, so one map gives two different components.
            turbulence.X = (turbulenceImage + tu)[tv * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulence.Y = (turbulenceImage + tu)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - tv) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Maps byte values to about -1..1: 0 gives -1 and 255 gives 1.
            Vector2D.Multiply(in turbulence, (2.0F / 255), out turbulence);
            Vector2D.Subtract(in turbulence, 1, out turbulence);

            Vector2D turbulenceRender;
            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * fade, out turbulenceRender);
            // Turbulence is added only to render values, so it is recomputed each step and never
            // accumulates in Position or SizeX.
            Vector2D.Add(in particle->RenderPosition, in turbulenceRender, out particle->RenderPosition);

            float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * fade;
            // Size turbulence uses the X component and is clamped so the drawn size is not
            // negative.
            particle->RenderSizeX += turbulence.X * turbulenceAffectSize;
            if (particle->RenderSizeX < 0) {
                particle->RenderSizeX = 0;
            }
        }

        /// <summary>
        /// Moves a particle onto its next keyframe segment and sets per-second deltas so each
        /// flagged property reaches the end keyframe's value, plus variance, at that keyframe's
        /// start time. It returns false when the particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle) {
            // Reaching the last keyframe ends the particle unless the emitter loops and it has a
            // lifetime; a loop restarts at keyframe 0 with elapsed time reset, so the particle
            // replays its whole life from its current values.
            if (particle->KeyFrameIndex >= keyframes.Length - 1) {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // Flags come from the keyframe being left and choose which properties change over the
            // coming segment. Unflagged properties get a delta of 0 and hold their value.
            ref KeyFrame2 keyFrameStart = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyFrameStart.UpdateFlags;
            // The index now names the keyframe being approached, which is the one ProcessLifeTime
            // compares against.
            particle->KeyFrameIndex++;

            float deltaInverse;
            float rand;
            float temp;
            float tempG;
            float tempB;
            float tempA;

            ref KeyFrame2 keyFrameEnd = ref keyframes[particle->KeyFrameIndex];

            // deltaInverse is one over the seconds left in the segment. ColorR 0.2 heading to 0.8
            // with 0.5 s left gives a delta of 1.2 per second.
            deltaInverse = 1 / (keyFrameEnd.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0) {
                rand = 1 - random.NextFloat() * 2;
                // Target colors are multiplied by the particle's own mask, so the mask sampled at
                // spawn tints every keyframe.
                temp = keyFrameEnd.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (temp + keyFrameEnd.ColorVariance.R * rand - particle->ColorR) * deltaInverse;
            } else {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0) {
                rand = 1 - random.NextFloat() * 2;
                tempG = keyFrameEnd.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (tempG + keyFrameEnd.ColorVariance.G * rand - particle->ColorG) * deltaInverse;
            } else {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0) {
                rand = 1 - random.NextFloat() * 2;
                tempB = keyFrameEnd.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (tempB + keyFrameEnd.ColorVariance.B * rand - particle->ColorB) * deltaInverse;
            } else {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0) {
                rand = 1 - random.NextFloat() * 2;
                tempA = keyFrameEnd.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (tempA + keyFrameEnd.ColorVariance.A * rand - particle->ColorA) * deltaInverse;
            } else {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0) {
                rand = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (keyFrameEnd.Size.X + keyFrameEnd.SizeVariance.X * rand - particle->SizeX) * deltaInverse;
            } else {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0) {
                rand = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (keyFrameEnd.Rotate + keyFrameEnd.RotateVariance * rand - particle->Rotate) * deltaInverse;
            } else {
                particle->DeltaRotate = 0;
            }

            // The draw is taken whether or not the frame flag is set. Without the flag, FrameSpeed
            // is rerolled from the emitter's values.
            rand = 1 - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != 0) {
                particle->FrameSpeed = (keyFrameEnd.Frame + keyFrameEnd.FrameVariance * rand - particle->Frame) * deltaInverse;
            } else {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }

            return true;
        }
    }
}
