/*
 * Simulates one particle layer per frame: it ages and moves live particles through keyframed
 * color, size, rotation and frame changes, retires the ones that run out of keyframes, and spawns
 * new particles from the layer's emitter contexts. Particles live in a raw byte buffer read as a
 * Particle5750856 array, which is kept packed by moving the last particle into a freed slot. Each
 * live particle drives an emitter context at the same index in the layer's BirthLayer, refreshed
 * each frame with its state, and a dying particle opens an emitter in the DeathLayer seeded with
 * its final state. Update is the entry point and uses the other methods in a fixed order:
 * InitParticle then NextKeyFrame to create a particle, ProcessLifeTime to detect keyframe
 * crossings, and StepParticle for motion.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Each Particle5750856 keeps a physics offset (Position) relative to its EmitPosition, and
    /// also a separately built RenderPosition that adds blending and a curve offset on top.
    /// </summary>
    public class LayerUpdater2119681519 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle in layer.ParticlesData, which Update reads as a
        /// Particle5750856 array.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle5750856);
            }
        }

        /// <summary>
        /// Fills a fresh particle from keyframe 0 and the emitter settings. delta is the fraction
        /// of the frame since the particle's birth: 0 for burst particles, and extraTime divided by
        /// the frame time for timed ones. The per-second Delta fields are left unset, so callers
        /// follow this with NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D positionOffset,globalPosition;
            ref Emitter emitter=ref layer.Emitter;
            ref readonly KeyFrame2 keyframe=ref layer.KeyFrames[0];
            float deviation;
            // life time
            deviation=1.0f - random.NextFloat() * 2.0f;
            // For r between 0 and 1, deviation = 1 - 2r gives a factor from 1 down to -1, so each
            // variance spreads evenly on both sides of its base value; the same pattern repeats
            // for every randomized field below.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * deviation;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            {
                // position
                Vector2D inheritancePosition;
                // Steps back from the emitter's current position toward its previous one by delta,
                // so particles born earlier in the frame start nearer where the emitter was: with
                // delta 0.25 the emit point is a quarter of the way back.
                Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out inheritancePosition);
                Vector2D.Multiply(inheritancePosition, delta, out inheritancePosition);
                Vector2D.Add(emitterContext.Position, inheritancePosition, out particle->EmitPosition);
                // get position and direction by emitter function.
                layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out globalPosition);
                // The emitter function's offset is jittered by up to plus or minus
                // PositionVariance on each axis and shifted by EmitterPosition relative to origin,
                // all before the 2x2 transform, which has no translation part.
                positionOffset.X = random.NextFloat();
                globalPosition.X += (positionOffset.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
                globalPosition.X += emitter.EmitterPosition.X - origin.X;
                positionOffset.Y = random.NextFloat();
                globalPosition.Y += (positionOffset.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
                globalPosition.Y += emitter.EmitterPosition.Y - origin.Y;
                // Position stays relative to EmitPosition so the physics works in emitter space;
                // RenderPosition is the absolute point that is later copied into child emitter
                // contexts.
                particle->Position.X = transform.A * globalPosition.X + transform.B * globalPosition.Y;
                particle->Position.Y = transform.C * globalPosition.X + transform.D * globalPosition.Y;
                particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
                // direction
                globalPosition.X += emitter.DirectionOrigin.X;
                globalPosition.Y += emitter.DirectionOrigin.Y;
                // The direction comes from the untransformed offset shifted by DirectionOrigin. A
                // zero vector is left unnormalized, so such a particle gets no launch speed and
                // keeps only the inherited velocity.
                if (globalPosition.X != 0.0f || globalPosition.Y != 0.0f)
                {
                    Vector2D.Normalize(globalPosition, out globalPosition);
                }
                // The transform is applied after normalizing, so any scale in it multiplies the
                // launch speed as well as turning the direction.
                particle->Direction.X = transform.A * globalPosition.X + transform.B * globalPosition.Y;
                particle->Direction.Y = transform.C * globalPosition.X + transform.D * globalPosition.Y;
                // speed
                deviation=1f - random.NextFloat() * 2.0f;
                // From here on, Direction holds a velocity rather than a unit vector: the unit
                // direction times a randomized speed.
                var speed = emitter.Speed + emitter.SpeedVariance * deviation;
                particle->Direction.X *= speed;
                particle->Direction.Y *= speed;
                // radial accel
                deviation = 1.0f - random.NextFloat() * 2.0f;
                // Radial and tangential accelerations are stored per particle and applied in
                // StepParticle, relative to the particle's offset from EmitPosition.
                particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * deviation;
                // tangential accel
                deviation = 1.0f - random.NextFloat() * 2.0f;
                particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * deviation;
                // speed inheritance
                particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
                // Adds SpeedInheritance times the emitter context's Direction, which Update copies
                // from the owning particle's velocity.
                particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            }
            {
                // color
                deviation = 1.0f - random.NextFloat() * 2.0f;
                particle->ColorR = keyframe.Color.R;
                // Blends the keyframe color with the emitter's color by ColorInheritance before
                // adding variance: keyframe R 1.0, emitter R 0.0 and inheritance 0.25 give 0.75,
                // then plus or minus ColorVariance.R.
                particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
                particle->ColorR += keyframe.ColorVariance.R * deviation;
                deviation = 1.0f - random.NextFloat() * 2.0f;
                particle->ColorG = keyframe.Color.G;
                particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
                particle->ColorG += keyframe.ColorVariance.G * deviation;
                deviation = 1.0f - random.NextFloat() * 2.0f;
                particle->ColorB = keyframe.Color.B;
                particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
                particle->ColorB += keyframe.ColorVariance.B * deviation;
                deviation = 1.0f - random.NextFloat() * 2.0f;
                particle->ColorA = keyframe.Color.A;
                particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
                particle->ColorA += keyframe.ColorVariance.A * deviation;
            }
            {
                // size
                deviation = 1.0f - random.NextFloat() * 2.0f;
                particle->SizeX = keyframe.Size.X;
                // Only the X size is tracked. It uses the same inheritance blend, and RenderSizeX
                // mirrors SizeX until StepParticle updates both.
                particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
                particle->SizeX += keyframe.SizeVariance.X * deviation;
                particle->RenderSizeX = particle->SizeX;
            }
            {
                // rotate
                deviation = 1.0f - random.NextFloat() * 2.0f;
                particle->Rotate = keyframe.Rotate + keyframe.RotateVariance * deviation;
            }
            {
                // frame
                deviation = 1.0f - random.NextFloat() * 2.0f;
                particle->Frame = keyframe.Frame + keyframe.FrameVariance * deviation;
            }
            {
                // frame speed
                deviation=1f - random.NextFloat() * 2.0f;
                // This is the emitter's default frame speed. NextKeyFrame replaces it with a rate
                // toward a target frame when the keyframe being left has the Frame flag.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * deviation;
            }
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are stepped first, then each emitter's
        /// pending burst is emitted, then timed particles are emitted. Particles born this frame
        /// are therefore aged only by the part of the frame after their birth.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            // Reciprocal of the frame length in seconds. It turns a leftover time into a fraction
            // of the frame for InitParticle: 16 ms gives 62.5.
            float deltaTimeInSeconds = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            // Pins the byte buffer so the particle pointers stay valid for the whole update.
            fixed (byte* p = layer.ParticlesData)
            {
                Particle5750856* particles=(Particle5750856*)p;
                // nextLayer is the BirthLayer and holds one emitter context per live particle at
                // the same index. birthLayer is the DeathLayer and receives an emitter when a
                // particle dies.
                Layer nextLayer=layer.BirthLayer;
                Layer birthLayer=layer.DeathLayer;
                // A single stack context carries the scaled gravity and wind, plus the layer time,
                // to every StepParticle call this frame.
                PhysicsEnvironmentContext* context=stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle is still short of the keyframe it is heading for,
                    // after this frame's time is added.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
                    }
                    else
                    {
                        if (NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // Takes back the time ProcessLifeTime just added, because the --i
                            // below revisits this slot and adds it again against the new keyframe.
                            // After a loopback reset to 0 this gives -timeInSeconds, which returns
                            // to 0 on the retry.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        else
                        {
                            // Out of keyframes: the particle's emitter context in nextLayer is
                            // removed, and a death emitter is opened with the particle's last
                            // render position, velocity, color and size.
                            nextLayer.RemoveEmitter(i);
                            ref EmitterContext emitterContext = ref birthLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // A failed EmitProbability roll sets ElapsedTime to float.MinValue.
                            // Adding frame times of a few seconds cannot lift it above zero at
                            // that magnitude, so the timed-emission window check keeps rejecting
                            // this emitter, though its initial burst still runs.
                            emitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                            // The last particle fills slot i, and the --i makes the loop process
                            // it in this same pass.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        --i;
                        continue;
                    }
                    // update emitter.
                    ref EmitterContext emitter = ref nextLayer.EmitterContexts[i];
                    emitter.PrevPosition = emitter.Position;
                    emitter.Position = particles[i].RenderPosition;
                    emitter.Direction = particles[i].Direction;
                    emitter.Color.R = particles[i].ColorR;
                    emitter.Color.G = particles[i].ColorG;
                    emitter.Color.B = particles[i].ColorB;
                    emitter.Color.A = particles[i].ColorA;
                    emitter.Size.X = particles[i].RenderSizeX;
                }
                // emit initial particles of layer emitters.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitters = layer.EmitterContexts;
                // The cap is the smaller of the configured limit and the buffer capacity. The uint
                // cast turns a negative limit into a huge value, which the clamp then reduces to
                // Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (int i=0;i<layer.EmittersCount;i++)
                {
                    ref EmitterContext emitter = ref emitters[i];
                    // Each emitter's EmitParticleCount particles are created at its current
                    // position with delta 0 and are not aged. Whatever the cap blocks stays
                    // counted and is emitted in a later frame.
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        // The child emitter is added while the particle sits at index
                        // ParticlesCount, so nextLayer's contexts stay index-aligned with the
                        // particles.
                        ref EmitterContext nextEmitter = ref nextLayer.AddEmitter();
                        nextEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                        nextEmitter.PrevPosition = nextEmitter.Position;
                        nextEmitter.Direction = particles[layer.ParticlesCount].Direction;
                        nextEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                        nextEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                        nextEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                        nextEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                        nextEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        nextEmitter.EmitParticleCount = nextLayer.EmitterEnvironment.InitialParticleCount;
                        nextEmitter.EmitCount = 0.0f;
                        nextEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        nextEmitter.ElapsedTime = random.NextFloat() <= nextLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the number of seconds between particles: leftover time
                // builds up in EmitCount, and one particle is emitted per whole interval.
                float emissionRate=environment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitters[i];
                        float time = emitter.ElapsedTime+=timeInSeconds;
                        // Duration -1 means no end; otherwise an emitter stops once its own
                        // elapsed time passes Duration.
                        if (environment.Duration == -1 || time <= environment.Duration)
                        {
                            // The window check is skipped for the default full range of 0 to 1,
                            // unless the emitter failed its probability roll.
                            if (environment.StartEmitTimePercent!=0 || environment.EndEmitTimePercent!=1 || time < 0.0f)
                            {
                                float start = environment.StartEmitTimePercent * emitter.LifeTime;
                                float end = environment.EndEmitTimePercent * emitter.LifeTime;
                                // skip emitter that exceed emit range.
                                if(emitter.ElapsedTime<start || emitter.ElapsedTime>end) continue;
                            }
                            // With EmissionRate 0.05, EmitCount 0.02 and a 0.1 s frame, extraTime
                            // is 0.12. Particles are born with leftovers 0.07 and 0.02, that is,
                            // that many seconds before the frame's end, and 0.02 carries over.
                            float extraTime = emitter.EmitCount + timeInSeconds;
                            while (extraTime >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                extraTime -= emissionRate;
                                // delta is the leftover as a fraction of the frame: in that
                                // example 0.07 / 0.1 = 0.7, so the particle starts 70% of the way
                                // back toward the emitter's previous position.
                                InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], extraTime * deltaTimeInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The new particle is aged by its leftover time. If that time
                                // passes a keyframe, the particle moves on to its next keyframe as
                                // a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, extraTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                // An uncounted particle's slot is overwritten by the next
                                // emission.
                                if (kept)
                                {
                                    ref EmitterContext nextEmitter = ref nextLayer.AddEmitter();
                                    // PrevPosition takes the birth point from before the particle
                                    // is aged by extraTime, and Position the point after. The
                                    // child's interpolation therefore spans only this particle's
                                    // life.
                                    nextEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, extraTime);
                                    nextEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                                    nextEmitter.Direction = particles[layer.ParticlesCount].Direction;
                                    nextEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                                    nextEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                                    nextEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                                    nextEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                                    nextEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    nextEmitter.EmitParticleCount = nextLayer.EmitterEnvironment.InitialParticleCount;
                                    // Starts negative by the part of the frame before the
                                    // particle's birth, so adding one frame time gives exactly the
                                    // particle's age: 0.07 - 0.1 = -0.03, and -0.03 + 0.1 = 0.07.
                                    nextEmitter.EmitCount = extraTime - timeInSeconds;
                                    nextEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    nextEmitter.ElapsedTime = random.NextFloat() <= nextLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }
                            // When the particle cap stopped the loop, whole missed intervals are
                            // dropped rather than carried, so no backlog comes out later: 0.12 %
                            // 0.05 leaves 0.02.
                            if (extraTime >= emissionRate) extraTime %= emissionRate;
                            emitter.EmitCount = extraTime;
                        }
                    }
                }
            }
        }

        // update particle time. return true when particle has updated.
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames,float timeInSeconds)
        {
            particle->ElapsedTime+=timeInSeconds;
            // KeyFrameIndex points at the keyframe being approached. With LifeTime 2 and a target
            // StartTimePercent of 0.5, the particle stays in this segment until ElapsedTime
            // reaches 1.0.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Scales gravity and wind by the layer's scale once per update rather than once per
        /// particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Moves interpolated attributes at the per-second rates set by NextKeyFrame, then
        /// integrates motion, updating velocity before position so the new velocity moves the
        /// particle this step.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            // calc pramaters
            particle->ColorR+= particle->DeltaColorR * timeInSeconds;
            particle->ColorG+= particle->DeltaColorG * timeInSeconds;
            particle->ColorB+= particle->DeltaColorB * timeInSeconds;
            particle->ColorA+= particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            // calc physics.
            Vector2D acceleration=Vector2D.Zero;
            // Radial acceleration points along the particle's offset from its emit point, and
            // tangential acceleration at right angles to it. A particle exactly at its emit point
            // gets neither, because a zero offset has no direction.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D radialAccelerationDirection;

                // normalize
                Vector2D.Normalize(particle->Position,out radialAccelerationDirection);
                // (y, -x) is the radial direction rotated by a right angle, which makes it
                // perpendicular to the offset.
                Vector2D tangentialAccelerationDirection = new Vector2D(radialAccelerationDirection.Y, -radialAccelerationDirection.X);

                // calculate radial accel
                radialAccelerationDirection.X *= particle->RadialAccel;
                radialAccelerationDirection.Y *= particle->RadialAccel;

                // calculate tangential accel
                tangentialAccelerationDirection.X *= particle->TangentialAccel;
                tangentialAccelerationDirection.Y *= particle->TangentialAccel;

                // radial + tangential accelertion
                acceleration.X = radialAccelerationDirection.X + tangentialAccelerationDirection.X;
                acceleration.Y = radialAccelerationDirection.Y + tangentialAccelerationDirection.Y;
            }
            // apply gravity and environment
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            Vector2D environmentForce;
            // The magnetic pull grows linearly with distance from MagneticPoint, like a spring,
            // and is measured from the unblended point EmitPosition + Position.
            environmentForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            environmentForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(acceleration, environmentForce, out acceleration);
            // apply air resistance
            Vector2D resistanceForce;
            // Drag is proportional to velocity, so speed settles where drag balances the other
            // accelerations.
            resistanceForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistanceForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(acceleration, resistanceForce, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts the position directly rather than the velocity, so air resistance does
            // not reduce it and it stops the moment the wind is zero.
            particle->Position.X+=context->Wind.X * timeInSeconds;
            particle->Position.Y+=context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // blend position
            var blendAlpha=particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);
            // apply bezier curve
            var curvePercent=particle->ElapsedTime / particle->LifeTime;
            Vector2D curveOffset;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, curvePercent, out curveOffset);
            Vector2D.Add(particle->RenderPosition, curveOffset, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates that carry each
        /// flagged attribute linearly from its current value to a randomized target at the next
        /// keyframe's start time. Returns false, changing nothing, when the particle is on its last
        /// keyframe and cannot loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random,in Emitter emitter,KeyFrame2[] keyframes,Particle5750856* particle)
        {
            // loopback logic
            if (particle->KeyFrameIndex >= keyframes.Length- 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive lifetime. On
                // restart the time resets to 0 and the particle heads for keyframe 1 again.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, while the targets come from the one
            // being entered.
            ParticlesFlags flags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float timetoFrame, range, deviation;
            ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left until the next keyframe. With LifeTime 2, target
            // StartTimePercent 0.5 and ElapsedTime 0.2 it is 1 / 0.8 = 1.25, so ColorA going from
            // 1 to 0 gets a rate of -1.25 per second.
            timetoFrame = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            // color
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                deviation=1.0f - random.NextFloat() * 2.0f;
                range=nextKeyframe.Color.R;
                // An attribute whose flag is clear gets a zero rate and holds its value through
                // this segment.
                particle->DeltaColorR = ((range + nextKeyframe.ColorVariance.R * deviation) - particle->ColorR) * timetoFrame;
            }
            else particle->DeltaColorR = 0.0f;
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                deviation = 1.0f - random.NextFloat() * 2.0f;
                range = nextKeyframe.Color.G;
                particle->DeltaColorG = ((range + nextKeyframe.ColorVariance.G * deviation) - particle->ColorG) * timetoFrame;
            }
            else particle->DeltaColorG = 0.0f;
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                deviation = 1.0f - random.NextFloat() * 2.0f;
                range = nextKeyframe.Color.B;
                particle->DeltaColorB = ((range + nextKeyframe.ColorVariance.B * deviation) - particle->ColorB) * timetoFrame;
            }
            else particle->DeltaColorB = 0.0f;
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                deviation = 1.0f - random.NextFloat() * 2.0f;
                range = nextKeyframe.Color.A;
                particle->DeltaColorA = ((range + nextKeyframe.ColorVariance.A * deviation) - particle->ColorA) * timetoFrame;
            }
            else particle->DeltaColorA = 0.0f;
            // size
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                deviation = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * deviation) - particle->SizeX) * timetoFrame;
            }
            else particle->DeltaSizeX = 0.0f;
            // rotate
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                deviation = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = ((nextKeyframe.Rotate + nextKeyframe.RotateVariance * deviation) - particle->Rotate) * timetoFrame;
            }
            else particle->DeltaRotate = 0.0f;
            // One deviation is drawn in either case and reused by whichever frame rule applies
            // below.
            deviation=1.0f - random.NextFloat() * 2.0f;
            // frame
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed becomes the rate that reaches the target frame
                // at the next keyframe; without it, a fresh randomized emitter speed is drawn.
                particle->FrameSpeed = ((nextKeyframe.Frame + nextKeyframe.FrameVariance * deviation) - particle->Frame) * timetoFrame;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * deviation;
            }
            return true;
        }
    }
}
