/*
 * Advances one particle layer by a frame. It ages and moves live particles, retires or loops those
 * that pass their last keyframe, and then spawns new ones from burst counts and from a timed
 * emission interval. Update drives the work: ProcessLifeTime tests whether a particle is still
 * inside its current keyframe segment, StepParticle applies per-second deltas and physics, and
 * NextKeyFrame computes those deltas toward the next keyframe. InitParticle fills a fresh particle
 * from emitter settings, keyframe 0, a spawn point interpolated across the frame and one color
 * mask pixel. Particles are the first ParticlesCount records in the pinned layer.ParticlesData
 * buffer.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1054328316 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record. Update reinterprets layer.ParticlesData as an array of
        /// these records, so this size and the struct layout must agree.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle14139464);

        /// <summary>
        /// Sets every per-particle field except the Delta values, which the NextKeyFrame call that
        /// follows it fills in. delta is the fraction of the frame to step back along the emitter's
        /// path: 0 spawns at emitterContext.Position and 1 spawns at PrevPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Emitter emitter = layer.Emitter;

            // Maps a draw r to 1 - 2r, so a draw in 0..1 becomes a signed factor in -1..1 (r =
            // 0.25 gives 0.5). Each property draws its own factor in a fixed order, so reordering
            // these lines changes which random value each property receives.
            float var = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;
            
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            Vector2D spawnPosition = new Vector2D();
            // Spawn point = Position + (PrevPosition - Position) * delta. For example, with
            // Position (10,0), PrevPosition (0,0) and delta 0.5, the result is (5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out spawnPosition);
            Vector2D.Multiply(in spawnPosition, delta, out spawnPosition);
            Vector2D.Add(in emitterContext.Position, in spawnPosition, out (*particle).EmitPosition);

            Vector2D emitterPosition;
            // The emitter function supplies a shape-relative offset. Variance and the emitter
            // offset are added to it, and transform is then applied to the sum.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitterPosition);

            float emitX, emitY;

            // emitX and emitY are kept in 0..1 because they also pick the color mask pixel. The
            // mask color therefore follows where the particle landed inside the variance box.
            emitX = random.NextFloat();
            emitterPosition.X += (emitX * 2.0f - 1.0f) * emitter.PositionVariance.X;
            
            // Shifts the offset by the emitter position relative to origin before it is
            // transformed.
            emitterPosition.X += emitter.EmitterPosition.X - origin.X;

            emitY = random.NextFloat();
            emitterPosition.Y += (emitY * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            
            emitterPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * emitterPosition.X + transform.B * emitterPosition.Y;
            (*particle).Position.Y = transform.C * emitterPosition.X + transform.D * emitterPosition.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;


            // Only the 2x2 part of transform (A B; C D) is used, both for the offset above and for
            // the direction here. The spawn point carries the translation, and Position stays
            // relative to EmitPosition.
            var = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * var), out float dirCos, out float dirSin);

            (*particle).Direction.X = transform.A * dirCos + transform.B * dirSin;
            (*particle).Direction.Y = transform.C * dirCos + transform.D * dirSin;

            // The speed scales the unit direction into a velocity. The inherited emitter velocity
            // is added afterwards without transform, scaled only by SpeedInheritance.
            var = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * var;

            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            var = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * var;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;


            // Truncates a 0..1 coordinate onto pixels 0..size-1. With Width 64, emitX 0.5 gives
            // column 31 and emitX 1.0 gives column 63.
            int maskX = (int)(emitX * (emitter.ColorMaskImageSize.Width - 1));
            int maskY = (int)(emitY * (emitter.ColorMaskImageSize.Height - 1));
            // Reads the mask as row-major 32-bit ARGB pixels with stride Width.
            uint* maskPixel = (uint*)((IntPtr)emitter.ColorMaskImage);
            maskPixel += maskX + maskY * emitter.ColorMaskImageSize.Width;
            Color maskColor = new Color() { Argb = *maskPixel };
            // Converts the 0..255 channels to 0..1 multipliers. They are also stored in the
            // particle so that NextKeyFrame masks later keyframe targets the same way.
            ColorF maskColorF = new ColorF()
            {
                R = maskColor.R * (1.0f / 255.0f),
                G = maskColor.G * (1.0f / 255.0f),
                B = maskColor.B * (1.0f / 255.0f),
                A = maskColor.A * (1.0f / 255.0f),
            };

            // Each channel is keyframe 0 color times mask, blended toward the emitter context
            // color by ColorInheritance, plus variance. For example, R 1.0, mask 0.5, inheritance
            // 0.25 and context 0.8 give 0.5*0.75 + 0.8*0.25 = 0.575 before variance.
            var = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = maskColorF.R;
            (*particle).ColorR *= maskColorF.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = maskColorF.G;
            (*particle).ColorG *= maskColorF.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = maskColorF.B;
            (*particle).ColorB *= maskColorF.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = maskColorF.A;
            (*particle).ColorA *= maskColorF.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * var;


            // Only the X size is animated. RenderSizeX mirrors SizeX here and in StepParticle.
            var = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * var;
            (*particle).RenderSizeX = (*particle).SizeX;


            var = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * var;

            var = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * var;
            // FrameSpeed may be replaced by NextKeyFrame, which sets it either toward key1's frame
            // or from a fresh emitter draw.
            var = 1.0f - random.NextFloat() * 2.0f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
        }

        /// <summary>
        /// Order per frame: update existing particles, then burst emission, then rate emission.
        /// Particles spawned this frame are not stepped by the first loop.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; all later timing is in seconds.
            float deltaTime = frameTime * (1.0f / 1000.0f);
            // Converts leftover seconds into a fraction of this frame for InitParticle's spawn
            // interpolation.
            float deltaEmitWork = 1.0f / deltaTime;

            layer.ElapsedTime += deltaTime;

            // Pins the byte buffer so it can be addressed as particle records for the whole
            // update.
            fixed (byte* pData = layer.ParticlesData)
            {
                Particle14139464* particles = (Particle14139464*)pData;


                // A single per-frame physics context on the stack holds the layer time and the
                // scaled gravity and wind that StepParticle reads.
                PhysicsEnvironmentContext* physics = stackalloc PhysicsEnvironmentContext[1];
                (*physics).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physics);

                // Compacting loop: a dead particle is replaced by the last one, so live particles
                // stay packed in 0..ParticlesCount-1.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle is still before the start of its target keyframe; it
                    // then only needs stepping.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physics, particles + i, deltaTime);
                    }
                    else
                    {
                        // False means the particle has ended, either after its last keyframe
                        // without looping or with no lifetime.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            layer.ParticlesCount--;
                            // Swap-remove: the last record overwrites slot i. When i is the last
                            // slot this copies onto itself and the loop then ends.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The slot is processed again, and ProcessLifeTime adds deltaTime a
                            // second time. Subtracting it here keeps the age unchanged. After a
                            // loopback reset the age goes from 0 to -deltaTime and back to 0.
                            particles[i].ElapsedTime -= deltaTime;
                        }
                        // Revisits slot i, which holds either the moved-in particle that has not
                        // yet been updated this frame or the same particle with its new keyframe.
                        i--;
                    }
                }


                // Called once per frame before any InitParticle, which calls Emit on the same
                // parameters.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // The effective limit is the smaller of the environment limit and the buffer
                // capacity, so writes stay within ParticlesData.
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitters[i];

                    // Burst emission: pending counts are spawned at the current emitter position
                    // (delta 0). Counts left over when the limit is hit stay pending for later
                    // frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0.0f);
                        // Sets up the deltas from keyframe 0 toward keyframe 1.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }


                EmitterEnvironment contextEmitter = layer.EmitterEnvironment;
                // Used as seconds per particle, not particles per second: each spawned particle
                // consumes this much accumulated time.
                float deltaEmitRate = contextEmitter.EmissionRate;

                if (deltaEmitRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitters[i];

                        float elapsedTime;

                        ref float emitterElapsed = ref emitterContext.ElapsedTime;
                        // The context's own clock advances even when it later emits nothing.
                        emitterElapsed += deltaTime;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsed < 0) continue;

                        elapsedTime = emitterElapsed;

                        // A Duration of -1 means the context emits with no time limit.
                        if (contextEmitter.Duration == -1 || elapsedTime <= contextEmitter.Duration)
                        {
                            float emitDelta;

                            // Skipped when the window is the full 0..1 default. Otherwise the
                            // window is a fraction of the context lifetime; for example 0.2..0.5
                            // of 10 s allows emission from 2 s to 5 s.
                            if (contextEmitter.StartEmitTimePercent != 0.0f || contextEmitter.EndEmitTimePercent != 1.0f)
                            {
                                float lifeTimePercent = contextEmitter.StartEmitTimePercent * emitterContext.LifeTime;
                                float deathTimePercent = contextEmitter.EndEmitTimePercent * emitterContext.LifeTime;

                                // Leaving with continue also keeps EmitCount unchanged, so time
                                // outside the window is not banked.
                                if (emitterContext.ElapsedTime < lifeTimePercent || emitterContext.ElapsedTime > deathTimePercent)
                                {
                                    continue;
                                }
                            }

                            // Carried-over time plus this frame's time. For example, EmitCount
                            // 0.002, deltaTime 0.016 and an interval of 0.005 give 0.018.
                            emitDelta = emitterContext.EmitCount + deltaTime;

                            // Continuing that example, three particles spawn with leftovers 0.013,
                            // 0.008 and 0.003. The first one is the oldest and is placed closest
                            // to PrevPosition.
                            while (emitDelta >= deltaEmitRate && layer.ParticlesCount < particleLimit)
                            {
                                emitDelta -= deltaEmitRate;

                                // emitDelta * deltaEmitWork is the leftover as a fraction of the
                                // frame: 0.013 / 0.016 = 0.8125 of the way back toward
                                // PrevPosition.
                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitDelta * deltaEmitWork);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by the leftover time so that particles
                                // emitted earlier in the frame are already further along. If that
                                // time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitDelta);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // A particle that is not kept does not increment the count, so
                                    // its slot is reused by the next spawn.
                                    StepParticle(layer.PhysicsEnvironment, physics, particles + layer.ParticlesCount, emitDelta);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Only possible when the particle limit stopped the loop. The backlog
                            // is dropped down to less than one interval, so a freed limit does not
                            // release a burst: 0.018 % 0.005 = 0.003.
                            if (emitDelta >= deltaEmitRate)
                            {
                                emitDelta %= deltaEmitRate;
                            }

                            // Banks the remainder for the next frame.
                            emitterContext.EmitCount = emitDelta;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and compares the total age against the start time of the keyframe the
        /// particle is heading to. For example, LifeTime 2 and StartTimePercent 0.5 give a boundary
        /// at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled into the per-frame context; the environment passed in is
        /// only read.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(scale, environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Color, size, rotation and frame advance linearly by their per-second deltas. Velocity
        /// then integrates acceleration, and position integrates the updated velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;


            Vector2D acceleration = Vector2D.Zero;
            Vector2D tempVector = new Vector2D();

            // Radial and tangential terms use the direction from EmitPosition to the particle, so
            // they are skipped at a zero offset, where that direction is undefined.
            if (((*particle).Position.X != 0) || ((*particle).Position.Y != 0))
            {
                Vector2D.Normalize((*particle).Position, out tempVector);
                // Perpendicular (y, -x) of the unit offset. Positive RadialAccel pushes outward
                // along the offset, and TangentialAccel drives motion around the emit point.
                Vector2D tangetialAccel = new Vector2D(tempVector.Y, -tempVector.X);

                tempVector.X *= (*particle).RadialAccel;
                tempVector.Y *= (*particle).RadialAccel;
                tangetialAccel.X *= (*particle).TangentialAccel;
                tangetialAccel.Y *= (*particle).TangentialAccel;

                acceleration.X = tempVector.X + tangetialAccel.X;
                acceleration.Y = tempVector.Y + tangetialAccel.Y;
            }

            {
                acceleration.X += (*context).Gravity.X;
                acceleration.Y += (*context).Gravity.Y;
            }

            // magnetic
            tempVector.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            tempVector.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;

            // The magnetic term grows with the distance from the particle's absolute position to
            // MagneticPoint, like a spring scaled by MagneticForce.
            Vector2D.Add(acceleration, tempVector, out acceleration);

            // air resitance
            tempVector.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            tempVector.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;

            // Air resistance opposes the current velocity in proportion to it.
            Vector2D.Add(acceleration, tempVector, out acceleration);


            // apply physics
            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            // wind
            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;


            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;


            // Age fraction times the multiplier. For example, age 1, LifeTime 4 and multiplier 0.8
            // give 0.2. Only RenderPosition is pulled toward BlendPosition; Position and physics
            // are unaffected.
            float blendPercent = ((*particle).ElapsedTime / (*particle).LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, blendPercent, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Moves the particle into the segment that ends at the next keyframe. The flags of the
        /// keyframe it leaves choose which properties animate; the others get zero deltas and hold
        /// their values.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // On the last keyframe, a looping emitter restarts the particle from keyframe 0 with
            // age zero. A non-looping one reports the particle as dead. A particle with no
            // lifetime dies even with Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                {
                    return false;
                }

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }


            ref KeyFrame2 key0 = ref keyframes[(*particle).KeyFrameIndex];

            // Flags come from key0, the keyframe being left, while targets come from key1.
            ParticlesFlags flags = key0.UpdateFlags;

            (*particle).KeyFrameIndex++;


            ref KeyFrame2 key1 = ref keyframes[(*particle).KeyFrameIndex];

            // The inverse of the seconds left until key1 starts, so delta * remaining = target -
            // current. For example, LifeTime 2, key1 at 0.5 (1 s) and age 0.25 give workTime
            // 1/0.75; ColorR going from 0.2 to 0.8 gives a delta of 0.8 per second.
            float workTime = 1.0f / (key1.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);


            float var;
            float target;


            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                // Color targets are scaled by the mask sampled at spawn, but emitter color
                // inheritance is not reapplied.
                target = key1.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = ((target + key1.ColorVariance.R * var) - (*particle).ColorR) * workTime;
            }
            else
            {
                (*particle).DeltaColorR = 0.0f;
            }


            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                target = key1.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = ((target + key1.ColorVariance.G * var) - (*particle).ColorG) * workTime;
            }
            else
            {
                (*particle).DeltaColorG = 0.0f;
            }


            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                target = key1.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = ((target + key1.ColorVariance.B * var) - (*particle).ColorB) * workTime;
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }


            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                target = key1.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = ((target + key1.ColorVariance.A * var) - (*particle).ColorA) * workTime;
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }


            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                target = key1.Size.X;
                (*particle).DeltaSizeX = ((target + key1.SizeVariance.X * var) - (*particle).SizeX) * workTime;
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }


            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                var = 1.0f - random.NextFloat() * 2.0f;
                target = key1.Rotate;
                (*particle).DeltaRotate = ((target + key1.RotateVariance * var) - (*particle).Rotate) * workTime;
            }
            else
            {
                (*particle).DeltaRotate = 0.0f;
            }

            // This draw happens whether or not the Frame flag is set, so the random sequence is
            // the same either way.
            var = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                target = key1.Frame;
                (*particle).FrameSpeed = ((target + key1.FrameVariance * var) - (*particle).Frame) * workTime;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
            }

            // True means the particle has a new segment and stays alive.
            return true;
        }
    }
}
