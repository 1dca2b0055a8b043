/*
 * Animates one layer of 2D particles kept as fixed-size records in the layer's byte buffer. Each
 * Update converts the millisecond frame time to seconds and ages and steps every live particle,
 * removing one when NextKeyFrame reports it has no keyframe left. It then spawns new particles
 * from each emitter context, first queued bursts and then rate-based emission. A new particle is
 * seeded by InitParticle from the emitter and the first keyframe, NextKeyFrame then sets
 * per-second deltas that carry it linearly to the next keyframe, and StepParticle applies those
 * deltas plus the physics forces. All randomness comes from the one XorshiftRandom passed in, so
 * changing the number or order of draws changes every later result.
 */
using Evtero.Particles;
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// A LayerUpdater for Particle7848008 records; it holds no fields, and all state lives in the
    /// Layer and in the particle records.
    /// </summary>
    public class LayerUpdater1048036860 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets ParticlesData as an array of this
        /// struct.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);
            
        /// <summary>
        /// Fills a new particle from the emitter, the context and keyframe 0. Here delta is a
        /// fraction of the frame used to place the emit point, not a time step. The colour, size
        /// and rotate deltas are left for NextKeyFrame, which Update calls right after.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Vector2D pos;

            ref Emitter emitter = ref layer.Emitter;

            // Each ran1 is 1 - 2·draw, a signed factor that spreads a value either side of its
            // base; the same pattern is repeated before every variance below.
            float ran1 = 1.0f - random.NextFloat() * 2.0f, ran2;

            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * ran1;
            (*particle).KeyFrameIndex = 0;
            (*particle).DeltaColorA = 0.0f;
            (*particle).ElapsedTime = 0.0f;

            // EmitPosition is Position + (PrevPosition - Position)·delta. With 0 the particle
            // starts at the context's current position; with 0.8 it starts 80% of the way back
            // toward the previous one.
            Vector2D vDelta;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vDelta);
            Vector2D.Multiply(in vDelta, delta, out vDelta);
            Vector2D.Add(in emitterContext.Position, in vDelta, out (*particle).EmitPosition);

            // Shape-specific offset from the emitter function; Update calls Prepare on it before
            // any Emit in the frame.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out pos);

            ran2 = random.NextFloat();
            pos.X += (ran2 * 2.0f - 1.0f) * emitter.PositionVariance.X;
            // The offset is taken relative to origin and then passed through the 2×2 matrix (x' =
            // A·x + B·y, y' = C·x + D·y), so the transform acts around origin.
            pos.X += emitter.EmitterPosition.X - origin.X;

            ran2 = random.NextFloat();
            pos.Y += (ran2 * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * pos.X + transform.B * pos.Y;
            (*particle).Position.Y = transform.C * pos.X + transform.D * pos.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            ran1 = 1.0f - random.NextFloat() * 2.0f;
            // Emission angle in degrees, with variance, becomes a unit vector that goes through
            // the same matrix as the position, so a rotating transform also turns the direction.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * ran1), out float cos, out float sin);

            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            ran1 = 1.0f - random.NextFloat() * 2.0f;
            // Speed scales that unit direction into a velocity; inherited context velocity is
            // added afterwards and is not transformed.
            float speed = emitter.Speed + emitter.SpeedVariance * ran1;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // Radial and tangential accelerations are fixed per particle here and applied on every
            // StepParticle.
            ran1 = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * ran1;
            ran1 = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * ran1;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Start colour mixes keyframe 0 and the context colour by ColorInheritance and then
            // adds variance. With inheritance 0.25, keyframe R 1.0 and context R 0.0, the base is
            // 0.75. G, B, A and both size axes use the same blend.
            ran1 = 1.0f - random.NextFloat() * 2.0f;

            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * ran1;
            ran1 = 1.0f - random.NextFloat() * 2.0f;

            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * ran1;
            ran1 = 1.0f - random.NextFloat() * 2.0f;

            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * ran1;
            ran1 = 1.0f - random.NextFloat() * 2.0f;

            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * ran1;
            ran1 = 1.0f - random.NextFloat() * 2.0f;

            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * ran1;
            (*particle).RenderSizeX = (*particle).SizeX;
            // RenderSize mirrors Size so the very first render already uses the start size.
            ran1 = 1.0f - random.NextFloat() * 2.0f;

            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * ran1;
            (*particle).RenderSizeY = (*particle).SizeY;
            // Rotate and Frame come from keyframe 0 alone, with no inheritance from the context.
            ran1 = 1.0f - random.NextFloat() * 2.0f;

            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * ran1;
            ran1 = 1.0f - random.NextFloat() * 2.0f;

            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * ran1;
            // Initial frame speed; NextKeyFrame replaces it straight away, either with a speed
            // aimed at a target frame or with a new roll from the emitter.
            ran1 = 1.0f - random.NextFloat() * 2.0f;

            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * ran1;
        }

        /// <summary>
        /// Ages and steps live particles, then emits bursts and rate-based particles into the free
        /// tail of the buffer.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds and delta is in seconds.
            float delta = frameTime * 0.001f;
            float invDelta = 1.0f / delta;

            layer.ElapsedTime += delta;

            // ParticlesData is pinned so the pointer stays valid while the records are read and
            // written in place.
            fixed (byte* pData = layer.ParticlesData)
            {
                Particle7848008* pParticles = (Particle7848008*)pData;

                // One stack context holds the scaled gravity and wind that every StepParticle call
                // this frame shares.
                PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, environmentContext);

                // ParticlesCount changes inside the loop, so the bound is re-read on each pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds delta and returns false once the particle reaches its
                    // target keyframe.
                    if (!ProcessLifeTime(pParticles + i, layer.KeyFrames, delta))
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + i))
                        {
                            // Removal copies the last record into slot i, so particle order is not
                            // kept. The moved record has not been processed this frame and is
                            // handled when slot i is revisited.
                            layer.ParticlesCount--;
                            pParticles[i] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking delta back off lets the re-run of ProcessLifeTime on this
                            // slot add it again, which leaves ElapsedTime unchanged while the
                            // particle is checked against its new keyframe. If that keyframe has
                            // also been passed, the particle advances again in the same frame.
                            pParticles[i].ElapsedTime -= delta;
                        }
                        // The loop revisits slot i, which now holds either the swapped-in particle
                        // or the one just advanced.
                        i--;
                        continue;
                    }

                    // Only particles still short of their keyframe are stepped here.
                    StepParticle(in layer.PhysicsEnvironment, environmentContext, pParticles + i, delta);
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emittersContect = layer.EmitterContexts;

                ref var environment = ref layer.EmitterEnvironment;

                // The limit is the smaller of the environment limit and the buffer capacity; the
                // uint cast turns a negative limit into a large value, which the capacity then
                // caps.
                uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particlesLimit > layer.Capacity)
                    particlesLimit = layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var context = ref emittersContect[i];
           
                    // Queued burst particles start at the context's current position (fraction 0)
                    // and are not aged or stepped this frame. Any left when the limit is hit stay
                    // queued for later frames.
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
                    {
                        InitParticle(random, layer, ref context, in origin, in transform, pParticles + layer.ParticlesCount, 0);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        context.EmitParticleCount--;
                    }
                }

                float emissionRate = environment.EmissionRate;

                // EmissionRate is the number of seconds each emitted particle uses up, so a value
                // of 0 or below turns rate emission off.
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var context = ref emittersContect[i];
                        float elapsedTime = (context.ElapsedTime += delta);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 emits without end; otherwise emission stops once the
                        // context's elapsed time passes Duration.
                        if (environment.Duration == -1.0f || elapsedTime <= environment.Duration)
                        {
                            // The emit window is a fraction range of the context's LifeTime, and
                            // the default range of 0 to 1 skips the check. For LifeTime 4, a
                            // window of 0.25 to 0.5 emits only between 1 s and 2 s.
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                            {
                                float t0 = environment.StartEmitTimePercent * context.LifeTime;
                                float t1 = environment.EndEmitTimePercent * context.LifeTime;
                                if (context.ElapsedTime < t0 || context.ElapsedTime > t1)
                                    continue;
                            }

                            // EmitCount carries unspent seconds from one frame to the next.
                            float emitCount = context.EmitCount + delta;

                            while (emitCount >= emissionRate && layer.ParticlesCount < particlesLimit)
                            {
                                // With emissionRate 0.1, a carried 0.05 and delta 0.25, the total
                                // is 0.3, so three particles are made with leftovers of about 0.2,
                                // 0.1 and 0.0 s. The first is placed 0.2/0.25 = 0.8 of the way
                                // back toward the previous position and aged 0.2 s, as if it had
                                // been emitted earlier in the frame.
                                emitCount -= emissionRate;

                                InitParticle(random, layer, ref context, in origin, in transform, pParticles + layer.ParticlesCount, emitCount * invDelta);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(pParticles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(pParticles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Stepping by the same leftover makes its position and
                                    // keyframe deltas agree with its age.
                                    StepParticle(in layer.PhysicsEnvironment, environmentContext, pParticles + layer.ParticlesCount, emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This is reached only when the particle limit cut the loop short. The
                            // backlog is reduced below one interval so it does not pile up while
                            // the layer is full.
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;

                            context.EmitCount = emitCount;
                        }
                    }
                }
            
            }
        }

        /// <summary>
        /// Adds time and reports whether the particle is still before its target keyframe, which
        /// begins at StartTimePercent·LifeTime. With LifeTime 2 and StartTimePercent 0.5, it
        /// returns false from ElapsedTime 1.0 onward.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < (keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime);
        }

        /// <summary>
        /// Gravity and wind are multiplied by scale once per frame into the context; the
        /// environment itself is read-only here.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds with an explicit Euler step. The deltas set by
        /// NextKeyFrame are applied linearly, acceleration updates the velocity held in Direction,
        /// and the new velocity then moves Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;

            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            Vector2D vAccel = Vector2D.Zero;

            // Position is relative to EmitPosition, so radial acceleration pushes along the line
            // from the emit point and tangential acceleration along its perpendicular (Y, -X). The
            // zero check keeps Normalize away from a zero vector, so a particle at its emit point
            // gets only gravity, magnetism and drag.
            if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
            {
                Vector2D.Normalize(in (*particle).Position, out Vector2D vDir);
                Vector2D vAdjust = new Vector2D(vDir.Y, -vDir.X);
                vDir.X *= (*particle).RadialAccel;
                vDir.Y *= (*particle).RadialAccel;
                vAdjust.X *= (*particle).TangentialAccel;
                vAdjust.Y *= (*particle).TangentialAccel;

                vAccel.X = vDir.X + vAdjust.X;
                vAccel.Y = vDir.Y + vAdjust.Y;
            }
            vAccel.X += (*context).Gravity.X;
            vAccel.Y += (*context).Gravity.Y;

            Vector2D vMagnetism;
            // Magnetism pulls toward MagneticPoint in proportion to its distance from the
            // particle's absolute position.
            vMagnetism.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            vMagnetism.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in vAccel, in vMagnetism, out vAccel);

            Vector2D vAirResistance;
            // Air resistance opposes the current velocity in proportion to it.
            vAirResistance.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            vAirResistance.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            // Wind below is added to Position directly rather than to velocity, so it drifts
            // particles at a steady rate and air resistance does not slow it.
            Vector2D.Add(in vAccel, in vAirResistance, out vAccel);

            (*particle).Direction.X += vAccel.X * timeInSeconds;
            (*particle).Direction.Y += vAccel.Y * timeInSeconds;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // t is the elapsed fraction of LifeTime times BlendAlphaMultiplier and weights the mix
            // of RenderPosition toward BlendPosition. Position is left untouched, and
            // RenderPosition is rebuilt from it on each step, so the blend neither builds up nor
            // affects the physics.
            float t = ((*particle).ElapsedTime / (*particle).LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, t, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Moves a particle to its next keyframe and sets per-second deltas that reach that
        /// keyframe's values exactly at its start time. It returns false when the particle has no
        /// keyframe left.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // At the last keyframe the particle ends unless Loopback is on, there are at least two
            // keyframes and LifeTime is positive. Looping restarts at keyframe 0 with ElapsedTime
            // 0.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
                    return false;

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            ref var prevKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The flags of the keyframe being left decide which channels animate toward the next
            // one; an unflagged channel gets a zero delta and holds its value.
            ParticlesFlags updateFlags = prevKeyFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float invDeltaTime;
            ref var nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // invDeltaTime is one over the seconds left until the next keyframe. With LifeTime 2,
            // StartTimePercent 0.75 and ElapsedTime 0.5, the gap is 1 s, so ColorR going from 0.2
            // to 1.0 gets a delta of 0.8 per second.
            invDeltaTime = 1.0f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            float ran;

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                ran = (1.0f - random.NextFloat() * 2.0f);
                float target = nextKeyFrame.Color.R;
                (*particle).DeltaColorR = (target + nextKeyFrame.ColorVariance.R * ran - (*particle).ColorR) * invDeltaTime;
            }
            else (*particle).DeltaColorR = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                ran = (1.0f - random.NextFloat() * 2.0f);
                float target = nextKeyFrame.Color.G;
                (*particle).DeltaColorG = (target + nextKeyFrame.ColorVariance.G * ran - (*particle).ColorG) * invDeltaTime;
            }
            else (*particle).DeltaColorG = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                ran = (1.0f - random.NextFloat() * 2.0f);
                float target = nextKeyFrame.Color.B;
                (*particle).DeltaColorB = (target + nextKeyFrame.ColorVariance.B * ran - (*particle).ColorB) * invDeltaTime;
            }
            else (*particle).DeltaColorB = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                ran = (1.0f - random.NextFloat() * 2.0f);
                float target = nextKeyFrame.Color.A;
                (*particle).DeltaColorA = (target + nextKeyFrame.ColorVariance.A * ran - (*particle).ColorA) * invDeltaTime;
            }
            else (*particle).DeltaColorA = 0.0f;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                ran = (1.0f - random.NextFloat() * 2.0f);
                float target = nextKeyFrame.Size.X;
                (*particle).DeltaSizeX = (target + nextKeyFrame.SizeVariance.X * ran - (*particle).SizeX) * invDeltaTime;
            }
            else (*particle).DeltaSizeX = 0.0f;

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                ran = (1.0f - random.NextFloat() * 2.0f);
                float target = nextKeyFrame.Size.Y;
                (*particle).DeltaSizeY = (target + nextKeyFrame.SizeVariance.Y * ran - (*particle).SizeY) * invDeltaTime;
            }
            else (*particle).DeltaSizeY = 0.0f;

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                ran = (1.0f - random.NextFloat() * 2.0f);
                float target = nextKeyFrame.Rotate;
                (*particle).DeltaRotate = (target + nextKeyFrame.RotateVariance * ran - (*particle).Rotate) * invDeltaTime;
            }
            else (*particle).DeltaRotate = 0.0f;

            // This draw is taken whether or not Frame is flagged. With the flag it varies the
            // target frame; without it, FrameSpeed is re-rolled from the emitter's speed and
            // variance.
            ran = (1.0f - random.NextFloat() * 2.0f);

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                float target = nextKeyFrame.Frame;
                (*particle).FrameSpeed = (target + (nextKeyFrame.FrameVariance) * ran - (*particle).Frame) * invDeltaTime;
            }
            else (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * ran;

            return true;
        }
    }
}
