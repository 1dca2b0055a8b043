/*
 * Updates a particle layer whose particles each drive an emitter in a linked birth layer, so the
 * birth layer spawns its particles from this layer's moving particles. Live particles are aged and
 * stepped as usual. After each step, the particle's position, velocity, color and size are copied
 * into the birth layer's emitter context at the same index. Each particle this layer adds gets a
 * new birth-layer context through AddEmitter, and each particle it removes in the stepping loop
 * has its context removed with RemoveEmitter at the same index. Emission combines bursts with
 * rate-based spawning, capped by ParticleLimit and Capacity.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1047775229 : LayerUpdater
    {
        /// <summary>
        /// Gives the byte stride of one Particle7585864 within the layer's raw particle buffer.
        /// </summary>
        public override unsafe int ParticleSize { get { return sizeof(Particle7585864); } }
        /// <summary>
        /// Sets up a new particle from the emitter settings and its source context. delta, from 0
        /// to 1, picks a point running from the context's current position (0) to its previous
        /// position (1).
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle7585864* particle, float delta)
        {
            float r;
            // Each r is 1 - 2n for a NextFloat draw n, so base + variance * r spreads both ways
            // around the base value.
            r = (1.0f - random.NextFloat() * 2.0f);
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D emitPosition = default;
            // Computes the interpolated spawn point; e.g. Position (4,4), PrevPosition (0,0) and
            // delta 0.5 give (2,2).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPosition);
            Vector2D.Multiply(in emitPosition, delta, out emitPosition);
            Vector2D.Add(in emitterContext.Position, in emitPosition, out particle->EmitPosition);
            // The local spawn offset comes from the shape function, is jittered by
            // PositionVariance, and is then shifted from origin to EmitterPosition.
            emitter.Function.Function(random, emitter, out Vector2D sourcePosition);
            r = random.NextFloat();
            sourcePosition.X += (r * 2.0f - 1.0f) * emitter.PositionVariance.X;
            sourcePosition.X += emitter.EmitterPosition.X - origin.X;
            r = random.NextFloat();
            sourcePosition.Y += (r * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            sourcePosition.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the linear 2x2 part of transform is applied, so Position stays relative to
            // EmitPosition and carries no translation.
            particle->Position.X = transform.A * sourcePosition.X + transform.B * sourcePosition.Y;
            particle->Position.Y = transform.C * sourcePosition.X + transform.D * sourcePosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            r = 1.0f - random.NextFloat() * 2.0f;
            float cos, sin;
            // The unit vector of the degree angle goes through the same transform, is scaled by
            // the random speed, and then gains SpeedInheritance of the context's velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out cos, out sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            r = (1.0f - random.NextFloat() * 2.0f);
            float speed = emitter.Speed + emitter.SpeedVariance * r;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // Each channel mixes keyframe 0 with the context value by its inheritance factor
            // before variance is added. Inheritance 0 ignores the context, and inheritance 1 uses
            // only the context value.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * r;
            particle->RenderSizeX = particle->SizeX;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * r;
            particle->RenderSizeY = particle->SizeY;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * r;
            r = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
        }
        /// <summary>
        /// frameTime arrives in milliseconds and is converted to seconds. inverseUpdateTime maps
        /// leftover emission time onto InitParticle's delta.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            float updateTime = frameTime * 0.001f;
            float inverseUpdateTime = 1.0f / updateTime;
            // Pinning keeps the particle pointer valid while the packed slots 0..ParticlesCount-1
            // are read and written.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)particlesPtr;
                // The birth layer's EmitterContexts are indexed like this layer's particles. The
                // code below adds and removes contexts at the same points where it adds and
                // removes particles.
                Layer birthLayer = layer.BirthLayer;
                Emitter description = layer.Emitter;
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // The particle is still within its current keyframe interval, so it only
                    // advances.
                    if (ProcessLifeTime(&particles[i], description.KeyFrames, updateTime))
                        StepParticle(description, &particles[i], updateTime);
                    else
                    {
                        if (!NextKeyFrame(random, description, &particles[i]))
                        {
                            // The dead particle's birth-layer context is removed at index i, the
                            // same slot from which the particle is removed by moving the last
                            // particle into it.
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The i-- below re-runs ProcessLifeTime on this slot, so the time it
                            // just added is subtracted here to avoid counting it twice.
                            particles[i].ElapsedTime -= updateTime;
                        }
                        i--;
                        // continue skips the context copy. The slot is revisited after i-- and
                        // copied once it has been stepped.
                        continue;
                    }
                    // After a normal step, the paired birth context follows the particle.
                    // PrevPosition keeps last frame's position so the birth layer can interpolate
                    // spawn points across this frame, and the direction, color and size feed its
                    // inheritance factors.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].SizeX;
                    emitterContext.Size.Y = particles[i].SizeY;
                }
                var emitterContexts = layer.EmitterContexts;
                // ParticleLimit is clamped to Capacity so that new slots stay inside the buffer.
                uint particleLimit = (uint)description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Burst emission drains EmitParticleCount with delta 0, and each new particle
                    // immediately gets its own birth context.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, description, origin: origin, transform: transform, particle: &particles[layer.ParticlesCount],
                            emitterContext: ref emitterContext, delta: 0.0f);
                        // The result is ignored, so a burst particle is kept even without a
                        // following keyframe.
                        NextKeyFrame(random, description, particle: &particles[layer.ParticlesCount]);
                        // The new context starts at the particle's render position with
                        // PrevPosition equal to it, so the birth layer has no span to interpolate
                        // along until the particle moves. EmitParticleCount takes the birth
                        // emitter's InitialParticleCount so the child gets its own burst. LifeTime
                        // copies the particle's, so the child's emission window scales with the
                        // particle's life.
                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;
                        birthEmitterContext.Size.Y = particles[layer.ParticlesCount].SizeY;
                        birthEmitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0.0f;
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // EmitProbability decides whether the child can emit at a rate. A draw at
                        // or below it starts ElapsedTime at 0; otherwise ElapsedTime starts at
                        // float.MinValue, and adding frame times in float leaves it there, below
                        // any emission window measured from zero. The burst count set above does
                        // not depend on this draw.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }                
                // EmissionRate is seconds per particle, and a non-positive value disables
                // rate-based emission.
                float emissionRate = description.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        emitterContext.ElapsedTime += updateTime;
                        // Duration -1 means no time limit. Emission also needs ElapsedTime to lie
                        // within the start and end percentages of the context's LifeTime.
                        if (description.Duration != -1 && emitterContext.ElapsedTime > description.Duration)
                            continue;
                        var emitStart = description.StartEmitTimePercent * emitterContext.LifeTime;
                        var emitEnd = description.EndEmitTimePercent * emitterContext.LifeTime;
                        if (emitterContext.ElapsedTime < emitStart || emitterContext.ElapsedTime >= emitEnd)
                            continue;
                        // EmitCount holds leftover seconds. For example, rate 0.1, leftover 0.03
                        // and update 0.08 give 0.11, which emits one particle aged 0.01 and
                        // carries 0.01 forward.
                        var elapsedTime = emitterContext.EmitCount + updateTime;
                        while (elapsedTime >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            elapsedTime -= emissionRate;
                            InitParticle(random, description, origin: origin, transform: transform, particle: &particles[layer.ParticlesCount],
                                emitterContext: ref emitterContext, delta: elapsedTime * inverseUpdateTime);
                            NextKeyFrame(random, description, particle: &particles[layer.ParticlesCount]);
                            // A particle already past its first keyframe boundary is dropped by
                            // not advancing the count. No birth context is added for it, so the
                            // number of contexts added still matches the number of particles
                            // added.
                            if (ProcessLifeTime(&particles[layer.ParticlesCount], description.KeyFrames, elapsedTime))
                            {
                                ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                                // PrevPosition is taken before StepParticle and Position after it,
                                // so the child interpolates along this particle's first partial
                                // step.
                                birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(description, &particles[layer.ParticlesCount], elapsedTime);
                                birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                birthEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;
                                birthEmitterContext.Size.Y = particles[layer.ParticlesCount].SizeY;
                                birthEmitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                                // Setting EmitCount to elapsedTime - updateTime makes it equal the
                                // particle's true age if the birth layer then adds the same
                                // updateTime. For example, age 0.01 and update 0.05 give -0.04,
                                // which becomes 0.01.
                                birthEmitterContext.EmitCount = elapsedTime - updateTime;
                                birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;
                                layer.ParticlesCount++;
                            }
                        }
                        // If the limit stopped emission, the leftover time is reduced modulo the
                        // rate so it does not pile up while the layer is full.
                        if (elapsedTime >= emissionRate)
                            elapsedTime %= emissionRate;
                        emitterContext.EmitCount = elapsedTime;
                    }
                }
            }
        }
        /// <summary>
        /// Ages the particle and returns true while its age is below the start of keyframe
        /// KeyFrameIndex, the keyframe being approached. For example, 0.25 of a LifeTime of 4 puts
        /// the boundary at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }
        /// <summary>
        /// Performs one Euler step. Linear color, size and frame rates come from NextKeyFrame,
        /// forces feed into Direction, and then Direction and wind move Position. RenderPosition is
        /// recomputed at the end, and Update copies it into the birth context.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle7585864* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D force = Vector2D.Zero;
            // The offset from EmitPosition gives the radial and tangential directions. A zero
            // offset has no direction and gets no radial or tangential force.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D normalized = default, radial, tangential;
                Vector2D.Normalize(in particle->Position, out normalized);
                tangential = new Vector2D { X = normalized.Y, Y = -normalized.X };
                radial.X = normalized.X * particle->RadialAccel;
                radial.Y = normalized.Y * particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                force.X = radial.X + tangential.X;
                force.Y = radial.Y + tangential.Y;
            }
            force.X += description.Gravity.X;
            force.Y += description.Gravity.Y;
            Vector2D distance;
            // The magnetic force is proportional to the vector from the particle's absolute
            // position to MagneticPoint.
            distance.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            distance.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in force, in distance, out force);
            Vector2D frictional;
            // Drag acts opposite to the velocity, scaled by AirResistance.
            frictional.X = -particle->Direction.X * description.AirResistance;
            frictional.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in force, in frictional, out force);
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            // Viscosity is applied per whole millisecond, truncated; e.g. 0.016 s gives exponent
            // 16.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts Position without entering the velocity.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The weight toward BlendPosition grows with the age fraction times
            // BlendAlphaMultiplier, and it resets when a loopback zeroes ElapsedTime.
            float renderValue = (particle->ElapsedTime / particle->LifeTime) * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, renderValue, out particle->RenderPosition);
        }
        /// <summary>
        /// Enters the next keyframe interval and sets per-second rates that bring the flagged
        /// channels to the next keyframe's value plus variance at its start time. False means no
        /// interval follows: the last keyframe without Loopback, fewer than two keyframes, or a
        /// non-positive LifeTime. In the stepping loop, Update then removes the particle and its
        /// birth context.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7585864* particle)
        {
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;
                // Loopback resumes from keyframe 0 with age 0, using the current channel values as
                // the new start values.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref KeyFrame2 keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The departing keyframe's flags pick which channels are interpolated; the others get
            // a zero rate.
            ParticlesFlags updateFlags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float invIntervalTime, r;
            ref KeyFrame2 nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // This is 1 divided by the seconds remaining to the next boundary. For example, a
            // boundary at 1.5 s and an age of 0.5 s give 1.0, so SizeX going from 10 to 20 changes
            // by 10 per second.
            invIntervalTime = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                float end = nextKeyFrame.Color.R;
                particle->DeltaColorR = (end + nextKeyFrame.ColorVariance.R * r - particle->ColorR) * invIntervalTime;
            }
            else
                particle->DeltaColorR = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                float end = nextKeyFrame.Color.G;
                particle->DeltaColorG = (end + nextKeyFrame.ColorVariance.G * r - particle->ColorG) * invIntervalTime;
            }
            else
                particle->DeltaColorG = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                float end = nextKeyFrame.Color.B;
                particle->DeltaColorB = (end + nextKeyFrame.ColorVariance.B * r - particle->ColorB) * invIntervalTime;
            }
            else
                particle->DeltaColorB = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                float end = nextKeyFrame.Color.A;
                particle->DeltaColorA = (end + nextKeyFrame.ColorVariance.A * r - particle->ColorA) * invIntervalTime;
            }
            else
                particle->DeltaColorA = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * r - particle->SizeX) * invIntervalTime;
            }
            else
                particle->DeltaSizeX = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                r = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * r - particle->SizeY) * invIntervalTime;
            }
            else
                particle->DeltaSizeY = 0.0f;
            // This value is drawn regardless of the Frame flag. Without the flag, FrameSpeed gets
            // a new random emitter rate rather than one aimed at the next keyframe's frame.
            r = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * r - particle->Frame) * invIntervalTime;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
            return true;
        }
    }
}
