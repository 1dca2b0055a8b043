/*
 * Advances one particle layer by a frame and spawns its new particles, with each particle kept as
 * a Particle7848008 record inside the layer's raw byte buffer. Update first ages every live
 * particle against its keyframes, steps those still inside a keyframe segment, and copies each
 * one's state into the birth layer's emitter context at the same index. It then emits burst
 * particles and timed particles from the layer's own emitter contexts, up to the lower of the
 * particle limit and the buffer capacity. InitParticle sets a particle's starting state,
 * NextKeyFrame computes per-second rates toward the following keyframe, ProcessLifeTime detects
 * the end of a segment, and StepParticle integrates motion. Every particle that is counted also
 * adds one birth-layer emitter context, and the code indexes both by the same i.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Components;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater whose particle buffer holds Particle7848008 records, driving their keyframe
    /// interpolation, physics and child emitters.
    /// </summary>
    public class LayerUpdater1048036861: LayerUpdater
    {
        /// <summary>
        /// Byte size of one record; Update reinterprets ParticlesData as an array of records of
        /// this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);
        
        /// <summary>
        /// Fills a fresh record from the emitter settings, keyframe 0 and the emitting context.
        /// delta slides the spawn point from the context's Position back toward PrevPosition, so a
        /// particle born earlier in the frame starts where the emitter was at that time. Each
        /// attribute draws its own random value in a fixed order, so reordering the draws changes
        /// the result for a given seed.
        /// </summary>
        protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008 *particle, float delta)
        {
            Vector2D position, tempPosition;
            ref Emitter emitter = ref layer.Emitter;
            // Turns a NextFloat value into a signed factor for the variances: 0.25 gives 0.5 and
            // 0.75 gives -0.5. For example, LifeTime 2 with LifeTimeVariance 0.5 and a factor of
            // -0.5 gives 1.75.
            float rand = 1f - random.NextFloat() * 2f;
            
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;
            
            Vector2D vel;
            // The velocity is PrevPosition minus Position, so scaling it by delta and adding it to
            // Position moves back along the emitter's last step. delta 0 gives Position, and delta
            // 1 gives PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vel);
            Vector2D.Multiply(in vel, delta, out vel);
                
            Vector2D.Add(in emitterContext.Position, in vel, out (*particle).EmitPosition);

            // generate position
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out tempPosition);
            // Each axis adds a uniform jitter of up to ±PositionVariance and the emitter's offset
            // from origin. The sum is then mapped by the 2x2 part of transform (X' = A·X + B·Y, Y'
            // = C·X + D·Y) into Position. Position is an offset from EmitPosition, which
            // RenderPosition adds back.
            position.X = random.NextFloat();
            tempPosition.X += (position.X * 2 - 1) * emitter.PositionVariance.X;
            tempPosition.X += emitter.EmitterPosition.X - origin.X;

            position.Y = random.NextFloat();
            tempPosition.Y += (position.Y * 2 - 1) * emitter.PositionVariance.Y;
            tempPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * tempPosition.X + transform.B * tempPosition.Y;
            (*particle).Position.Y = transform.C * tempPosition.X + transform.D * tempPosition.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            
            // generate direction
            rand = 1f - random.NextFloat() * 2f;
            float cosAngle, sinAngle;
            // Angle and AngleVariance are in degrees. The resulting unit vector goes through the
            // same 2x2 transform as the position, so any scale in that transform also changes the
            // launch speed.
            Utils.MathHelper.CosSin(Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out cosAngle, out sinAngle);

            (*particle).Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            (*particle).Direction.Y = transform.C * cosAngle + transform.D * sinAngle;
            
            // generate velocities
            rand = 1f - random.NextFloat() * 2f;
            // Speed is applied after the transform, so the final velocity is the transformed
            // direction times this value.
            float mod = emitter.Speed + emitter.SpeedVariance * rand;

            (*particle).Direction.X *= mod;
            (*particle).Direction.Y *= mod;

            // The radial and tangential accelerations are fixed per particle here, and
            // StepParticle applies them along the particle's offset from EmitPosition.
            rand = 1f - random.NextFloat() * 2f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;

            rand = 1f - random.NextFloat() * 2f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;
            
            // direction inheritance
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            
            // generate color
            rand = 1f - random.NextFloat() * 2f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * rand;

            // Each channel follows the same rule as R above. Keyframe 0's color is blended toward
            // the context color by ColorInheritance, and then the variance is added. For example,
            // with an inheritance of 0.25, a keyframe value of 1 and a context value of 0, the
            // blended value is 0.75 before the variance.
            rand = 1f - random.NextFloat() * 2f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * rand;

            rand = 1f - random.NextFloat() * 2f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * rand;

            rand = 1f - random.NextFloat() * 2f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * rand;
            
            // generate size
            rand = 1f - random.NextFloat() * 2f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * emitterContext.Size.X;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
            (*particle).RenderSizeX = (*particle).SizeX;

            // Size is multiplied by the context size rather than blended. A context size of 1
            // keeps keyframe 0's size, and 0.5 halves it before the variance is added.
            rand = 1f - random.NextFloat() * 2f;
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * emitterContext.Size.Y;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * rand;
            (*particle).RenderSizeY = (*particle).SizeY;

            rand = 1f - random.NextFloat() * 2f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rand;
            
            rand = 1f - random.NextFloat() * 2f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rand;
            
            // Both callers run NextKeyFrame right after this method, and that call replaces
            // FrameSpeed unless it returns early on the last keyframe.
            rand = 1f - random.NextFloat() * 2f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }
        
        // ------------------------------------------------------------------------------------------
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds and dTime is in seconds. invDelta converts leftover
            // seconds into the fraction of the frame that InitParticle expects.
            float dTime = frameTime * 0.001f;
            float invDelta = 1.0f / dTime;
            
            layer.ElapsedTime += dTime;
            
            // The buffer is pinned only inside this block, so every particle pointer below is
            // valid only here.
            fixed (byte* particlesArray = layer.ParticlesData)
            {
                Particle7848008* particlesData = (Particle7848008 *)particlesArray;
                Layer birthLayer = layer.BirthLayer;
                
                // One physics context on the stack, holding gravity and wind already scaled by
                // scale. It must be filled before any StepParticle call reads it.
                PhysicsEnvironmentContext *primaryContext = stackalloc PhysicsEnvironmentContext[1];
                primaryContext->ElapsedTime = layer.ElapsedTime;
                
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, primaryContext);

                // Walks the live particles in place. Removals swap the last record into the freed
                // slot, so the count shrinks while the loop runs.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // The particle is still before its target keyframe, so it is integrated over
                    // the full frame.
                    if (ProcessLifeTime(particlesData + i, layer.KeyFrames, dTime))
                        StepParticle(in layer.PhysicsEnvironment, primaryContext, particlesData + i, dTime);
                    else
                    {
                        // A false result means the particle has passed its last keyframe and dies.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlesData + i))
                        {
                            // The birth-layer context at i is removed along with the particle,
                            // which keeps the indices of both lists in step.
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            // The last record fills slot i. When i was already the last slot, this
                            // copies the record onto itself, and the decremented count ends the
                            // loop.
                            particlesData[i] = particlesData[layer.ParticlesCount];
                        }
                        else
                        {
                            // This undoes the frame's age increment, because reprocessing index i
                            // adds dTime again and checks the age against the new target keyframe.
                            // A particle can therefore pass several keyframes in one frame.
                            particlesData[i].ElapsedTime -= dTime;
                        }

                        // Runs the same index again, for either the swapped-in particle or this
                        // particle in its new segment.
                        i -= 1;
                        continue;
                    }

                    // Copies the particle's stepped state into its child emitter context. The old
                    // Position is kept as PrevPosition so the child layer can place spawns along
                    // this frame's path.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particlesData[i].RenderPosition;
                    emitterContext.Direction = particlesData[i].Direction;
                    emitterContext.Color.R = particlesData[i].ColorR;
                    emitterContext.Color.G = particlesData[i].ColorG;
                    emitterContext.Color.B = particlesData[i].ColorB;
                    emitterContext.Color.A = particlesData[i].ColorA;
                    emitterContext.Size.X = particlesData[i].RenderSizeX;
                    emitterContext.Size.Y = particlesData[i].RenderSizeY;
                }

                // Runs once before any Emit call this frame, because InitParticle calls Emit with
                // the same parameters.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                
                var emittersContexts = layer.EmitterContexts;
                
                // A negative limit becomes a very large uint here, and Capacity then clamps it.
                uint maxParticles = (uint) layer.EmitterEnvironment.ParticleLimit;
                if (maxParticles > layer.Capacity) maxParticles = layer.Capacity;

                // Burst pass. Each context emits its pending EmitParticleCount right away, with
                // delta 0 and no physics step this frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emittersContexts[i];
                    
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
                    {
                        // Delta 0 places EmitPosition exactly at the context's current Position.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particlesData + layer.ParticlesCount, 0f);
                        // Sets the rates toward keyframe 1. The burst pass does not check the
                        // result.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlesData + layer.ParticlesCount);
                        
                        // adding birth emitter context
                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();

                        // PrevPosition equals Position, so the child context has no motion to
                        // interpolate along in its first frame.
                        birthEmitterContext.Position = particlesData[layer.ParticlesCount].RenderPosition;
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particlesData[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particlesData[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particlesData[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particlesData[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particlesData[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particlesData[layer.ParticlesCount].RenderSizeX;
                        birthEmitterContext.Size.Y = particlesData[layer.ParticlesCount].RenderSizeY;

                        // The child starts with the birth layer's initial burst pending and an
                        // empty time accumulator.
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0f;
                        birthEmitterContext.LifeTime = particlesData[layer.ParticlesCount].LifeTime;
                        // When the roll fails, ElapsedTime is set to float.MinValue. Adding
                        // frame-sized steps leaves that value unchanged in float precision, so the
                        // value stays negative. The burst pass above does not read ElapsedTime, so
                        // under this updater the roll blocks only timed emission.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                        
                        // emitter count
                        layer.ParticlesCount++;
                        // Counts down the pending burst. Whatever is left when the buffer is full
                        // stays pending for later frames.
                        emitterContext.EmitParticleCount--;
                    }
                }
                
                // emit over time
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is used as seconds per particle. The accumulator emits once each
                // time it passes this value, so 0.005 yields about four particles in a 0.02 s
                // frame.
                float emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emittersContexts[i];
                        // The context's age advances even when it is outside its window below.
                        float elapsedTime = emitterContext.ElapsedTime += dTime;
                        
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        
                        // A Duration of -1 means emission has no end, and any other value ends
                        // timed emission once the context is older than it.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window applies only when it differs from the whole life, [0, 1].
                            // For example, a LifeTime of 2 with percents 0.25 and 0.5 emits only
                            // from 0.5 s to 1.0 s of the context's age. Skipped frames leave
                            // EmitCount unchanged.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;               
                                float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                    continue;
                            }
                            
                            // The accumulator carries time over from earlier frames.
                            float emitCounter = emitterContext.EmitCount + dTime;
                    
                            // For example, with a rate of 0.005, a carried EmitCount of 0.003 and
                            // a dTime of 0.02, the accumulator is 0.023. After each subtraction it
                            // is 0.018, 0.013, 0.008 and 0.003, giving four spawns, and 0.003 is
                            // carried over.
                            while (emitCounter >= emissionRate && layer.ParticlesCount < maxParticles)
                            {
                                emitCounter -= emissionRate;
                                
                                // The time left after the subtraction is how long ago in this
                                // frame the particle was born. In the example above, 0.018 × 50 =
                                // 0.9 places the first spawn 90% of the way back toward
                                // PrevPosition.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particlesData + layer.ParticlesCount, emitCounter * invDelta);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlesData + layer.ParticlesCount);
                                
                                // The new particle is aged by the leftover time, as if it had been
                                // born during the frame. If that time passes a keyframe, the
                                // particle moves on to its next keyframe as a live particle does,
                                // and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particlesData + layer.ParticlesCount, layer.KeyFrames, emitCounter);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlesData + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particlesData + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // adding birth emitter context
                                    ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();

                                    // The position before the partial step becomes PrevPosition,
                                    // so the child sees the particle's motion over its leftover
                                    // time.
                                    birthEmitterContext.PrevPosition = particlesData[layer.ParticlesCount].RenderPosition;
                                    // The particle is moved only by its leftover age, not by the
                                    // whole frame.
                                    StepParticle(in layer.PhysicsEnvironment, primaryContext, particlesData + layer.ParticlesCount, emitCounter);
                            
                                    birthEmitterContext.Position = particlesData[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = particlesData[layer.ParticlesCount].Direction;
                                    birthEmitterContext.Color.R = particlesData[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = particlesData[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = particlesData[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = particlesData[layer.ParticlesCount].ColorA;
                                    birthEmitterContext.Size.X = particlesData[layer.ParticlesCount].RenderSizeX;
                                    birthEmitterContext.Size.Y = particlesData[layer.ParticlesCount].RenderSizeY;

                                    birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // When the next frame has the same dTime, the birth layer
                                    // adding it brings this accumulator to the particle's current
                                    // leftover age, so the child's emission timing follows the
                                    // particle's birth time.
                                    birthEmitterContext.EmitCount = emitCounter - dTime;
                                    birthEmitterContext.LifeTime = particlesData[layer.ParticlesCount].LifeTime;
                                    birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                    // emitter count
                                    layer.ParticlesCount++;
                                }
                            }
                    
                            // The loop ends with the accumulator at or above the rate only when
                            // the buffer is full. The modulo drops the backlog, so 0.017 with a
                            // rate of 0.005 becomes 0.002.
                            if (emitCounter >= emissionRate) emitCounter %= emissionRate;
                            emitterContext.EmitCount = emitCounter;
                        }
                    }
                }
            }
        }

        // ------------------------------------------------------------------------------------------
        protected unsafe bool ProcessLifeTime(Particle7848008 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            // KeyFrameIndex points at the keyframe the particle is moving toward, which
            // NextKeyFrame advances to. With a LifeTime of 2 and a target StartTimePercent of 0.5,
            // the segment lasts while the age is under 1.0 s.
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }
        
        // ------------------------------------------------------------------------------------------
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext *context)
        {
            // Only gravity and wind are scaled by scale. MagneticPoint, BlendPosition and the
            // other forces are read unscaled in StepParticle.
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
        }
        
        // ------------------------------------------------------------------------------------------
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext *context, Particle7848008 *particle, float timeInSeconds)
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

            // Acceleration accumulator. The radial and tangential terms need a direction, so they
            // are skipped when the particle sits exactly at its EmitPosition, where the offset
            // cannot be normalized.
            Vector2D gravity = Vector2D.Zero;
            
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D norm;
                Vector2D.Normalize(in (*particle).Position, out norm);
                
                // The unit offset rotated by -90 degrees gives the tangential direction, for
                // example (0, 1) becomes (1, 0).
                Vector2D tx = new Vector2D(norm.Y, -norm.X);
                
                norm.X *= (*particle).RadialAccel;
                norm.Y *= (*particle).RadialAccel;

                tx.X *= (*particle).TangentialAccel;
                tx.Y *= (*particle).TangentialAccel;

                gravity.X = norm.X + tx.X;
                gravity.Y = norm.Y + tx.Y;
            }
            
            // Velocity changes from acceleration include the scaled gravity, while wind is added
            // straight to the position further down and so is not affected by air resistance.
            gravity.X += (*context).Gravity.X;
            gravity.Y += (*context).Gravity.Y;

            Vector2D magnetic;
            // A spring-like pull toward MagneticPoint, proportional to the distance from the
            // particle's unblended position (EmitPosition + Position).
            magnetic.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            
            Vector2D.Add(in gravity, in magnetic, out gravity);

            Vector2D resist;
            // Drag proportional to the current velocity and opposite to it.
            resist.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            resist.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            
            Vector2D.Add(in gravity, in resist, out gravity);
            
            (*particle).Direction.X += gravity.X * timeInSeconds;
            (*particle).Direction.Y += gravity.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            
            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;
            
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // The blend toward BlendPosition grows with the fraction of life used: an age of 1
            // with a LifeTime of 2 and a multiplier of 0.5 gives 0.25. Only RenderPosition is
            // blended. Position stays unblended, and the next step rebuilds RenderPosition from
            // it, so the blend never accumulates.
            float mixFactor = ((*particle).ElapsedTime / (*particle).LifeTime) * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, mixFactor, out (*particle).RenderPosition);
        }

        // ------------------------------------------------------------------------------------------
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008 *particle)
        {
            // The particle is on the last keyframe. Without Loopback, or with no lifetime, it dies
            // (false), and with Loopback it restarts from keyframe 0 with its age reset.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // Loopback needs at least two keyframes so that keyframe 1 exists as the next
                // target. The current values are not reset, so a looping particle moves from where
                // it is toward keyframe 1.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0) return false;
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }
                
            // The update flags come from the keyframe being left, and the target values come from
            // the next one.
            ref KeyFrame2 keyframe = ref keyframes[(*particle).KeyFrameIndex];

            var flags = keyframe.UpdateFlags;
            
            (*particle).KeyFrameIndex++;
            
            float invDeltaTime;
            ref KeyFrame2 nextKeyframe = ref keyframes[(*particle).KeyFrameIndex];
            // The inverse of the seconds left until the target keyframe starts. For example, a
            // LifeTime of 2, an age of 0.4 and a target start of 0.5 give 1 / 0.6. Each rate below
            // makes its attribute reach the target exactly at that moment.
            invDeltaTime = 1f / (nextKeyframe.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
            
            float rand;
            
            // A cleared flag sets the rate to 0, which holds the attribute at its current value
            // for the segment. A random value is drawn only when the flag is set, so the flags
            // change the random sequence.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;

                float next = nextKeyframe.Color.R;

                (*particle).DeltaColorR = (next + nextKeyframe.ColorVariance.R * rand - (*particle).ColorR) * invDeltaTime;
            } else (*particle).DeltaColorR = 0f;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;

                float next = nextKeyframe.Color.G;

                (*particle).DeltaColorG = (next + nextKeyframe.ColorVariance.G * rand - (*particle).ColorG) * invDeltaTime;
            } else (*particle).DeltaColorG = 0f;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;

                float next = nextKeyframe.Color.B;

                (*particle).DeltaColorB = (next + nextKeyframe.ColorVariance.B * rand - (*particle).ColorB) * invDeltaTime;
            } else (*particle).DeltaColorB = 0f;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;

                float next = nextKeyframe.Color.A;

                (*particle).DeltaColorA = (next + nextKeyframe.ColorVariance.A * rand - (*particle).ColorA) * invDeltaTime;
            } else (*particle).DeltaColorA = 0f;
            
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * rand - (*particle).SizeX) * invDeltaTime;
            } else (*particle).DeltaSizeX = 0f;

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeY = (nextKeyframe.Size.Y + nextKeyframe.SizeVariance.Y * rand - (*particle).SizeY) * invDeltaTime;
            } else (*particle).DeltaSizeY = 0f;
            
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rand = 1f - random.NextFloat() * 2f;
                (*particle).DeltaRotate = (nextKeyframe.Rotate + nextKeyframe.RotateVariance * rand - (*particle).Rotate) * invDeltaTime;
            } else (*particle).DeltaRotate = 0f;

            // This draw happens whether or not the Frame flag is set, because either branch below
            // uses it.
            rand = 1f - random.NextFloat() * 2f;
            
            // When Frame is flagged, FrameSpeed is the rate toward the target frame. Otherwise it
            // is a fresh draw of the emitter's frame speed.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * rand - (*particle).Frame) * invDeltaTime;
            } else (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
                
            // The particle now has a new target keyframe and rates to reach it.
            return true;
        }
    }
}
