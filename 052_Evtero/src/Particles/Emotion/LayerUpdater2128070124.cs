/*
 * Advances one particle layer by one frame: it ages and moves the live particles, moves each one
 * on to its next keyframe, removes those that end, and spawns new ones from the layer's emitter
 * contexts. Update drives everything. It steps each live particle with ProcessLifeTime and
 * StepParticle, and calls NextKeyFrame when a particle reaches the start time of the keyframe it
 * is heading for. It then fills free slots, first from queued emit requests and then by rate-based
 * emission. Particles are raw Particle14139464 structs packed at the front of the layer's byte
 * buffer, and ParticlesCount marks the end of the live range. Every InitParticle call is followed
 * by NextKeyFrame, so the per-second deltas toward keyframe 1 are set before the particle is
 * stepped.
 */
using System;
using Evtero;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2128070124 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle struct, which is also the stride of the particle array that
        /// Update lays over ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle14139464);
            }
        }

        /// <summary>
        /// Fills a fresh particle from keyframe 0, the emitter settings and the emitter context.
        /// The delta argument places the emit point along the context's last movement, as Position
        /// + (PrevPosition - Position) * delta. For example, Position (10,0), PrevPosition (0,0)
        /// and delta 0.25 give EmitPosition (7.5,0), while delta 0 gives Position itself.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D randomVector;
            var emitter = layer.Emitter;

            // If NextFloat yields values in [0,1), randomFactor lies in (-1,1], so each Variance
            // acts as a plus-or-minus half-width. For example, LifeTime 2 with LifeTimeVariance
            // 0.5 gives a lifetime from 1.5 to 2.5.
            var randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomFactor;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            var delta2 = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
            Vector2D.Multiply(in delta2, delta, out delta2);
            Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);

            // The emitter function writes the shape's offset into randomVector, and the position
            // jitter and emitter offset are added to it below.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out randomVector);

            // blendDelta and blendDeltaY are kept because they are also the normalized coordinates
            // used below to sample the colour mask, so a particle's jitter and its mask colour
            // come from the same numbers.
            var blendDelta = random.NextFloat();
            randomVector.X += (blendDelta * 2.0f - 1.0f) * emitter.PositionVariance.X;
            // Subtracting origin makes the offset relative to origin before the transform is
            // applied.
            randomVector.X += emitter.EmitterPosition.X - origin.X;
            var blendDeltaY = random.NextFloat();
            randomVector.Y += (blendDeltaY * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            randomVector.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 linear part (A B / C D) of the transform is used, with no translation,
            // because Position is an offset from EmitPosition.
            particle->Position.X = transform.A * randomVector.X + transform.B * randomVector.Y;
            particle->Position.Y = transform.C * randomVector.X + transform.D * randomVector.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // DirectionOrigin changes only the launch direction, because Position has already been
            // computed from the offset.
            randomVector.X += emitter.DirectionOrigin.X;
            randomVector.Y += emitter.DirectionOrigin.Y;

            // Normalize random vector
            if (randomVector.X != 0.0f || randomVector.Y != 0.0f)
            {
                // The zero check above leaves a zero vector as it is, so such a particle starts
                // with no speed of its own and moves only by inherited emitter motion.
                Vector2D.Normalize(in randomVector, out randomVector);
            }

            // The direction goes through the same linear transform after normalization, so a
            // transform that scales also changes the final launch speed.
            particle->Direction.X = transform.A * randomVector.X + transform.B * randomVector.Y;
            particle->Direction.Y = transform.C * randomVector.X + transform.D * randomVector.Y;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * randomFactor;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomFactor;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomFactor;

            // SpeedInheritance adds that fraction of the emitter context's own velocity on top of
            // the launch velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Picks a mask pixel from the row-major image: the column is (int)(blendDelta *
            // (Width-1)) and the row offset is (int)(blendDeltaY * (Height-1)) * Width. For
            // example, with Width 4, Height 3, blendDelta 0.5 and blendDeltaY 0.9, the column is
            // 1, the row offset is 1*4 = 4, and the pixel index is 5.
            int tw = (int)(blendDelta * (emitter.ColorMaskImageSize.Width - 1));
            int th = (int)((blendDeltaY) * (emitter.ColorMaskImageSize.Height - 1)) * emitter.ColorMaskImageSize.Width;

            // The mask is read as 32-bit pixels through a raw pointer, so this code relies on
            // ColorMaskImage holding Width*Height such pixels.
            uint* maskPixelsP = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
            maskPixelsP += tw + th;
            Color maskPixel;
            maskPixel.Argb = *maskPixelsP;



            // Converts the mask's byte channels to 0..1 multipliers.
            ColorF maskF;
            maskF.R = maskPixel.R * (1.0f / 255.0f);
            maskF.G = maskPixel.G * (1.0f / 255.0f);
            maskF.B = maskPixel.B * (1.0f / 255.0f);
            maskF.A = maskPixel.A * (1.0f / 255.0f);

            // Each channel takes the keyframe-0 colour, multiplies it by the mask, blends it
            // toward the context colour by ColorInheritance, and then adds variance. For example,
            // R 1.0 with mask 0.5 gives 0.5, and inheritance 0.25 toward a context R of 1.0 gives
            // 0.5*0.75 + 0.25 = 0.625. The mask is stored so that NextKeyFrame can tint later
            // targets the same way.
            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = maskF.R;
            particle->ColorR *= maskF.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomFactor;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = maskF.G;
            particle->ColorG *= maskF.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomFactor;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = maskF.B;
            particle->ColorB *= maskF.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomFactor;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = maskF.A;
            particle->ColorA *= maskF.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomFactor;

            // Size uses the same inheritance blend as colour but no mask, and RenderSizeX starts
            // equal to SizeX.
            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomFactor;
            particle->RenderSizeX = particle->SizeX;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomFactor;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomFactor;

            // When the layer has two or more keyframes, the NextKeyFrame call that follows in
            // Update replaces this FrameSpeed.
            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomFactor;
        }

        /// <summary>
        /// frameTime is in milliseconds. Existing particles are advanced before any new ones are
        /// emitted, so newly emitted particles are not stepped a second time by the first loop.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Convert time msec to sec, 1 msec = 0.001 sec
            float timeInSeconds = frameTime * 0.001f;
            // Turns leftover emission time into a fraction of this frame. For example, 0.004 s
            // left over in a 0.016 s frame gives 0.25.
            float invfTimeS = 1.0f / timeInSeconds;

            // Total layer time, copied into the physics context each frame.
            layer.ElapsedTime += timeInSeconds;

            // Pinning keeps the particle pointers valid for the whole update, including the
            // stackalloc context and every call that takes a particle pointer.
            fixed (byte* p = layer.ParticlesData)
            {
                var particles = (Particle14139464*)p;

                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];

                context->ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are rescaled once per frame into the context so that
                // StepParticle reads ready values.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // Update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle has not yet reached the start time of the keyframe
                    // it is heading for, so it is simply stepped.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // When NextKeyFrame ends the particle, the last live particle is copied
                        // into its slot (swap-remove), which changes the array order but keeps the
                        // live range packed.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The revisit caused by i-- runs ProcessLifeTime again, which adds
                            // timeInSeconds once more, so this subtraction stops the particle
                            // being aged twice in one frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Re-examines slot i, which now holds either the moved-in last particle or
                        // the same particle with its new keyframe target.
                        i--;
                    }
                }

                // Emit new particles
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitters = layer.EmitterContexts;
                // The limit is the smaller of ParticleLimit and Capacity. A negative ParticleLimit
                // becomes a large uint after the cast and is then clamped to Capacity.
                uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particlesLimit > layer.Capacity)
                {
                    particlesLimit = layer.Capacity;
                }

                // Process active add requests
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Queued requests are drained until the limit is reached, and any unspent
                    // EmitParticleCount carries over to later frames. With delta 0 these particles
                    // start at the context's current Position and are not stepped this frame.
                    ref var emitter = ref emitters[i];
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
                    {
                        InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                var environment = layer.EmitterEnvironment;
                var emissionRate = environment.EmissionRate;
                var duration = environment.Duration;
                var startEmitTimePercent = environment.StartEmitTimePercent;
                var endEmitTimePercent = environment.EndEmitTimePercent;

                // Automatic emitting
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitter = ref emitters[i];

                        // The context's time advances before the checks, so it keeps counting
                        // through frames in which it emits nothing.
                        var elapsedTime = (emitter.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means the context emits for as long as it lives.
                        if (duration != -1 && elapsedTime > duration)
                        {
                            continue;
                        }

                        // The emit window is a fraction of the context's LifeTime, and the check
                        // is skipped for the full 0..1 window. For example, LifeTime 4 with the
                        // window 0.25..0.5 emits only between 1 s and 2 s.
                        if (startEmitTimePercent != 0.0f || endEmitTimePercent != 1.0f)
                        {
                            var startLifeTimePercent = startEmitTimePercent * emitter.LifeTime;
                            var endLifeTimePercent = endEmitTimePercent * emitter.LifeTime;

                            if (emitter.ElapsedTime < startLifeTimePercent || emitter.ElapsedTime > endLifeTimePercent)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries seconds between frames, and one particle is due each
                        // time the total reaches emissionRate, which therefore acts as the
                        // interval per particle. For example, a carry of 0.003 plus a 0.016 s
                        // frame gives 0.019, and with a rate of 0.01 that yields one particle and
                        // leaves 0.009.
                        float rateEmitCount = emitter.EmitCount + timeInSeconds;
                        while (rateEmitCount >= emissionRate && layer.ParticlesCount < particlesLimit)
                        {
                            rateEmitCount -= emissionRate;

                            // Each particle gets its leftover time as both its age and its place
                            // along the emitter's path. Earlier particles have more leftover, so
                            // they sit closer to PrevPosition; for example, 0.009/0.016 gives
                            // delta 0.5625.
                            InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], rateEmitCount * invfTimeS);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, rateEmitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Only a kept particle is stepped and counted. Otherwise its slot
                                // is reused by the next iteration.
                                StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], rateEmitCount);

                                layer.ParticlesCount++;
                            }
                        }
                        // When the particle limit stops the loop, whole intervals still pending
                        // are dropped so that no backlog builds up. For example, 0.035 with a rate
                        // of 0.01 becomes 0.005.
                        if (rateEmitCount >= emissionRate)
                        {
                            rateEmitCount %= emissionRate;
                        }
                        emitter.EmitCount = rateEmitCount;
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe being approached, and its StartTimePercent is
        /// scaled by the lifetime. For example, LifeTime 2 and StartTimePercent 0.5 keep this true
        /// until ElapsedTime reaches 1 s. ElapsedTime counts from the particle's start, not from
        /// the last keyframe.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Colour, size, rotation and frame move linearly by their per-second deltas. Velocity is
        /// then updated from the summed forces, and position is updated from the new velocity.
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

            // Calculate physics
            var radialForce = Vector2D.Zero;
            var physicalForce = Vector2D.Zero;

            // Radial and tangential accelerations are measured from EmitPosition, because Position
            // is the offset from it, and they are skipped when the particle sits exactly at that
            // point.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                // Get particle direction
                Vector2D.Normalize(particle->Position, out var radialDirection);

                // The radial unit vector is rotated a quarter turn, so (1,0) gives the tangent
                // (0,-1).
                var tangentialDirection = new Vector2D(radialDirection.Y, -radialDirection.X);

                // Calculate components of force
                radialDirection.X *= particle->RadialAccel;
                radialDirection.Y *= particle->RadialAccel;

                tangentialDirection.X *= particle->TangentialAccel;
                tangentialDirection.Y *= particle->TangentialAccel;

                // Apply to net force
                radialForce.X = radialDirection.X + tangentialDirection.X;
                radialForce.Y = radialDirection.Y + tangentialDirection.Y;
            }

            // Apply gravity
            radialForce.X += context->Gravity.X;
            radialForce.Y += context->Gravity.Y;

            // Apply magnet
            var magnetDirection = new Vector2D(
                (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce,
                (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce);

            // The magnet term is the gap to MagneticPoint in absolute coordinates times
            // MagneticForce, so the pull grows with distance.
            Vector2D.Add(radialForce, magnetDirection, out radialForce);

            // Apply Air resistance (though this is proably 'drag')
            var particleDirection = new Vector2D(
                -particle->Direction.X * physicsEnvironment.AirResistance,
                -particle->Direction.Y * physicsEnvironment.AirResistance);

            // The drag term opposes velocity in proportion to its size.
            Vector2D.Add(radialForce, particleDirection, out radialForce);

            particle->Direction.X += radialForce.X * timeInSeconds;
            particle->Direction.Y += radialForce.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // Wind moves the position without entering Direction, so drag never acts on it.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Apply blend between render position and blend position
            float blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);

            // The point on the curve at lifetime progress cpx is added as an offset on top of the
            // mixed render position.
            float cpx = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, cpx, out var cubic);
            Vector2D.Add(particle->RenderPosition, cubic, out particle->RenderPosition);
        }

        /// <summary>
        /// Sets per-second deltas so that each enabled property reaches the next keyframe's value,
        /// plus fresh variance, exactly at that keyframe's start time. Update uses a false return
        /// to remove the particle.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // Reaching the last keyframe ends the particle unless Loopback is set and it has a
            // lifetime, in which case it restarts at keyframe 0 with ElapsedTime reset while
            // keeping its current colour, size and rotation.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // The flags of the keyframe being left decide which properties animate. Properties
            // without a flag get a zero delta and hold their value.
            ref var prev = ref keyframes[particle->KeyFrameIndex];
            var updateFlags = prev.UpdateFlags;

            particle->KeyFrameIndex++;
            var next = keyframes[particle->KeyFrameIndex];

            // Time left until the next keyframe. For example, with ColorR 0.2, a target of 0.8
            // after the mask, a start at 1 s and ElapsedTime 0.2, invfTime is 1.25 and DeltaColorR
            // is 0.6 * 1.25 = 0.75 per second.
            var invfTime = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float random0, blend, blendG, blendB, blendA;

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                random0 = 1.0f - random.NextFloat() * 2.0f;
                // The target colour is scaled by the particle's stored mask so that its tint lasts
                // across keyframes.
                blend = next.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((blend) + next.ColorVariance.R * random0 - particle->ColorR) * invfTime;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                random0 = 1.0f - random.NextFloat() * 2.0f;
                blendG = next.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((blendG) + next.ColorVariance.G * random0 - particle->ColorG) * invfTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }


            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                random0 = 1.0f - random.NextFloat() * 2.0f;
                blendB = next.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((blendB) + next.ColorVariance.B * random0 - particle->ColorB) * invfTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                random0 = 1.0f - random.NextFloat() * 2.0f;
                blendA = next.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((blendA) + next.ColorVariance.A * random0 - particle->ColorA) * invfTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                random0 = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((next.Size.X) + next.SizeVariance.X * random0 - particle->SizeX) * invfTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                random0 = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = ((next.Rotate) + next.RotateVariance * random0 - particle->Rotate) * invfTime;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            // One draw is shared by whichever FrameSpeed branch runs.
            random0 = 1.0f - random.NextFloat() * 2.0f;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed becomes the rate that reaches next.Frame on
                // time. Without it, FrameSpeed reverts to the emitter's base speed plus variance.
                particle->FrameSpeed = ((next.Frame) + next.FrameVariance * random0 - particle->Frame) * invfTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random0;
            }




            // The particle continues toward its new keyframe.
            return true;
        }
    }
}
