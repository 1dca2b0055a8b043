/*
 * Advances one particle layer by a frame time given in milliseconds, then spawns new particles
 * from the layer's emitter contexts. Update first walks the live particles. ProcessLifeTime ages
 * each one and checks whether it is still inside its current keyframe segment. StepParticle
 * integrates the live ones, and NextKeyFrame either moves a finished one on to its next segment or
 * ends it. Each particle's state is copied into the birth layer's emitter context at the same
 * index, and that index pairing must hold through every removal and addition. New particles come
 * from per-context bursts and from a time-based emission rate: InitParticle builds each one,
 * NextKeyFrame gives it its first interpolation deltas, and a matching birth-layer context is
 * added.
 */
#pragma warning disable CS1591

namespace Evtero.Particles.Emotion
{
    using System;
    using System.Runtime.CompilerServices;
    using Evtero;
    using Evtero.Utils;
    using Evtero.Components;
    
    [CLSCompliant(false)]
    public unsafe class LayerUpdater1054328317 : Evtero.Particles.Emotion.LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; the code reads layer.ParticlesData as an array of
        /// these records, so indexing particles[i] steps by this size.
        /// </summary>
        public override int ParticleSize => sizeof(Particle14139464);

        /// <summary>
        /// Fills a fresh particle from the emitter's base values, each spread by its variance, and
        /// from the layer's first keyframe. Each variance roll uses factor 1 - 2r for a random
        /// value r, so r = 0.25 gives 0.5 and r = 0.75 gives -0.5. The delta argument places the
        /// particle along the emitter's motion over the frame: EmitPosition = Position +
        /// (PrevPosition - Position) * delta. With delta 0 it starts at the emitter's current
        /// position; with delta 0.25 it starts a quarter of the way back toward the previous one.
        /// It does not set the per-property deltas, so NextKeyFrame must be called afterward.
        /// </summary>
        [CLSCompliant(false)]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            const float invToVariance = 1f;
            ref var emitter = ref layer.Emitter;

            float varianceFactor = invToVariance - (random.NextFloat() * 2f);
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * varianceFactor;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D displacement = default;
            // Order matters: the subtraction puts PrevPosition - Position into displacement, and
            // this result is then scaled by delta and added back onto the current position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out displacement);
            Vector2D.Multiply(in displacement, delta, out displacement);
            Vector2D.Add(in emitterContext.Position, in displacement, out particle->EmitPosition);

            var position = new Vector2D();
            // The emitter function supplies the shape offset. Jitter and the emitter's offset from
            // origin are added to it next, before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            var positionFactor = new Vector2D();
            // This random value sets the X jitter and is reused below as the column for the
            // color-mask lookup, so a particle's position and its mask color are correlated. A
            // value of 0.75 with PositionVariance.X = 10 shifts X by (1.5 - 1) * 10 = +5.
            positionFactor.X = random.NextFloat() * invToVariance;
            position.X += (positionFactor.X * 2f - invToVariance) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            positionFactor.Y = random.NextFloat() * invToVariance;
            position.Y += (positionFactor.Y * 2f - invToVariance) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 linear part of the transform (A, B, C, D) is applied, so Position stays
            // relative to EmitPosition and carries no translation.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            // The emission angle is in degrees with its own variance roll. The unit direction is
            // rotated by the same 2x2 transform as the position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * varianceFactor), out float cos, out float sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            // Direction is scaled by speed here, so from this point on it holds a velocity and not
            // a unit vector. StepParticle integrates it as one.
            var speed = emitter.Speed + emitter.SpeedVariance * varianceFactor;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * varianceFactor;

            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * varianceFactor;

            // Speed inheritance adds a share of the emitter context's own velocity. With
            // inheritance 0.5 and a context moving at (4, 0), the particle gains (2, 0).
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The mask pixel comes from the two position factors scaled to the image's last column
            // and row. With factor 0.5 and a width of 5, the column is (int)(0.5 * 4) = 2.
            int colorLocationX = (int)(positionFactor.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorLocationY = (int)(positionFactor.Y * (emitter.ColorMaskImageSize.Height - 1));
            var colorMaskP = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
            // The image is read as row-major 32-bit values: pixel (x, y) sits at x + y * Width.
            colorMaskP += colorLocationX + colorLocationY * emitter.ColorMaskImageSize.Width;
            var colorMask = new Color { Argb = *colorMaskP };
            ColorF colorMaskF;
            // Multiplying by 0.003921569 (about 1/255) maps a channel value of 255 to 1 and 0 to
            // 0.
            colorMaskF.R = colorMask.R * 0.003921569f;
            colorMaskF.G = colorMask.G * 0.003921569f;
            colorMaskF.B = colorMask.B * 0.003921569f;
            colorMaskF.A = colorMask.A * 0.003921569f;

            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            // Each channel is built in a fixed order: keyframe color, times mask, blended with the
            // context color by ColorInheritance, then variance. With color 1, mask 0.5,
            // inheritance 0.25 and a context value of 0.8, the result before variance is 0.5 *
            // 0.75 + 0.8 * 0.25 = 0.575.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask factor is stored on the particle because NextKeyFrame scales every later
            // keyframe target by it.
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * varianceFactor;

            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * varianceFactor;

            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * varianceFactor;

            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * varianceFactor;

            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            // Size follows the same blend as color but without a mask. RenderSizeX starts equal to
            // SizeX, and StepParticle keeps the two in step afterward.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * varianceFactor;
            particle->RenderSizeX = particle->SizeX;

            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * varianceFactor;
            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * varianceFactor;
            varianceFactor = invToVariance - (random.NextFloat() * 2f);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * varianceFactor;
        }
        
        /// <summary>
        /// Runs one frame in three phases: update or retire existing particles, emit pending
        /// bursts, then emit by rate. Burst and rate emission both stop once ParticlesCount reaches
        /// the particle limit.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds: 16 becomes 0.016 s. The inverse turns leftover
            // emission time into InitParticle's 0-to-1 delta fraction.
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning the particle buffer keeps every pointer taken into it valid for the whole
            // frame, including across the emission loops.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle14139464*)particlesData;

                var birthLayer = layer.BirthLayer;

                // One physics context per call holds gravity and wind after scaling, so
                // StepParticle does not rescale them for each particle.
                var environmentContext = stackalloc PhysicsEnvironmentContext[1];
                environmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, in scale, environmentContext);

                // Walk through the entire array of particles.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // If particle is active
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        // Step the particle forward in time, applying accumulated
                        // forces and updating position, color, and size as well as x/y.
                        StepParticle(layer.PhysicsEnvironment, environmentContext, &particles[i], timeInSeconds);
                    }
                    // Otherwise (particle is currently dead)...
                    else
                    {
                        // If non removable emitters is enabled then next KeyFrame
                        // else makes particle as dead
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Removal swaps the last particle into slot i, so particle order is
                            // not kept. RemoveEmitter is called with the same index, so the birth
                            // layer's context i stays paired with particle i.
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Subtracting the frame time cancels the addition ProcessLifeTime
                            // makes on the retry. The particle is then tested against its new
                            // keyframe without being aged a second time.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Both branches revisit slot i: either the swapped-in particle or the same
                        // particle on its next segment. The loop ends once a particle at that slot
                        // is live or the count drops below i.
                        i--;
                        continue;
                    }

                    // update emitter
                    ref var emitterContext = ref birthLayer.EmitterContexts[i];
                    // The old position is kept before being overwritten. InitParticle reads
                    // PrevPosition and Position from a context to place particles along its motion
                    // within the frame.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].RenderSizeX;
                }

                // Called once, after the live pass and before any emission, so every particle
                // emitted this frame sees the same prepared parameters.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                
                // Process emitters
                EmitterContext[] emitters = layer.EmitterContexts;
                // The emitter limit is lowered to layer.Capacity when it is larger, so both
                // emission loops use whichever is smaller.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitters[i];

                    // Each pass emits one burst particle. If the limit stops the loop, the unspent
                    // EmitParticleCount carries over to later frames because it is only
                    // decremented after a particle is made.
                    for (; emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit; emitterContext.EmitParticleCount--)
                    {
                        InitParticle(
                            random: random,
                            layer: layer,
                            emitterContext: ref emitterContext,
                            origin: in origin,
                            transform: in transform,
                            particle: &particles[layer.ParticlesCount],
                            delta: 0f);

                        // This computes the deltas toward keyframe 1. Its result is not checked,
                        // so a burst particle is always counted.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // make emitter
                        ref var emitter = ref birthLayer.AddEmitter();
                        // A new context starts with PrevPosition equal to Position, so its first
                        // InitParticle calls see no motion to interpolate.
                        emitter.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitter.PrevPosition = emitter.Position;
                        emitter.Direction = particles[layer.ParticlesCount].Direction;
                        emitter.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitter.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitter.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitter.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        emitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitter.EmitCount = 0;
                        // The context copies the particle's lifetime, which the start and end emit
                        // percentages are later measured against.
                        emitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // If the roll is at or below EmitProbability, the context starts at zero
                        // elapsed time. Otherwise it starts at float.MinValue, which keeps it
                        // below zero and skips rate emission for it.
                        emitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ?
                            0 : float.MinValue;

                        // increase count
                        layer.ParticlesCount++;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;

                // Process emission
                if (emissionRate > 0)
                {
                    // process emission particles
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitters[i];
                        var elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means the context keeps emitting by rate for as long as
                        // it exists.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window check is skipped for the default 0 to 1 range. With
                            // LifeTime 2, start 0.25 and end 0.5, a context emits only between 0.5
                            // s and 1 s of its elapsed time.
                            if (emitterEnvironment.StartEmitTimePercent != 0f ||
                                emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // EmitCount accumulates time, and emissionRate is the number of
                            // seconds per particle. With rate 0.1, a carried 0.02 and a frame of
                            // 0.25 s, emitCount is 0.27, so the loop makes two particles and
                            // leaves 0.07.
                            var emitCount = emitterContext.EmitCount + timeInSeconds;

                            // If there is particle to emit
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                // The remainder left after each subtraction is how long ago within
                                // the frame this particle would have been born. In the example
                                // above, the first particle gets 0.17 and delta 0.68, and the
                                // second gets 0.07 and delta 0.28, so earlier births sit closer to
                                // PrevPosition.
                                emitCount -= emissionRate;

                                InitParticle(
                                    random: random,
                                    layer: layer,
                                    emitterContext: ref emitterContext,
                                    origin: in origin,
                                    transform: in transform,
                                    particle: &particles[layer.ParticlesCount],
                                    delta: emitCount * invTimeInSeconds);

                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The particle is aged by the leftover time so it matches when it
                                // would have been born inside the frame. If that time passes a
                                // keyframe, the particle moves on to its next keyframe as a live
                                // particle does, and it is not counted only when NextKeyFrame ends
                                // it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // make emitter
                                    ref var emitter = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the catch-up step, so the new
                                    // context records the motion made during the leftover time.
                                    emitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    // The particle is integrated over its leftover lifetime, so it
                                    // arrives where a particle born earlier in the frame would be.
                                    StepParticle(layer.PhysicsEnvironment, environmentContext, &particles[layer.ParticlesCount], emitCount);

                                    emitter.Position = particles[layer.ParticlesCount].RenderPosition;
                                    emitter.Direction = particles[layer.ParticlesCount].Direction;
                                    emitter.Color.R = particles[layer.ParticlesCount].ColorR;
                                    emitter.Color.G = particles[layer.ParticlesCount].ColorG;
                                    emitter.Color.B = particles[layer.ParticlesCount].ColorB;
                                    emitter.Color.A = particles[layer.ParticlesCount].ColorA;
                                    emitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    emitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The child's accumulator starts at emitCount minus this
                                    // frame's time, so adding timeInSeconds once more brings it
                                    // back to emitCount, the time the child has already existed.
                                    emitter.EmitCount = emitCount - timeInSeconds;
                                    emitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    emitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ?
                                        0 : float.MinValue;

                                    // increase count
                                    layer.ParticlesCount++;
                                }
                            }

                            // make time overflow, not clamp
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Ages the particle and reports whether it is still inside its current segment. After
        /// NextKeyFrame has run, KeyFrameIndex points at the target keyframe, and that keyframe's
        /// StartTimePercent times LifeTime marks the segment's end. With LifeTime 2 and
        /// StartTimePercent 0.5, the segment ends at an ElapsedTime of 1 s.
        /// </summary>
        [CLSCompliant(false)]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales the layer's gravity and wind by the frame's scale vector into the per-call
        /// context.
        /// </summary>
        [CLSCompliant(false)]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds. Properties first change linearly by the
        /// rates NextKeyFrame set. The forces are then summed, velocity is updated before position,
        /// and the render position is rebuilt.
        /// </summary>
        [CLSCompliant(false)]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Force acceptor, relative to the emitter.
            Vector2D accelerationForce = Vector2D.Zero;

            // Radial and tangential acceleration are measured from the emit point. At exactly zero
            // offset there is no direction to normalize, so both terms are left at zero.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D posNormal = default;
                Vector2D.Normalize(in particle->Position, out posNormal);
                
                // Since emit direction is perpendicular to normal, swap X & Y coords.
                Vector2D tanNormal = new Vector2D(posNormal.Y, -posNormal.X);

                // Calculate the normal and tangential acceleration forces and add them into
                // position, scaled by their corresponding delta times.
                posNormal.X = posNormal.X * particle->RadialAccel;
                // Radial acceleration pushes along the outward offset, and a negative value pulls
                // the particle back toward its emit point.
                posNormal.Y = posNormal.Y * particle->RadialAccel;
                tanNormal.X = tanNormal.X * particle->TangentialAccel;
                tanNormal.Y = tanNormal.Y * particle->TangentialAccel;

                accelerationForce.X = posNormal.X + tanNormal.X;
                accelerationForce.Y = posNormal.Y + tanNormal.Y;
            }

            accelerationForce.X += context->Gravity.X;
            accelerationForce.Y += context->Gravity.Y;

            Vector2D magnetForce;
            // The magnet pull grows with the distance from the particle's world position
            // (EmitPosition + Position) to MagneticPoint.
            magnetForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in accelerationForce, in magnetForce, out accelerationForce);

            Vector2D resistForce;
            // Air resistance opposes the current velocity in proportion to its size. It is
            // computed from Direction before this frame's velocity update.
            resistForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in accelerationForce, in resistForce, out accelerationForce);

            // Update the particle.
            particle->Direction.X += accelerationForce.X * timeInSeconds;
            // Velocity is updated first, so the position step below already uses this frame's
            // acceleration.
            particle->Direction.Y += accelerationForce.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and never builds up in the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // Rebuilding the render position from EmitPosition and Position every step keeps the
            // blend below from compounding across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend factor grows with age. With a multiplier of 1, a particle halfway through
            // its lifetime mixes its render position toward BlendPosition by 0.5.
            float posMul = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, posMul, out particle->RenderPosition);
        }
        
        /// <summary>
        /// Moves the particle from its current keyframe to the next one and sets the per-second
        /// rates that bring each flagged property to the next keyframe's value by that keyframe's
        /// start time. It returns false only at the last keyframe when looping is not allowed.
        /// Otherwise it returns true, looping back to keyframe 0 with ElapsedTime reset when
        /// Loopback is set, there are at least two keyframes and LifeTime is positive.
        /// </summary>
        [CLSCompliant(false)]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // Switch to the next frame every new cycle.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // non removable
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties are interpolated over
            // the coming segment. A property with its flag clear gets a rate of 0 and holds its
            // value.
            var flags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;

            const float invToVariance = 1f;

            float variance;
            float endValue, deltaValue;

            ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];
            // The inverse is taken of the time left until the next keyframe starts, measured
            // against the particle's elapsed time in the whole cycle.
            var invTimeDelta = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                variance = invToVariance - (random.NextFloat() * 2f);
                endValue = nextKeyframe.Color.R * particle->ColorMaskR;
                // The target is the next keyframe's color times the stored mask, plus variance.
                // With a current value of 0.2, a target of 0.5, next start 0.5 * 2 s = 1 s and
                // elapsed time 0.2 s, the rate is 0.3 * 1.25 = 0.375 per second, which reaches 0.5
                // exactly at 1 s.
                deltaValue = ((endValue + (nextKeyframe.ColorVariance.R * variance)) - particle->ColorR) * invTimeDelta;
                particle->DeltaColorR = deltaValue;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = invToVariance - (random.NextFloat() * 2f);
                endValue = nextKeyframe.Color.G * particle->ColorMaskG;
                deltaValue = ((endValue + (nextKeyframe.ColorVariance.G * variance)) - particle->ColorG) * invTimeDelta;
                particle->DeltaColorG = deltaValue;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = invToVariance - (random.NextFloat() * 2f);
                endValue = nextKeyframe.Color.B * particle->ColorMaskB;
                deltaValue = ((endValue + (nextKeyframe.ColorVariance.B * variance)) - particle->ColorB) * invTimeDelta;
                particle->DeltaColorB = deltaValue;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = invToVariance - (random.NextFloat() * 2f);
                endValue = nextKeyframe.Color.A * particle->ColorMaskA;
                deltaValue = ((endValue + (nextKeyframe.ColorVariance.A * variance)) - particle->ColorA) * invTimeDelta;
                particle->DeltaColorA = deltaValue;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = invToVariance - (random.NextFloat() * 2f);
                endValue = nextKeyframe.Size.X;
                deltaValue = ((endValue + (nextKeyframe.SizeVariance.X * variance)) - particle->SizeX) * invTimeDelta;
                particle->DeltaSizeX = deltaValue;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                variance = invToVariance - (random.NextFloat() * 2f);
                endValue = nextKeyframe.Rotate;
                deltaValue = ((endValue + (nextKeyframe.RotateVariance * variance)) - particle->Rotate) * invTimeDelta;
                particle->DeltaRotate = deltaValue;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This roll happens whether or not the Frame flag is set. With the flag clear, the
            // frame speed goes back to the emitter's own speed and variance instead of stopping.
            variance = invToVariance - (random.NextFloat() * 2f);
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the flag set, FrameSpeed is the rate that reaches the next keyframe's frame
                // plus variance at the segment's end.
                particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * variance - particle->Frame) * invTimeDelta;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            return true;
        }
    }
}
