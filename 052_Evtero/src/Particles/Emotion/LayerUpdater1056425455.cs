/*
 * Advances and spawns one layer's particles each frame in a raw byte buffer read as
 * Particle16236616 records, and feeds events to child layers. Update first ages each live particle
 * with ProcessLifeTime. It then either integrates the particle with StepParticle or moves it on
 * with NextKeyFrame; a particle with no next keyframe is removed by swapping in the last record,
 * and a death-layer emitter context opens at its final state. New particles then come from each
 * emitter context, first as a one-time burst and then at a fixed interval, each set up by
 * InitParticle followed by NextKeyFrame. Update treats the birth layer's emitter context i as
 * belonging to particle i, adding one per new particle and removing one per dead particle.
 */
using System;

using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater for particles laid out as Particle16236616; every method works on the layer,
    /// buffer and random source it is given.
    /// </summary>
    public class LayerUpdater1056425455 : LayerUpdater
    {
        /// <summary>
        /// Bytes in one particle record; Update casts the layer's byte buffer to Particle16236616
        /// pointers, so records sit this many bytes apart.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Fills a fresh particle at the given pointer from the layer's emitter and keyframe 0,
        /// plus inheritance from emitterContext. delta picks the spawn point on the segment the
        /// context moved over this frame: 0 is its current Position and 1 its PrevPosition. It does
        /// not set the per-second Delta fields, so NextKeyFrame must run right after it.
        /// </summary>
        unsafe protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D random2D;
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;
            // Maps a draw from 0..1 onto 1..-1, so each varied value lands within plus or minus
            // its Variance of the base; the same form recurs for every varied field below.
            float variance = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            Vector2D deltapos;
            // EmitPosition = Position + (PrevPosition - Position) * delta. Example: a context that
            // moved from (0,0) to (10,0), with delta 0.75, gives an emit point of (2.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltapos);
            Vector2D.Multiply(in deltapos, delta, out deltapos);
            Vector2D.Add(in emitterContext.Position, in deltapos, out particle->EmitPosition);
            // The emitter shape function gives a local offset, then per-axis jitter within
            // PositionVariance and the emitter's position relative to origin are added.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            // random2D keeps these two draws because they also pick the color mask pixel below, so
            // a particle's mask color follows where it landed within the jitter box.
            random2D.X = random.NextFloat();
            position.X += (random2D.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            random2D.Y = random.NextFloat();
            position.Y += (random2D.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the offset goes through the 2x2 part of transform; EmitPosition is not
            // transformed. Position stays relative to EmitPosition, and RenderPosition is their
            // sum.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction points from minus DirectionOrigin to the spawn offset, before the
            // transform; the zero check leaves a zero vector as is, since it has no direction to
            // normalize.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;
            if (position.X != 0 || position.Y != 0)
            {
                Vector2D.Normalize(in position, out position);
            }

            // The unit direction is transformed the same way as the offset, then scaled by a
            // varied speed, so Direction holds a velocity that StepParticle applies per second.
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            variance = 1 - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            variance = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // SpeedInheritance adds a share of the parent context's velocity: 0 ignores it, 1 adds
            // all of it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The two jitter draws pick a mask pixel; scaling by Width-1 and truncating keeps the
            // column within 0..Width-1. Example: width 64 and a draw of 0.5 give column 31.
            int maskx = (int)(random2D.X * (emitter.ColorMaskImageSize.Width - 1));
            int masky = (int)(random2D.Y * (emitter.ColorMaskImageSize.Height - 1));
            // ColorMaskImage is read as row-major 32-bit ARGB pixels, Width per row, so it must
            // hold at least Width*Height values; each channel is then scaled to 0..1.
            uint* maskColorValue = (uint*)emitter.ColorMaskImage;
            maskColorValue += maskx + masky * emitter.ColorMaskImageSize.Width;
            Color maskColor = new Color { Argb = *maskColorValue };
            ColorF colorMaskF = new ColorF
            {
                R = maskColor.R * (1.0f / 255),
                G = maskColor.G * (1.0f / 255),
                B = maskColor.B * (1.0f / 255),
                A = maskColor.A * (1.0f / 255)
            };

            variance = 1 - random.NextFloat() * 2;
            // Each channel is keyframe 0's color times the mask, blended with the parent's color
            // by ColorInheritance, then varied. Example: color 1.0, mask 0.5, parent 0.8 and
            // inheritance 0.25 give 0.5*0.75 + 0.8*0.25 = 0.575 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask channel is stored because NextKeyFrame scales each later keyframe color by
            // it.
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            variance = 1 - random.NextFloat() * 2;
            // Size follows the same inheritance blend using SizeInheritance, but no mask applies;
            // the render size starts equal to it.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            particle->RenderSizeX = particle->SizeX;

            variance = 1 - random.NextFloat() * 2;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
            particle->RenderSizeY = particle->SizeY;

            variance = 1 - random.NextFloat() * 2;
            // Rotate and Frame start from keyframe 0 with variance; FrameSpeed comes from the
            // emitter, and NextKeyFrame reassigns it each time it moves to a new keyframe.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            variance = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are processed first, so particles spawned
        /// later in this call do not pass through the live-particle loop this frame; then comes the
        /// one-time burst, then rate emission, both capped by the particle limit.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float frameTimeInSeconds = frameTime * 0.001f;
            // Turns a remaining time into a fraction of the frame for InitParticle's delta.
            float frameOverDelta = 1 / frameTimeInSeconds;

            // The layer's total age, passed on to physics through the context.
            layer.ElapsedTime += frameTimeInSeconds;

            // Pins the byte buffer so raw pointers into it stay valid for the whole update.
            fixed (byte* pointer = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)pointer;

                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // One context on the stack holds this frame's scaled gravity and wind, shared by
                // every StepParticle call below.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // Dead particles are removed by copying the last record into slot i, so i is
                // decremented to revisit that slot; the count is reread on each pass since it
                // shrinks.
                for (int i = 0;  i < layer.ParticlesCount; i++)
                {
                    // A particle still short of its target keyframe's start time is integrated
                    // over the whole frame.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, frameTimeInSeconds);
                    }
                    else
                    {
                        // The particle has reached its keyframe time. With no next keyframe and no
                        // loopback it dies; otherwise NextKeyFrame has already set new rates.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // The birth layer's context i belongs to this particle, so it goes
                            // with it; the death context starts at the particle's final render
                            // position, velocity, color and size.
                            birthLayer.RemoveEmitter(i);

                            ref EmitterContext deathEmitterContext = ref deathLayer.AddEmitter();
                            deathEmitterContext.Position = particles[i].RenderPosition;
                            deathEmitterContext.PrevPosition = deathEmitterContext.Position;
                            deathEmitterContext.Direction = particles[i].Direction;
                            deathEmitterContext.Color.R = particles[i].ColorR;
                            deathEmitterContext.Color.G = particles[i].ColorG;
                            deathEmitterContext.Color.B = particles[i].ColorB;
                            deathEmitterContext.Color.A = particles[i].ColorA;
                            deathEmitterContext.Size.X = particles[i].RenderSizeX;
                            deathEmitterContext.Size.Y = particles[i].RenderSizeY;
                            // The child layer's one-time burst count.
                            deathEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            deathEmitterContext.EmitCount = 0;
                            deathEmitterContext.LifeTime = particles[i].LifeTime;
                            // float.MinValue as elapsed time stays below zero, so the rate loop
                            // skips the child and it emits nothing by rate, though its initial
                            // burst still fires; EmitProbability of 1 always passes since
                            // NextFloat is compared with <=.
                            deathEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                            // Swap removal does not keep order; the decrement below revisits slot
                            // i to handle the moved record.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the frame time just added, so the rerun of
                            // ProcessLifeTime tests the same particle against its new keyframe
                            // without ageing it twice. Example: age 0.9s and frame 0.016s go to
                            // 0.916, back to 0.9, then 0.916 on the rerun; after a loopback the
                            // age goes from 0 to -0.016 and back to 0.
                            particles[i].ElapsedTime -= frameTimeInSeconds;
                        }
                        i--;
                    continue;
                } {
                        ref EmitterContext birthEmitterContext = ref birthLayer.EmitterContexts[i];
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Position = particles[i].RenderPosition;
                        birthEmitterContext.Direction = particles[i].Direction;
                        birthEmitterContext.Color.R = particles[i].ColorR;
                        birthEmitterContext.Color.G = particles[i].ColorG;
                        birthEmitterContext.Color.B = particles[i].ColorB;
                        birthEmitterContext.Color.A = particles[i].ColorA;
                        birthEmitterContext.Size.X = particles[i].RenderSizeX;
                        birthEmitterContext.Size.Y = particles[i].RenderSizeY;
                    } }

                // Readies the shape function once, before any InitParticle call below uses it.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so new records are only written below that
                // count at particles + ParticlesCount.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // One-time burst: each context emits its EmitParticleCount at once from its
                // current position (delta 0). The count drops per particle, so if the limit stops
                // it, the rest comes out on later frames, and a context never bursts again once it
                // reaches zero.
                for (int emitterContextIndex = 0; emitterContextIndex < layer.EmittersCount; emitterContextIndex++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[emitterContextIndex];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        // Each new particle gets a birth context whose PrevPosition equals
                        // Position, so its first interpolation spans no movement.
                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0;
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                        // The particle becomes live only here, after its record and birth context
                        // are written.
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as seconds between particles; zero or less turns rate
                // emission off for every context.
                float emitInterval = emitterEnvironment.EmissionRate;
                if (emitInterval > 0)
                {
                    for (int emitterContextIndex = 0; emitterContextIndex < layer.EmittersCount; emitterContextIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterContextIndex];
                        float elapsedTime = emitterContext.ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        // Duration -1 means no limit; otherwise a context stops emitting once its
                        // own age passes it.
                        if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // Optional emit window given as fractions of the context's LifeTime.
                        // Example: LifeTime 2s, start 0.25 and end 0.75 emit only between ages
                        // 0.5s and 1.5s. Skipped contexts keep their EmitCount unchanged, so time
                        // outside the window is not accumulated.
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            float begM = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endM = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < begM || emitterContext.ElapsedTime > endM)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries unspent time between frames. Example: interval 0.005,
                        // carry 0.003 and frame 0.016 give delta 0.019, particles at remaining
                        // times 0.014, 0.009 and 0.004, and 0.004 carried over.
                        float delta = emitterContext.EmitCount + frameTimeInSeconds;
                        while(delta >= emitInterval && layer.ParticlesCount < particleLimit)
                        {
                            delta -= emitInterval;
                            // delta here is how much of the frame is left after this particle's
                            // birth, so earlier births sit nearer PrevPosition. Example: with a
                            // 0.016s frame, a remaining 0.014 gives a point 0.875 of the way back.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, delta * frameOverDelta);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            // The new particle is aged by the remaining time so particles born
                            // early in the frame are already advanced. If that time passes a
                            // keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, delta);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();

                                // PrevPosition is taken before StepParticle advances the particle
                                // by its remaining time, so the child sees the segment the
                                // particle travelled this frame.
                                birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, delta);
                                birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                birthEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // A negative carry of delta minus the frame; if the child's layer
                                // then adds a frame time of the same length, its accumulator
                                // starts at the particle's age delta rather than at a full frame.
                                birthEmitterContext.EmitCount = delta - frameTimeInSeconds;
                                birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                                layer.ParticlesCount++;
                            }
                        }
                        // This holds only when the limit stopped the loop; dropping whole
                        // intervals keeps the backlog from bursting out on a later frame. Example:
                        // delta 0.019 with interval 0.005 becomes 0.004.
                        if (delta >= emitInterval)
                        {
                            delta %= emitInterval;
                        }

                        emitterContext.EmitCount = delta;
                    }
                }
            }
        }
        /// <summary>
        /// Ages the particle and reports whether it is still short of its target keyframe's start
        /// time, StartTimePercent * LifeTime. Example: LifeTime 2s and StartTimePercent 0.5 keep it
        /// true until age 1s. KeyFrameIndex must be a valid index.
        /// </summary>
        unsafe protected bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by scale into the per-frame context; the environment itself is
        /// left unchanged.
        /// </summary>
        unsafe protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds: interpolated properties move by their per-second
        /// deltas, then velocity and position are integrated and the render position is rebuilt.
        /// </summary>
        unsafe protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Radial acceleration acts along the offset from the emit point and tangential
            // acceleration at a right angle to it, (y, -x); both are skipped when the offset is
            // zero, since it has no direction.
            Vector2D accel = Vector2D.Zero;

            Vector2D radialAccel, tangentialAccel;
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out radialAccel);
                tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;
                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;

                accel.X = radialAccel.X + tangentialAccel.X;
                accel.Y = radialAccel.Y + tangentialAccel.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            Vector2D magneticForce;
            // The pull grows with the distance from the particle's absolute position to
            // MagneticPoint, like a spring, scaled by MagneticForce.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in magneticForce, out accel);

            Vector2D airVelocity;
            // Drag opposes velocity in proportion to it.
            airVelocity.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airVelocity.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in airVelocity, out accel);

            // Velocity is updated before position, so the position step uses the new velocity.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves position directly, not velocity, so neither drag nor speed acts on it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition and Position on each step, so the blend
            // below never feeds back into the physics.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight rises with the share of lifetime spent. Example: age 1s of 2s with
            // BlendAlphaMultiplier 1 gives 0.5.
            float mulA = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, mulA, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle from its current keyframe to the next. It sets per-second rates that
        /// bring each flagged property to the next keyframe's value, with variance and with colors
        /// scaled by the stored mask, exactly at that keyframe's start time. Returns false,
        /// changing nothing, when the particle should die.
        /// </summary>
        unsafe protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // On the last keyframe the particle either dies or, with Loopback, restarts at
            // keyframe 0 with age reset to zero. A particle with no lifetime dies even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags of the keyframe being left choose which properties change over this
            // segment; unflagged ones get a rate of zero and hold still.
            ref KeyFrame2 keyframe0 = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = keyframe0.UpdateFlags;
            particle->KeyFrameIndex++;

            float variance;
            float overTime;

            ref KeyFrame2 keyframe1 = ref keyframes[particle->KeyFrameIndex];

            // overTime is one over the seconds left until the next keyframe. Example: LifeTime 2s,
            // StartTimePercent 0.75 and age 0.5s leave 1s, so a color going from 0.2 to 0.8
            // changes by 0.6 per second.
            overTime = 1 / (keyframe1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                float r = keyframe1.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (r + keyframe1.ColorVariance.R * variance - particle->ColorR) * overTime;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                float g = keyframe1.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (g + keyframe1.ColorVariance.G * variance - particle->ColorG) * overTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                float b = keyframe1.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (b + keyframe1.ColorVariance.B * variance - particle->ColorB) * overTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                float a = keyframe1.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (a + keyframe1.ColorVariance.A * variance - particle->ColorA) * overTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (keyframe1.Size.X + keyframe1.SizeVariance.X * variance - particle->SizeX) * overTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                particle->DeltaSizeY = (keyframe1.Size.Y + keyframe1.SizeVariance.Y * variance - particle->SizeY) * overTime;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (keyframe1.Rotate + keyframe1.RotateVariance * variance - particle->Rotate) * overTime;
            }
            else
            {
                particle->DeltaRotate = 0;
            }
            // One draw is taken whether or not Frame is flagged, and it serves whichever branch
            // below runs.
            variance = 1 - random.NextFloat() * 2;

            // With Frame flagged, FrameSpeed becomes the rate that reaches the next keyframe's
            // frame; otherwise it is redrawn from the emitter's base speed and variance.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyframe1.Frame + keyframe1.FrameVariance * variance - particle->Frame) * overTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            return true;
        }
    }
}
