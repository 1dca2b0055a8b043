/*
 * Advances one particle layer by one frame and spawns its new particles. Particles are records in
 * the layer's byte buffer, reached through pointers, with the live ones packed at the front.
 * Update ages each particle with ProcessLifeTime and moves it with StepParticle while its keyframe
 * segment lasts. When a segment ends it calls NextKeyFrame, and a particle with no segment left is
 * removed and turned into an emitter context on the death layer. Each emitter context then emits
 * its pending burst and its timed particles, each set up by InitParticle and NextKeyFrame;
 * TransformPhysicsParameters first fills the per-frame context that every StepParticle call reads.
 */
using System;
using Evtero.Utils;
using Evtero.Components;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Update is the entry point; the protected methods work only on Particle14139464 records
    /// inside a layer's ParticlesData buffer, whose first ParticlesCount records are live.
    /// </summary>
    public class LayerUpdater2144847358 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one record; the layer's byte buffer is reinterpreted as an array of this
        /// type, so this size is the stride used for indexing.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle14139464);

        /// <summary>
        /// Fills every field a fresh particle needs before NextKeyFrame computes its deltas. delta
        /// is the fraction of the frame between the particle's birth and the end of the frame: 0
        /// places it at the context's current position, 1 at its previous position, so particles
        /// spawned earlier in a frame trail back along the emitter's path.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            var buf = Vector2D.Zero;
            ref var emitter = ref layer.Emitter;
            float rnd;
            Vector2D tmpPosition;
            // Each varied property uses rnd = 1 - 2 * NextFloat, so a draw of 0.25 gives 0.5 and
            // the value becomes base + variance * 0.5; each property takes its own draw, in a
            // fixed order.
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            var deltaPosition = Vector2D.Zero;
            // Example: Position (10,0), PrevPosition (0,0) and delta 0.25 give EmitPosition
            // (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);
            // The emitter function gives the shape offset; jitter within plus or minus
            // PositionVariance and the emitter's offset from origin are added, still before the
            // transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out tmpPosition);
            // buf keeps the two jitter draws because they are reused below to pick the color mask
            // pixel, tying a particle's mask color to where it lands within the variance box.
            buf.X = random.NextFloat();
            tmpPosition.X += (buf.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            tmpPosition.X += emitter.EmitterPosition.X - origin.X;
            buf.Y = random.NextFloat();
            tmpPosition.Y += (buf.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            tmpPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is stored relative to EmitPosition after the 2x2 matrix (A B / C D) is
            // applied; StepParticle uses it as the radial vector, so it must stay relative.
            particle->Position.X = transform.A * tmpPosition.X + transform.B * tmpPosition.Y;
            particle->Position.Y = transform.C * tmpPosition.X + transform.D * tmpPosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees; the unit vector is rotated by the same matrix and then scaled
            // by speed, so Direction holds a velocity.
            CosSin(ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            var speed = emitter.Speed + emitter.SpeedVariance * rnd;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;

            // Added after the speed scaling, so the inherited emitter motion is not varied by
            // speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The jitter draws map to pixel columns and rows of the mask; for a width of 64, buf.X
            // of 0.5 gives column (int)(0.5 * 63) = 31. Pixels are read as 32-bit ARGB words at x
            // + y * width.
            var colorMaskX = (int)(buf.X * (emitter.ColorMaskImageSize.Width - 1));
            var colorMaksY = (int)(buf.Y * (emitter.ColorMaskImageSize.Height - 1));
            var colorMaskPtr = (uint*)(IntPtr)emitter.ColorMaskImage;
            colorMaskPtr += colorMaskX + colorMaksY * emitter.ColorMaskImageSize.Width;
            var value = new Color { Argb = *colorMaskPtr };

            // Channels are scaled from 0..255 to 0..1.
            var colorMask = new ColorF
            {
                R = value.R * (1.0f / 255.0f),
                G = value.G * (1.0f / 255.0f),
                B = value.B * (1.0f / 255.0f),
                A = value.A * (1.0f / 255.0f)
            };

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is kept per channel because NextKeyFrame multiplies each later target color
            // by it as well.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            // Example for one channel: keyframe R 1.0, mask 0.5, ColorInheritance 0.25 and context
            // R 0.8 give 0.5 * 0.75 + 0.8 * 0.25 = 0.575, before the variance is added.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Only the X size is animated; RenderSizeX starts equal to it and StepParticle later
            // adds turbulence to it.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
            particle->RenderSizeX = particle->SizeX;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd;

            rnd = 1.0f - random.NextFloat() * 2.0f;
            // This FrameSpeed holds only until NextKeyFrame, which is called right after and sets
            // FrameSpeed again unless it returns false early.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds: 16 becomes 0.016 s. Its inverse turns leftover
            // emission time into the delta fraction passed to InitParticle.
            float frameTimeInSeconds = frameTime * 0.001f;
            float invFrameTimeInSeconds = 1.0f / frameTimeInSeconds;
            layer.ElapsedTime += frameTimeInSeconds;
            // Pinning the managed byte array keeps the particle pointers valid for the whole
            // update; none of them may be kept past this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle14139464*)particlesData;
                var deathLayer = layer.DeathLayer;

                // One stack context, shared by all particles this frame: scaled gravity and wind
                // are computed once, and the layer's total elapsed time drives the turbulence
                // drift.
                var physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);
                // Live particles occupy indices below ParticlesCount. When a particle crosses a
                // keyframe boundary, its slot is visited again through the index-- below.
                for (var index = 0; index < layer.ParticlesCount; ++index)
                {
                    // True means the particle is still inside its current keyframe segment, so it
                    // is simply integrated for the frame.
                    if (ProcessLifeTime(&particles[index], layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[index], frameTimeInSeconds);
                        continue;
                    }

                    // The segment is finished: either the next segment starts (or the keyframes
                    // loop back) or, if none remains, the particle is removed.
                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[index]))
                    {
                        // The dying particle becomes a new emitter context on the death layer,
                        // passing on its render position, velocity, color, rendered size and
                        // lifetime; PrevPosition equals Position so its emissions get no trail.
                        ref var deathEmitter = ref deathLayer.AddEmitter();
                        deathEmitter.Position = particles[index].RenderPosition;
                        deathEmitter.PrevPosition = deathEmitter.Position;
                        deathEmitter.Direction = particles[index].Direction;
                        deathEmitter.Color.R = particles[index].ColorR;
                        deathEmitter.Color.G = particles[index].ColorG;
                        deathEmitter.Color.B = particles[index].ColorB;
                        deathEmitter.Color.A = particles[index].ColorA;
                        deathEmitter.Size.X = particles[index].RenderSizeX;
                        // The context gets the death layer's initial burst count and starts its
                        // rate timer at zero.
                        deathEmitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                        deathEmitter.EmitCount = 0.0f;
                        deathEmitter.LifeTime = particles[index].LifeTime;
                        // A failed EmitProbability roll sets ElapsedTime to float.MinValue, which
                        // keeps it negative so the timed loop skips this context; the burst count
                        // is set either way.
                        deathEmitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                        // Removal moves the last live particle into this slot, so particle order
                        // is not kept; the index-- then processes the moved particle.
                        layer.ParticlesCount--;
                        particles[index] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // ProcessLifeTime adds frameTimeInSeconds again on the revisit, so this
                        // subtraction cancels it: the particle is rechecked against its new
                        // keyframe and stepped once, not aged twice.
                        particles[index].ElapsedTime -= frameTimeInSeconds;
                    }
                    // Revisits this slot. If the removed particle was the last one, ParticlesCount
                    // now equals index and the loop ends.
                    index--;
                }

                // Prepare runs once, before any Emit call made through InitParticle this frame.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so writes at particles[ParticlesCount] stay
                // within the buffer.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Burst emission: each context emits its pending EmitParticleCount at its current
                // position (delta 0). Whatever does not fit under the limit stays in the count and
                // is tried again next update.
                for (var index = 0; index < layer.EmittersCount; ++index)
                {
                    ref var emitterContext = ref emitterContexts[index];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        // Computes the deltas toward keyframe 1 and advances KeyFrameIndex before
                        // the particle is counted.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                var emitterEnvironment = layer.EmitterEnvironment;
                var emissionRate = emitterEnvironment.EmissionRate;
                // EmissionRate is the interval in seconds between particles, not a count; zero or
                // less disables timed emission.
                if (emissionRate > 0.0f)
                {
                    for (var index = 0; index < layer.EmittersCount; ++index)
                    {
                        ref var emitterContext = ref emitterContexts[index];
                        // The context's age is advanced before any of the skip checks, so skipped
                        // frames still count toward Duration and the emit window.
                        var overallElapsedTime = emitterContext.ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (overallElapsedTime < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means no time limit.
                        if (emitterEnvironment.Duration != -1.0f && overallElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window check is skipped for the default 0..1 range. Example: start
                        // 0.2, end 0.5 and LifeTime 2 allow emission only while the context's
                        // ElapsedTime is between 0.4 and 1.0 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                            emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries the unspent time from the previous frame. Example:
                        // interval 0.01, frame 0.016 and a carried 0.007 give 0.023; two particles
                        // are emitted with 0.013 and 0.003 s left, which are deltas 0.8125 and
                        // 0.1875, and 0.003 is stored.
                        float elapsedTimeInSeconds = emitterContext.EmitCount + frameTimeInSeconds;
                        while (elapsedTimeInSeconds >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            elapsedTimeInSeconds -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], elapsedTimeInSeconds * invFrameTimeInSeconds);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The new particle is advanced by the time it has already existed
                            // within this frame. If that time passes a keyframe, the particle moves
                            // on to its next keyframe as a live particle does, and it is not
                            // counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, elapsedTimeInSeconds);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A particle whose keyframes end within its first partial frame is
                            // never counted, so its slot is reused by the next iteration.
                            if (kept)
                            {
                                // Integrates the particle over the time it has already existed
                                // this frame, using the same shared context.
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], elapsedTimeInSeconds);
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the particle limit stopped the loop; the remainder
                        // keeps the carried time below one interval so a backlog does not burst
                        // out once room frees up.
                        if (elapsedTimeInSeconds >= emissionRate)
                        {
                            elapsedTimeInSeconds %= emissionRate;
                        }

                        emitterContext.EmitCount = elapsedTimeInSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe being approached, so this returns true while
        /// ElapsedTime stays below that keyframe's start. Example: LifeTime 2 and StartTimePercent
        /// 0.5 keep the segment going until ElapsedTime reaches 1.0 s. The time is added even when
        /// it returns false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            return (particle->ElapsedTime += timeInSeconds) < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by the layer's scale into the per-frame context, so
        /// StepParticle uses the scaled values; this must run before any StepParticle call.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// One explicit step of length timeInSeconds: color, size and rotation move by their
        /// per-second deltas, and the frame by FrameSpeed.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            var accel = Vector2D.Zero;
            // Radial and tangential accelerations act along Position, the offset from the emit
            // point; at exactly that point there is no direction to normalize, so both are
            // skipped. The tangent (n.Y, -n.X) is the normal turned a quarter turn.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(particle->Position, out var normal);
                var tangent = new Vector2D(normal.Y, -normal.X);

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;

                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;

                accel.X = normal.X + tangent.X;
                accel.Y = normal.Y + tangent.Y;
            }
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            var temp = Vector2D.Zero;
            // The magnetic pull grows with the distance from the particle's unblended position to
            // MagneticPoint; air resistance below opposes the current velocity.
            temp.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            temp.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in accel, in temp, out accel);

            temp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            temp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in accel, in temp, out accel);
            // Velocity is updated first and the new velocity moves the position. Wind shifts the
            // position directly and does not build up in Direction.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            // RenderPosition is rebuilt from scratch each step and then gets three offsets that do
            // not feed back into Position: a blend toward BlendPosition, a Bezier offset and
            // turbulence.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Both amounts use the fraction of lifetime elapsed. ElapsedTime is reset only on
            // loopback, so for a looping particle they restart each cycle.
            float blendAmount = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAmount, out particle->RenderPosition);
            float interpolationAmount = particle->ElapsedTime / particle->LifeTime;
            var temp1 = Vector2D.Zero;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint,
                in physicsEnvironment.CPoint1,
                in physicsEnvironment.CPoint2,
                in physicsEnvironment.EndPoint, interpolationAmount, out temp1);
            Vector2D.Add(in particle->RenderPosition, in temp1, out particle->RenderPosition);
            // The turbulence lookup position drifts with the layer's total time times
            // TurbulenceEvolution. Negative coordinates are mirrored to positive ones by taking
            // their absolute value.
            var mapPositionX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            var mapPositionY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            mapPositionX = mapPositionX < 0 ? -mapPositionX : mapPositionX;
            mapPositionY = mapPositionY < 0 ? -mapPositionY : mapPositionY;
            var mapGridPositionX = mapPositionX / physicsEnvironment.TurbulenceMapImageSize.Width;
            var mapGridPositionY = mapPositionY / physicsEnvironment.TurbulenceMapImageSize.Height;
            // The map is tiled and every odd tile is mirrored, so the edges of neighboring tiles
            // match. Example: width 64 and position 70 give tile 1 and coordinate 6; tile 1 is
            // odd, so 6 + (63 - 12) = 57, which is 63 - 6.
            var textureCoordX = mapPositionX - mapGridPositionX * physicsEnvironment.TurbulenceMapImageSize.Width;
            var textureCoordY = mapPositionY - mapGridPositionY * physicsEnvironment.TurbulenceMapImageSize.Height;
            textureCoordX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (textureCoordX << 1)) * (mapGridPositionX & 1);
            textureCoordY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (textureCoordY << 1)) * (mapGridPositionY & 1);
            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of the particle's age
            // and is capped at full strength.
            float fadeInAmount = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            fadeInAmount = fadeInAmount > 1.0f ? 1.0f : fadeInAmount;
            var maskPtr = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            // The X and Y offsets come from the same byte map, Y from the vertically flipped row.
            // Bytes map from 0..255 to -1..1: 0 gives -1 and 255 gives 1.
            temp.X = maskPtr[textureCoordX + textureCoordY * physicsEnvironment.TurbulenceMapImageSize.Width];
            temp.Y = maskPtr[textureCoordX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - textureCoordY) * physicsEnvironment.TurbulenceMapImageSize.Width];
            Vector2D.Multiply(temp, (1.0f / 255.0f) * 2.0f, out temp);
            Vector2D.Subtract(temp, 1.0f, out temp);
            var affectPositionAmount = physicsEnvironment.TurbulenceAffectPosition * fadeInAmount;
            Vector2D.Multiply(temp, affectPositionAmount, out temp1);
            Vector2D.Add(in particle->RenderPosition, in temp1, out particle->RenderPosition);
            var affectSizeAmount = physicsEnvironment.TurbulenceAffectSize * fadeInAmount;
            // The X turbulence sample also changes the rendered size, clamped so it never goes
            // below zero; SizeX itself is untouched.
            particle->RenderSizeX += temp.X * affectSizeAmount;
            particle->RenderSizeX = particle->RenderSizeX < 0.0f ? 0.0f : particle->RenderSizeX;
        }

        /// <summary>
        /// Starts the segment from the current keyframe to the next. The current keyframe's
        /// UpdateFlags select which properties change, and each selected one gets a per-second
        /// delta that reaches a randomly varied target at the next keyframe's start time. Returns
        /// false only when the particle has no segment left.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // The particle is already at the last keyframe. Without Loopback, or with no lifetime,
            // it is finished. With Loopback its time and keyframe index start over from the first
            // keyframe.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // Read before the index is advanced, so the flags belong to the keyframe being left.
            ref var cf = ref keyframes[particle->KeyFrameIndex];
            var flags = cf.UpdateFlags;

            particle->KeyFrameIndex++;
            float invLifeTimeInterval, rnd;
            ref var nf = ref keyframes[particle->KeyFrameIndex];
            // Time left until the next keyframe starts. Example: LifeTime 2, next StartTimePercent
            // 0.5 and ElapsedTime 0.2 give 1 / 0.8; moving alpha from 1 to 0 then needs a delta of
            // -1.25 per second.
            invLifeTimeInterval = 1.0f / (nf.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                // Target colors are scaled by the particle's own mask, matching how InitParticle
                // applied it to the first keyframe's color.
                var value = nf.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((value + nf.ColorVariance.R * rnd) - particle->ColorR) * invLifeTimeInterval;
            }
            else
            {
                // Unselected properties get a zero delta, so they hold their current value through
                // this segment.
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                var value = nf.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((value + nf.ColorVariance.G * rnd) - particle->ColorG) * invLifeTimeInterval;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                var value = nf.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((value + nf.ColorVariance.B * rnd) - particle->ColorB) * invLifeTimeInterval;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                var value = nf.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((value + nf.ColorVariance.A * rnd) - particle->ColorA) * invLifeTimeInterval;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((nf.Size.X + nf.SizeVariance.X * rnd) - particle->SizeX) * invLifeTimeInterval;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = ((nf.Rotate + nf.RotateVariance * rnd) - particle->Rotate) * invLifeTimeInterval;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            // This draw happens in both branches, so the Frame flag does not change how many
            // random numbers are consumed. Without the flag, FrameSpeed is rolled again from the
            // emitter's settings instead of aiming at a target frame.
            rnd = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((nf.Frame + nf.FrameVariance * rnd) - particle->Frame) * invLifeTimeInterval;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
            }

            return true;
        }
    }
}
