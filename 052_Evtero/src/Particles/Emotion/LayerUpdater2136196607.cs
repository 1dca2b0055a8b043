/*
 * Advances one layer of a 2D particle system each frame and spawns its new particles, keeping them
 * as raw Particle5488712 records in the layer's byte buffer. Update ages each particle with
 * ProcessLifeTime and steps it with StepParticle while it stays before its target key frame.
 * NextKeyFrame sets per-second color, size and frame rates toward the next key frame, or ends the
 * particle. Each live particle is paired with the emitter context at the same index in the birth
 * layer, and an ending particle hands a context to the death layer, so other layers can emit from
 * particle positions. New particles come from emitter contexts in a burst pass and then a
 * fixed-interval rate pass, both through InitParticle and capped by the particle limit and the
 * buffer capacity.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using Evtero;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2136196607 : LayerUpdater
    {
        /// <summary>
        /// Reports the byte size of one Particle5488712, the stride at which Update reinterprets
        /// layer.ParticlesData as a particle array.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get => sizeof(Particle5488712);
        }

        /// <summary>
        /// Fills a new particle from the emitter settings, the emitter context it is born from and
        /// key frame 0. delta picks the spawn point on the context's path this frame: 0 is its
        /// current Position and 1 its PrevPosition, so rate-emitted particles spread along the
        /// motion. Key-frame rates are left unset; every caller follows this with NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D velocity;
            ref readonly Emitter emitter = ref layer.Emitter;
            // 1 - 2r turns a draw r in 0..1 into a signed factor in -1..1 that spreads a value by
            // its variance; e.g. LifeTime 2 with variance 0.5 gives 1.5 to 2.5.
            float randR = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randR;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            // emit at emitter position
            Vector2D step = default;
            // step is (PrevPosition - Position) * delta; with Position (10, 0), PrevPosition (0,
            // 0) and delta 0.25 it is (-2.5, 0), so EmitPosition is (7.5, 0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out step);
            Vector2D.Multiply(in step, delta, out step);
            Vector2D.Add(in emitterContext.Position, in step, out particle->EmitPosition);
            // emit by emitter function
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out velocity);
            // The emitter function's offset is jittered by up to PositionVariance on each axis and
            // shifted by the emitter's position relative to origin, before the layer transform is
            // applied.
            float randX = random.NextFloat();
            velocity.X += (randX * 2f - 1f) * emitter.PositionVariance.X;
            velocity.X += emitter.EmitterPosition.X - origin.X;
            float randY = random.NextFloat();
            velocity.Y += (randY * 2f - 1f) * emitter.PositionVariance.Y;
            velocity.Y += emitter.EmitterPosition.Y - origin.Y;
            // correct particle position by layer transform
            particle->Position.X = transform.A * velocity.X + transform.B * velocity.Y;
            particle->Position.Y = transform.C * velocity.X + transform.D * velocity.Y;
            // render position is emit position plus the position relative to it
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The angle is in degrees and spread by AngleVariance. Its unit vector goes through
            // the same transform, so launch directions rotate with the layer.
            float angle = emitter.Angle + emitter.AngleVariance * (randR = 1f - random.NextFloat() * 2f);
            MathHelper.CosSin(MathHelper.ToRadians(angle), out float cosAngle, out float sinAngle);
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;
            // Direction holds the velocity: the transformed unit vector times a speed spread by
            // SpeedVariance.
            float speed = emitter.Speed + emitter.SpeedVariance * (randR = 1f - random.NextFloat() * 2f);
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * (randR = 1f - random.NextFloat() * 2f);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * (randR = 1f - random.NextFloat() * 2f);
            // inherit speed from emitter speed / render speed, if emitter isn't a 'render-emitter', the emitter
            // speed will be zero that means particles can't inherit from emitter's speed/direction
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // variance and inherit color from emitter, default is no emitter color by color inheritance = 0
            float nRandom = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * nRandom;
            nRandom = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * nRandom;
            nRandom = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * nRandom;
            nRandom = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * nRandom;
            nRandom = 1f - random.NextFloat() * 2f;
            // Size uses the same blend with SizeInheritance. RenderSizeX starts equal to SizeX and
            // is later offset by turbulence in StepParticle.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * nRandom;
            particle->RenderSizeX = particle->SizeX;
            nRandom = 1f - random.NextFloat() * 2f;
            // Frame and FrameSpeed get separate draws; NextKeyFrame then replaces FrameSpeed.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * nRandom;
            nRandom = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * nRandom;
        }

        /// <summary>
        /// Runs one frame in order: age and step the existing particles, then burst emission, then
        /// rate emission. New particles are appended after the first loop, so they are aged only by
        /// their own leftover time and not by a full step.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001 into timeInSeconds. Its inverse turns a leftover time
            // into the delta fraction that InitParticle expects.
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1 / timeInSeconds;
            // The layer's running time drives the turbulence evolution through the physics
            // context.
            layer.ElapsedTime += timeInSeconds;
            // The buffer stays pinned for the whole update because particle pointers are used
            // across all passes.
            fixed (byte* particlesDataPtr = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)particlesDataPtr;
                // Particle i is paired with BirthLayer's emitter context i, which the first loop
                // keeps in step with it. A particle that ends hands a new context to DeathLayer.
                Layer currentEmitterLayer = layer.BirthLayer;
                Layer nextEmitterLayer = layer.DeathLayer;
                // Gravity and wind are scaled once per update into this stack context, and every
                // StepParticle call below uses them.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);
                // first step is step each particle's physics, and update render emitter's position
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime ages the particle, which is stepped only while it is still
                    // before the start of its target key frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // When the key frame is reached, NextKeyFrame either retargets the
                        // particle or returns false to end it.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // An ending particle spawns a death-layer context that carries its
                            // last render position, velocity, color, size and lifetime, with a
                            // burst of the death layer's InitialParticleCount.
                            currentEmitterLayer.RemoveEmitter(i);
                            ref EmitterContext deathEmitter = ref nextEmitterLayer.AddEmitter();
                            deathEmitter.Position = particles[i].RenderPosition;
                            deathEmitter.PrevPosition = deathEmitter.Position;
                            deathEmitter.Direction = particles[i].Direction;
                            deathEmitter.Color.R = particles[i].ColorR;
                            deathEmitter.Color.G = particles[i].ColorG;
                            deathEmitter.Color.B = particles[i].ColorB;
                            deathEmitter.Color.A = particles[i].ColorA;
                            deathEmitter.Size.X = particles[i].RenderSizeX;
                            deathEmitter.EmitParticleCount = nextEmitterLayer.EmitterEnvironment.InitialParticleCount;
                            deathEmitter.EmitCount = 0;
                            deathEmitter.LifeTime = particles[i].LifeTime;
                            // float.MinValue keeps the context's ElapsedTime negative after frame
                            // times are added, so a context whose roll exceeds EmitProbability
                            // never emits at a rate.
                            deathEmitter.ElapsedTime = random.NextFloat() <= nextEmitterLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                            // Swap-remove: the last particle moves into slot i and the count
                            // drops, so i-- below processes the moved particle. If i was the last
                            // slot, the copy is onto itself and the loop ends.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The retargeted particle goes through ProcessLifeTime again, which
                            // adds timeInSeconds once more. Subtracting it first keeps its age
                            // unchanged, so it is only checked against the new key frame's start
                            // and retargeted again if it is already past it.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // process the particle at this index again
                        i--;
                        continue;
                    }
                    // PrevPosition keeps last frame's position, so particles born from this
                    // context in other layers can be spread along its path.
                    ref EmitterContext emitter = ref currentEmitterLayer.EmitterContexts[i];
                    emitter.PrevPosition = emitter.Position;
                    emitter.Position = particles[i].RenderPosition;
                    emitter.Direction = particles[i].Direction;
                    // update render emitter color since it's emitter may be a render emitter(color effect)
                    emitter.Color.R = particles[i].ColorR;
                    emitter.Color.G = particles[i].ColorG;
                    emitter.Color.B = particles[i].ColorB;
                    emitter.Color.A = particles[i].ColorA;
                    // update render emitter size since it's emitter may be a render emitter(size effect)
                    emitter.Size.X = particles[i].RenderSizeX;
                }
                // second step update emitters attribute
                EmitterContext[] emitterContexts;
                // Prepare is called once, before any Emit call in the emission passes below.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of ParticleLimit and Capacity. Capacity is the number of
                // records ParticlesData holds, so the write index ParticlesCount stays below it.
                uint maximum = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maximum > layer.Capacity)
                {
                    maximum = (uint)layer.Capacity;
                }
                // Burst pass: each context emits up to its EmitParticleCount at its current
                // position (delta 0). If the cap stops it, the rest stays counted for a later
                // frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitterContexts[i];
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < maximum)
                    {
                        InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0);
                        // NextKeyFrame moves the new particle from key frame 0 toward key frame 1
                        // and sets its color, size and frame rates.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        // Each new particle gets its paired context in BirthLayer, at the same
                        // index as in the first loop.
                        ref EmitterContext nextEmitter = ref currentEmitterLayer.AddEmitter();
                        nextEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                        nextEmitter.PrevPosition = nextEmitter.Position;
                        nextEmitter.Direction = particles[layer.ParticlesCount].Direction;
                        nextEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                        nextEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                        nextEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                        nextEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                        nextEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        nextEmitter.EmitParticleCount = currentEmitterLayer.EmitterEnvironment.InitialParticleCount;
                        nextEmitter.EmitCount = 0;
                        nextEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        nextEmitter.ElapsedTime = random.NextFloat() <= currentEmitterLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // Rate pass: EmissionRate is the time between particles. Each context accumulates
                // time in EmitCount and emits one particle for each whole interval.
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitterContexts[i];
                        ref float elapsedTime = ref emitter.ElapsedTime;
                        float nextElapsedTime = elapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (nextElapsedTime < 0) continue;
                        // A Duration of -1 lets a context emit for as long as it exists. Otherwise
                        // it stops once its age passes Duration.
                        if (emitterEnvironment.Duration == -1 || nextElapsedTime <= emitterEnvironment.Duration)
                        {
                            float remainingTime;
                            // The emit window is checked only when it differs from 0..1; e.g. 0.2
                            // to 0.5 with LifeTime 2 allows emission only while the context's age
                            // is between 0.4 and 1.0.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitter.LifeTime;
                                if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }
                            // Example: EmitCount 0.01 plus a 0.016 frame at rate 0.01 gives 0.026.
                            // Two particles are made, with leftover ages 0.016 and 0.006 and delta
                            // 1 and 0.375, and 0.006 is carried.
                            remainingTime = emitter.EmitCount + timeInSeconds;
                            while (remainingTime >= emissionRate && layer.ParticlesCount < maximum)
                            {
                                remainingTime -= emissionRate;
                                InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], remainingTime * invTimeInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, remainingTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext nextEmitter = ref currentEmitterLayer.AddEmitter();
                                    nextEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    // PrevPosition is taken before the partial step and Position
                                    // after it, so the child context sees the particle's motion
                                    // over its leftover age.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], remainingTime);
                                    nextEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                                    nextEmitter.Direction = particles[layer.ParticlesCount].Direction;
                                    nextEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                                    nextEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                                    nextEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                                    nextEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                                    nextEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    nextEmitter.EmitParticleCount = currentEmitterLayer.EmitterEnvironment.InitialParticleCount;
                                    // The child's accumulator starts at remainingTime -
                                    // timeInSeconds, so once a frame's time is added it equals the
                                    // particle's age, remainingTime.
                                    nextEmitter.EmitCount = remainingTime - timeInSeconds;
                                    nextEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    nextEmitter.ElapsedTime = random.NextFloat() <= currentEmitterLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }
                            // If the cap ended the loop early, whole intervals are dropped so the
                            // backlog is not emitted at once later; e.g. 0.035 at rate 0.01 keeps
                            // 0.005.
                            if (remainingTime >= emissionRate)
                            {
                                remainingTime %= emissionRate;
                            }
                            emitter.EmitCount = remainingTime;
                        }
                    }
                }
            }
        }

        // return true if the particle is still within its current key frame
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Key frame times are fractions of the particle's own LifeTime; e.g. a target
            // StartTimePercent of 0.5 with LifeTime 4 keeps this true until ElapsedTime reaches 2.
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scaling into the per-update context lets StepParticle use scaled forces without changing
        /// the shared PhysicsEnvironment.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // scale gravity and wind
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Color, size and frame move by their per-second rates. Velocity is updated from the
        /// summed acceleration and then moves Position, and RenderPosition is rebuilt from
        /// EmitPosition plus Position before the render-only offsets are added. Those offsets
        /// (blend, bezier, turbulence) never reach Position, so they do not build up across steps.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            // step color variance
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            // step size variance
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // step render size variance
            particle->RenderSizeX = particle->SizeX;
            // step frame variance
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            // step physics and set render position
            Vector2D accel = Vector2D.Zero;
            // Radial and tangential acceleration need a direction from the emit point, so they are
            // skipped when Position is zero and cannot be normalized.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D radial);
                // (y, -x) is the radial unit vector turned a quarter turn, so tangential
                // acceleration swings the particle around its emit point.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;
            Vector2D magneticPower;
            // The pull toward MagneticPoint grows with the distance from the particle's world
            // position, EmitPosition plus Position.
            magneticPower.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticPower.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in magneticPower, out accel);
            Vector2D airResistance;
            // Air resistance opposes the velocity in proportion to it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in airResistance, out accel);
            // Velocity is updated first and the new velocity moves the position. Wind is added to
            // the position directly, so it shifts the particle without changing its velocity.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            // update render position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // apply mix effect (BETA/EXP)
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);
            // update render position by cubic bezier curve
            float ratio = particle->ElapsedTime / particle->LifeTime;
            Vector2D cbPosition = default;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, ratio, out cbPosition);
            Vector2D.Add(in particle->RenderPosition, in cbPosition, out particle->RenderPosition);
            // experimental
            int xEvo = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int yEvo = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            xEvo = xEvo >= 0 ? xEvo : -xEvo;
            yEvo = yEvo >= 0 ? yEvo : -yEvo;
            // With Width 100, xEvo 250 gives repeat 2 and offset 50, which is kept. xEvo 130 gives
            // repeat 1 and offset 30, which the odd repeat mirrors to 69.
            int xRepeatTimes = xEvo / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yRepeatTimes = yEvo / physicsEnvironment.TurbulenceMapImageSize.Height;
            int xPixelOffset = xEvo - xRepeatTimes * physicsEnvironment.TurbulenceMapImageSize.Width;
            int yPixelOffset = yEvo - yRepeatTimes * physicsEnvironment.TurbulenceMapImageSize.Height;
            // For an odd repeat count, offset + (size - 1 - 2 * offset) equals size - 1 - offset,
            // the mirrored pixel. For an even count the product is zero, so neighbouring tiles
            // meet without a seam.
            xPixelOffset = xPixelOffset + ((physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xPixelOffset << 1)) * (xRepeatTimes & 1));
            yPixelOffset = yPixelOffset + ((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yPixelOffset << 1)) * (yRepeatTimes & 1));
            // Turbulence strength ramps from zero to full over TurbulenceFadeInTime of the
            // particle's age.
            float fadeInRatio = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeInRatio > 1)
            {
                fadeInRatio = 1;
            }
            // The map is read as one byte per pixel, with rows Width bytes long.
            byte* turbulencePixels = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulence;
            // X is sampled at row yPixelOffset and Y at the vertically mirrored row, both in the
            // same column.
            turbulence.X = (turbulencePixels + xPixelOffset)[yPixelOffset * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulence.Y = (turbulencePixels + xPixelOffset)[(physicsEnvironment.TurbulenceMapImageSize.Height -1 - yPixelOffset) * physicsEnvironment.TurbulenceMapImageSize.Width];
            Vector2D.Multiply(turbulence, 0.007843138f, out turbulence); // 2 / 255
            // After the 2 / 255 scale, subtracting 1 maps a byte 0..255 onto -1..1.
            Vector2D.Subtract(turbulence, 1, out turbulence);
            Vector2D temp;
            Vector2D.Multiply(turbulence, physicsEnvironment.TurbulenceAffectPosition * fadeInRatio, out temp);
            Vector2D.Add(particle->RenderPosition, in temp, out particle->RenderPosition);
            float affectSize = physicsEnvironment.TurbulenceAffectSize * fadeInRatio;
            // Only the X turbulence sample changes the size, and negative results are clamped to
            // 0.
            particle->RenderSizeX = particle->RenderSizeX + (turbulence.X * affectSize);
            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }
        }

        // return true if next frame exist, otherwise return false by avoid being overstepped (keyFrame.Length - 1th is last key frame)
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // On the last key frame a particle either expires or, with Loopback, restarts its key
            // frames and its age from zero. A particle with no lifetime expires even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                // Restarting at index 0 makes the code below target key frame 1 again, from age
                // zero.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            // The update flags come from the key frame being left, while the target values come
            // from the key frame being entered.
            ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = current.UpdateFlags;
            particle->KeyFrameIndex++;
            float nRandom;
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // inverseTime is one over the time left until the target key frame starts, so each
            // rate reaches its target exactly then; e.g. start 0.5, LifeTime 4 and elapsed 1.2
            // give 1.25, and a color going from 0.2 to 1.0 changes by 1.0 per second.
            float inverseTime = 1 / (currentKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            // target color value = source(R, G, B, A) + nRandom * color-variance(R, G, B, A), where nRandom's
            // formula is 'random * 2 - 1', reached by the start time of the next key frame
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                nRandom = 1 - random.NextFloat() * 2;
                float sourceColorR = currentKeyFrame.Color.R;
                particle->DeltaColorR = (sourceColorR + currentKeyFrame.ColorVariance.R * nRandom - particle->ColorR) * inverseTime;
            }
            else
            {
                // A channel without its flag gets a zero rate and holds its value until the next
                // key frame.
                particle->DeltaColorR = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                nRandom = 1 - random.NextFloat() * 2;
                float sourceColorG = currentKeyFrame.Color.G;
                particle->DeltaColorG = (sourceColorG + currentKeyFrame.ColorVariance.G * nRandom - particle->ColorG) * inverseTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                nRandom = 1 - random.NextFloat() * 2;
                float sourceColorB = currentKeyFrame.Color.B;
                particle->DeltaColorB = (sourceColorB + currentKeyFrame.ColorVariance.B * nRandom - particle->ColorB) * inverseTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                nRandom = 1 - random.NextFloat() * 2;
                float sourceColorA = currentKeyFrame.Color.A;
                particle->DeltaColorA = (sourceColorA + currentKeyFrame.ColorVariance.A * nRandom - particle->ColorA) * inverseTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                nRandom = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (currentKeyFrame.Size.X + currentKeyFrame.SizeVariance.X * nRandom - particle->SizeX) * inverseTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            // One draw serves both branches: with the Frame flag the frame is driven to the
            // target's frame, otherwise FrameSpeed is drawn again from the emitter.
            nRandom = 1 - random.NextFloat() * 2;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (currentKeyFrame.Frame + currentKeyFrame.FrameVariance * nRandom - particle->Frame) * inverseTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * nRandom;
            }
            return true;
        }
    }
}
