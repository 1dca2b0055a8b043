/*
 * Advances one particle layer by one frame and emits its new particles. Update turns the
 * millisecond frame time into seconds, ages each live particle and integrates it, and removes a
 * particle once it passes its last keyframe without looping. It then emits new particles, first
 * from each emitter context's pending burst count and then from the time-based emission rate.
 * Particles are packed Particle5750856 records in the layer's byte buffer, reached through a
 * pointer while the buffer is pinned. InitParticle seeds a record, NextKeyFrame must follow it so
 * the per-second deltas exist, and StepParticle applies those deltas and the physics.
 */
using Evtero.Particles;
using Evtero.Utils;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2136458748 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads layer.ParticlesData as a packed array of
        /// records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        
        /// <summary>
        /// Fills every starting attribute of a new particle from the emitter and keyframe 0. Random
        /// draws happen in a fixed order, so moving a draw changes every later value produced from
        /// the same seed. The delta argument places the spawn point between the context's current
        /// and previous positions.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            #region Initialize LifeTime

            // Maps a random value v to 1 - 2v, which lies in [-1, 1] for v in [0, 1]; each base
            // value below is offset by its variance times such a value.
            float rv = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rv;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            #endregion

            #region Compute & Initialize Prev & Initial Position

            Vector2D pos1;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0 the
            // particle spawns at the current position, with 1 at the previous one, and with 0.5
            // halfway between.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out pos1);
            Vector2D.Multiply(in pos1, delta, out pos1);
            Vector2D.Add(in emitterContext.Position, in pos1, out particle->EmitPosition);

            Vector2D pos;
            // Emit supplies the shape-local offset; jitter and the emitter offset relative to
            // origin are added below before the transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out pos);
            
            Vector2D random1;

            random1.X = random.NextFloat();
            // (v * 2 - 1) spreads the jitter evenly over ±PositionVariance on each axis.
            pos.X += (random1.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;

            random1.Y = random.NextFloat();
            pos.Y += (random1.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied; Position is an offset from
            // EmitPosition, so translation would not belong here.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

            // RenderPosition is always EmitPosition + Position, set here so the particle can be
            // drawn before its first step.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            #endregion

            #region Initialize Direction

            rv = 1f - random.NextFloat() * 2f;
            float
                dirX,
                dirY;
            // Angle and its variance are in degrees; CosSin yields a unit vector for the chosen
            // angle.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rv), out dirX, out dirY);

            // The direction is rotated by the same matrix as the position, so the emission cone
            // turns with the layer.
            particle->Direction.X = transform.A * dirX + transform.B * dirY;
            particle->Direction.Y = transform.C * dirX + transform.D * dirY;

            rv = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * rv;

            // Direction is a velocity from here on: the unit vector scaled by the randomised
            // speed.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rv = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rv;

            rv = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rv;

            // The emitter's own motion is added after the speed scaling and without the transform,
            // so SpeedInheritance is not affected by random speed or rotation.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            #endregion

            #region Initialize Color

            rv = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends keyframe and emitter color by ColorInheritance: with 0.25, keyframe R 1 and
            // context R 0, the base is 0.75 before variance is added.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rv;

            rv = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rv;

            rv = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rv;

            rv = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rv;

            #endregion

            #region Initialize Size

            rv = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size uses the same inheritance blend as color, on the X component only; RenderSizeX
            // starts equal and is later altered by turbulence.
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;

            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rv;
            particle->RenderSizeX = particle->SizeX;

            #endregion

            #region Initialize Rotation

            rv = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rv;

            #endregion

            #region Initialize Frame

            rv = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rv;

            rv = 1f - random.NextFloat() * 2f;
            // FrameSpeed comes from the emitter here; NextKeyFrame may replace it with a speed
            // that reaches the next keyframe's frame.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rv;

            #endregion
        }

        /// <summary>
        /// Runs the per-frame pass: update or remove live particles, emit bursts, then emit by
        /// rate. Emission must come after the update loop so that new particles are not aged twice.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds: 16 ms gives 0.016 s and a fpsFactor of 62.5, which
            // turns leftover seconds into a fraction of the frame.
            float timeInSeconds = frameTime * 0.001f;
            float fpsFactor = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;
            
            // The pin holds only for this block; particle pointers must not be kept after it.
            fixed (byte* pdata = layer.ParticlesData)
            {
                byte* ptr = pdata;
                Particle5750856* _pdata = (Particle5750856*)ptr;

                // Gravity and wind are scaled once per update into this stack context and shared
                // by every StepParticle call.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];

                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                Particle5750856* particle;

                #region Update Particles

                // ParticlesCount can shrink inside the loop, so the bound is read again on each
                // pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    particle = _pdata + i;

                    // A false result means the particle has reached its target keyframe's start
                    // time and must advance or end.
                    if (!ProcessLifeTime(particle, layer.KeyFrames, timeInSeconds))
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle))
                        {
                            // Swap-remove: the last record overwrites this slot, so particle order
                            // is not kept.
                            layer.ParticlesCount--;
                            *particle = _pdata[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels the time ProcessLifeTime will add again when this slot is
                            // rechecked. After a loopback reset this gives -dt, which returns to 0
                            // on the recheck.
                            particle->ElapsedTime -= timeInSeconds;
                        }

                        // Reprocesses this slot, which now holds either the swapped-in particle or
                        // this particle with its new keyframe target.
                        i--; continue;
                    }

                    // Reached only while the particle is inside its current keyframe span, so its
                    // deltas are valid.
                    StepParticle(layer.PhysicsEnvironment, physicsContext, particle, timeInSeconds);
                }

                #endregion

                #region Produce Particles

                // Prepare is called once before any Emit call this frame.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContext = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // The effective limit is the smaller of the environment's ParticleLimit and the
                // buffer Capacity, so writes stay inside the buffer.
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Burst particles left over when the limit is reached stay in
                    // EmitParticleCount for a later frame.
                    while (emitterContext[i].EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // Delta 0 places burst particles exactly at the context's current
                        // position.
                        InitParticle(random, layer, ref emitterContext[i], origin, transform, _pdata + layer.ParticlesCount, 0);
                        // The result is ignored here, so a burst particle is counted even when
                        // NextKeyFrame gives it no next keyframe.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, _pdata + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContext[i].EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is seconds per particle; a value of 0 or less turns off rate
                // emission.
                float rate = environment.EmissionRate;

                if (rate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext ecump = ref emitterContext[i];

                        float elapsedTime = ecump.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;

                        // A Duration of -1 means the context emits for as long as it lives.
                        if (environment.Duration != -1f && elapsedTime > environment.Duration)
                            continue;

                        // The window check is skipped for the default 0..1 range. Otherwise
                        // emission happens only between those fractions of the context's LifeTime.
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float start = environment.StartEmitTimePercent * ecump.LifeTime;

                            float end = environment.EndEmitTimePercent * ecump.LifeTime;

                            if (ecump.ElapsedTime < start || ecump.ElapsedTime > end)
                                continue;
                        }

                        // EmitCount holds the time left over from earlier frames; adding this
                        // frame's seconds gives the time owed to emission.
                        float elapsed = ecump.EmitCount + timeInSeconds;

                        // Each pass spends one rate interval, and what remains is how long ago the
                        // particle was born. With rate 0.01 and 0.05 s owed, births sit about
                        // 0.04, 0.03, 0.02, 0.01 and 0 s back.
                        while (elapsed >= rate && layer.ParticlesCount < particleLimit)
                        {
                            elapsed -= rate;
                            // elapsed * fpsFactor is that birth age as a fraction of the frame, so
                            // older particles spawn nearer PrevPosition.
                            InitParticle(random, layer, ref ecump, origin, transform, _pdata + layer.ParticlesCount, elapsed * fpsFactor);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, _pdata + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(_pdata + layer.ParticlesCount, layer.KeyFrames, elapsed);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, _pdata + layer.ParticlesCount))
                                kept = ProcessLifeTime(_pdata + layer.ParticlesCount, layer.KeyFrames, 0);
                            // Only a particle that stays alive is stepped by its leftover time and
                            // counted; otherwise its slot is reused by the next pass.
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, physicsContext, _pdata + layer.ParticlesCount, elapsed);

                                layer.ParticlesCount++;
                            }
                        }

                        // Only true when the limit stopped the loop. Whole pending intervals are
                        // dropped, so 0.035 owed at rate 0.01 becomes 0.005, which prevents a
                        // backlog burst later.
                        if (elapsed >= rate)
                            elapsed %= rate;

                        // Stores the sub-interval remainder so emission keeps the right pace
                        // across frames of different lengths.
                        ecump.EmitCount = elapsed;
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Increment life time of particle and check live.
        /// </summary>
        /// <returns>Return true if particle is live, otherwise return false.</returns>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // The time is added before the test, so a negative prior value (set during the
            // keyframe recheck) can cancel the addition.
            particle->ElapsedTime += timeInSeconds;

            // KeyFrameIndex is the target keyframe: with LifeTime 2 and StartTimePercent 0.5, the
            // particle stays live in this span until ElapsedTime reaches 1 s.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are multiplied by the layer scale so forces match the layer's drawn
            // size.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            // Linear integration toward the target keyframe; NextKeyFrame chose the deltas so that
            // each value lands on its target at the keyframe boundary.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D tmp = Vector2D.Zero;

            #region Radial & Tangential Acceleration

            // Radial and tangential forces need a direction from EmitPosition; at the exact origin
            // that direction is undefined, so both are skipped.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D direction;
                Vector2D.Normalize(particle->Position, out direction);

                // (y, -x) is the radial unit vector turned by a quarter turn, giving motion around
                // the emit point.
                Vector2D tengentialAccel = new Vector2D(direction.Y, -direction.X);

                direction.X *= particle->RadialAccel;
                direction.Y *= particle->RadialAccel;

                tengentialAccel.X *= particle->TangentialAccel;
                tengentialAccel.Y *= particle->TangentialAccel;

                tmp.X = direction.X + tengentialAccel.X;
                tmp.Y = direction.Y + tengentialAccel.Y;
            }

            #endregion

            #region Gravity

            tmp.X += context->Gravity.X;
            tmp.Y += context->Gravity.Y;

            #endregion

            #region Magnetic Point

            Vector2D magDir;
            // The pull grows with distance from MagneticPoint, acting like a spring of strength
            // MagneticForce.
            magDir.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magDir.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in tmp, in magDir, out tmp);

            #endregion

            #region Air Resistance

            Vector2D aresist;
            // Drag opposes the current velocity in proportion to its size.
            aresist.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            aresist.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in tmp, in aresist, out tmp);
            
            #endregion

            #region Step Direction & Position

            // Velocity is updated before position, so the position step uses this frame's new
            // velocity.
            particle->Direction.X += tmp.X * timeInSeconds;
            particle->Direction.Y += tmp.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and does not build up in Direction.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from the physical position each step, so the blend, Bezier
            // and noise offsets below never feed back into the simulation.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            #endregion

            #region Blend Position

            {
                // t is the lifetime fraction times BlendAlphaMultiplier; at 0 the position is
                // unchanged, and as t reaches 1 it moves to BlendPosition.
                float t = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

                Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, t, out particle->RenderPosition);
            }

            #endregion

            #region Bezier Trajectory

            {
                Vector2D trajPos;

                // The Bezier curve is sampled by lifetime fraction and added as an offset, from
                // StartPoint at birth to EndPoint at LifeTime.
                float t = particle->ElapsedTime / particle->LifeTime;

                Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out trajPos);

                Vector2D.Add(in particle->RenderPosition, in trajPos, out particle->RenderPosition);
            }

            #endregion

            #region Noise

            // The turbulence sample point drifts with layer time through TurbulenceEvolution and
            // is truncated to whole pixels.
            int noisePosX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int noisePosY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are folded to positive, mirroring the map across zero.
            noisePosX = noisePosX < 0 ? -noisePosX : noisePosX;
            noisePosY = noisePosY < 0 ? -noisePosY : noisePosY;

            // These lines compute a mirrored tiling. A remainder r in an odd tile becomes
            // size-1-r, so width 256 and x 300 give tile 1, r 44, and sample column 211.
            int repeatCountX = noisePosX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int repeatCountY = noisePosY / physicsEnvironment.TurbulenceMapImageSize.Height;

            noisePosX -= repeatCountX * physicsEnvironment.TurbulenceMapImageSize.Width;
            noisePosY -= repeatCountY * physicsEnvironment.TurbulenceMapImageSize.Height;

            noisePosX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (noisePosX << 1)) * (repeatCountX & 1);
            noisePosY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (noisePosY << 1)) * (repeatCountY & 1);

            // Turbulence ramps linearly from none at birth to full strength at
            // TurbulenceFadeInTime, then stays full.
            float fadeInFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (fadeInFactor > 1.0f)
                fadeInFactor = 1.0f;

            byte* noiseImage = (byte*)physicsEnvironment.TurbulenceMapImage.ToPointer();
            
            Vector2D noisePos;
            // The map holds one byte per pixel with rows of Width bytes; X noise is read at (x,
            // y).
            noisePos.X = noiseImage[noisePosY * physicsEnvironment.TurbulenceMapImageSize.Width + noisePosX];

            // Y noise is read from the vertically flipped row, so the two axes use different
            // samples from one map.
            noisePos.Y = noiseImage[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - noisePosY) * physicsEnvironment.TurbulenceMapImageSize.Width + noisePosX];

            // Bytes 0..255 map to [-1, 1]: 0 becomes -1, 255 becomes 1, and 128 is about 0.004.
            Vector2D.Multiply(noisePos, 2 / 255f, out noisePos);

            Vector2D.Subtract(noisePos, 1.0f, out noisePos);
            Vector2D.Multiply(noisePos, physicsEnvironment.TurbulenceAffectPosition * fadeInFactor, out Vector2D noiseVector);

            Vector2D.Add(particle->RenderPosition, noiseVector, out particle->RenderPosition);

            float layerSize = physicsEnvironment.TurbulenceAffectSize * fadeInFactor;

            // Size turbulence reuses the X noise sample; only RenderSizeX changes, never the
            // integrated SizeX.
            particle->RenderSizeX += noisePos.X * layerSize;

            // Size is clamped so strong negative noise cannot produce a negative size.
            if (particle->RenderSizeX < 0f)
                particle->RenderSizeX = 0f;

            #endregion
        }

        /// <summary>
        /// Moves the particle's target to the next keyframe and sets per-second deltas that reach
        /// that keyframe's values on time. It returns false only when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // At the last keyframe the particle ends unless the emitter loops, there are at
                // least two keyframes, and LifeTime is positive.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;
                
                // Loopback restarts the lifetime clock; the increment below then targets keyframe
                // 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 lastKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The keyframe just reached chooses which attributes change during the coming span.
            ParticlesFlags flags = lastKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The reciprocal of the time left until the next keyframe starts. With LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.4, the span is 0.6 s, so its reciprocal is
            // about 1.667.
            float invKeyframeDuration = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float random1,
                  value;


            #region Update Color

            // A random value is drawn only when the flag is set, so the flags decide how many
            // draws this call uses.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;

                value = nextKeyFrame.Color.R;

                // With ColorR 0.2, target 1.0, no variance and a 0.6 s span, the delta is about
                // 1.333 per second.
                particle->DeltaColorR = (value + nextKeyFrame.ColorVariance.R * random1 - particle->ColorR) * invKeyframeDuration;
            }
            else
            {
                // A clear flag holds the value steady through this span.
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;

                value = nextKeyFrame.Color.G;

                particle->DeltaColorG = (value + nextKeyFrame.ColorVariance.G * random1 - particle->ColorG) * invKeyframeDuration;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;

                value = nextKeyFrame.Color.B;

                particle->DeltaColorB = (value + nextKeyFrame.ColorVariance.B * random1 - particle->ColorB) * invKeyframeDuration;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;

                value = nextKeyFrame.Color.A;

                particle->DeltaColorA = (value + nextKeyFrame.ColorVariance.A * random1 - particle->ColorA) * invKeyframeDuration;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            #endregion

            #region Update Size

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * random1 - particle->SizeX) * invKeyframeDuration;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }


            #endregion

            #region Update Rotation

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;

                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * random1 - particle->Rotate) * invKeyframeDuration;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            #endregion

            #region Update Frame

            // This draw happens whether or not the Frame flag is set, unlike the draws above.
            random1 = 1f - random.NextFloat() * 2f;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * random1 - particle->Frame) * invKeyframeDuration;
            }
            else
            {
                // Without the Frame flag, the emitter's frame speed is rolled again instead of
                // aiming at a keyframe frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random1;
            }

            #endregion

            // True means the particle stays alive with fresh deltas; callers recheck
            // ProcessLifeTime because the new span may already have passed.
            return true;
        }
    }
}
