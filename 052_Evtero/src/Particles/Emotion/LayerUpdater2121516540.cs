/*
 * Advances one particle layer per frame over a byte buffer viewed as particle structs, then spawns
 * new particles from each emitter context. Update first ages each live particle: one still short
 * of its target keyframe is stepped through physics, while one that reached it either moves to the
 * next keyframe or is removed by swapping in the last particle. Spawning then runs in two passes,
 * pending bursts first and then rate-based emission from accumulated time, both capped by the
 * layer's particle limit and capacity. NextKeyFrame sets per-second change rates that StepParticle
 * applies, so a particle moves linearly from one keyframe value to the next.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater2121516540 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle, the size of the struct that Update lays over ParticlesData.
        /// </summary>
        public override int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, the first keyframe and the emitter
        /// context; delta picks where along the emitter's last move the particle is born, with 0 at
        /// the current position and 1 at the previous one.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle7585864* particle, float delta)
        {
            float randomValue;
            Vector2D noiseValue;
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;
            // Maps a draw r to 1 - 2r, so r = 0.25 gives 0.5 and the lifetime variance is added at
            // half strength; every "randomValue" below is built the same way.
            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            //emit position
            Vector2D difference;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so Position (10,0),
            // PrevPosition (0,0) and delta 0.25 give (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position,out difference);
            Vector2D.Multiply(in difference, delta, out difference);
            Vector2D.Add(in emitterContext.Position, in difference, out particle->EmitPosition);
            // The emitter shape supplies the local offset; jitter and the emitter's offset from
            // origin are added before the transform is applied.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            noiseValue.X = random.NextFloat();
            position.X += (noiseValue.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            noiseValue.Y = random.NextFloat();
            position.Y += (noiseValue.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform (A,B / C,D) is applied, and only to the offset,
            // so EmitPosition stays untransformed and RenderPosition is their sum.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //emit direction
            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            // The angle is in degrees, and the unit direction is rotated by the same 2x2 transform
            // as the position before being scaled by speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomValue), out float cosAngle, out float sinAngle);
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;
            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            float speed = emitter.Speed + emitter.SpeedVariance * randomValue;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            //emit radial acceleration
            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomValue;

            //emit tangential acceleration
            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomValue;

            //inherit speed
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;


            //emit color
            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends the first keyframe color with the context color, then adds variance:
            // inheritance 0.25, keyframe R 1.0 and context R 0.2 give 0.75 + 0.05 = 0.8 before the
            // random term.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.R * randomValue;

            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.G * randomValue;

            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.B * randomValue;

            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance + layer.KeyFrames[0].ColorVariance.A * randomValue;

            //emit scale
            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance + layer.KeyFrames[0].SizeVariance.X * randomValue;
            // RenderSize mirrors Size; StepParticle keeps the two in step after each size change.
            particle->RenderSizeX = particle->SizeX;

            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance + layer.KeyFrames[0].SizeVariance.Y * randomValue;
            particle->RenderSizeY = particle->SizeY;

            //emit frame
            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            // Starting frame and frame speed are only the initial values; NextKeyFrame, called
            // right after this, may replace FrameSpeed.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomValue;

            //emit frame speed
            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
        }

        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 16 becomes 0.016 s; rdeltaTimeInSeconds turns a
            // leftover time into a fraction of the frame for InitParticle.
            float deltaTimeInSeconds = frameTime * 0.001f;
            float rdeltaTimeInSeconds = 1.0f / deltaTimeInSeconds;
            // The layer clock accumulates across frames and is passed to the physics context.
            layer.ElapsedTime += deltaTimeInSeconds;

            // ParticlesData is pinned only for this block, so the particles pointer and the
            // stackalloc context below are valid only inside it.
            fixed (byte* particlesBytes = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)particlesBytes;

                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are scaled per axis once per frame, not once per particle.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {

                    // ProcessLifeTime adds this frame's time and reports whether the particle is
                    // still short of its target keyframe.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTimeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], deltaTimeInSeconds);
                    }
                    else
                    {
                        // A false result means the particle is finished; the last live particle is
                        // copied into slot i and the count shrinks, so order is not kept.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's time so the repeat pass through ProcessLifeTime
                            // adds it back once, testing the same age against the new target
                            // keyframe.
                            particles[i].ElapsedTime -= deltaTimeInSeconds;
                        }
                        // Revisits slot i, which now holds either the swapped-in particle or the
                        // same particle aimed at its next keyframe; a particle crossing several
                        // keyframes in one frame advances through all of them.
                        i--;
                    }
                }

                //spawn new particles
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The configured limit is clamped to the buffer capacity so writes at
                // ParticlesCount stay inside ParticlesData.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext context = ref emitterContexts[i];
                    // Burst particles are born at the context's current position (delta 0) and get
                    // no lifetime or physics step this frame; whatever is left in
                    // EmitParticleCount after the limit is hit waits for a later frame.
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref context, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        context.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext context = ref emitterContexts[i];

                        float emitterElapsedTime = context.ElapsedTime += deltaTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0) continue;
                        // A Duration of -1 means the context emits without a time limit.
                        if (environment.Duration == -1.0f || emitterElapsedTime <= environment.Duration)
                        {
                            // The window test is skipped for the default 0..1 range; otherwise it
                            // uses the context's own LifeTime, e.g. 0.2 to 0.8 of a 5 s life emits
                            // only between 1 s and 4 s.
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTimeInSeconds = environment.StartEmitTimePercent * context.LifeTime;
                                float endEmitTimeInSeconds = environment.EndEmitTimePercent * context.LifeTime;
                                if (context.ElapsedTime < startEmitTimeInSeconds || context.ElapsedTime > endEmitTimeInSeconds)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries leftover time between frames: rate 0.01, leftover
                            // 0.004 and delta 0.016 give 0.02, so two particles spawn.
                            float frameTimeInTemp = context.EmitCount + deltaTimeInSeconds;
                            while (frameTimeInTemp >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                frameTimeInTemp -= emissionRate;
                                // In the example above, the first particle gets leftover 0.01, so
                                // factor 0.625 places it toward the previous position and it is
                                // aged 0.01 s; the second gets 0, so it sits at the current
                                // position and is not aged.
                                InitParticle(random, layer, ref context, in origin, in transform, &particles[layer.ParticlesCount], frameTimeInTemp * rdeltaTimeInSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                //process life for new particle too
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, frameTimeInTemp);
                                // If the leftover time already carries the new particle past its
                                // target keyframe, it advances through keyframes with no extra
                                // time, as in the update loop.
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that ran out of keyframes is not counted, so its slot
                                // is reused by the next spawn; its emission interval has still
                                // been spent.
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], frameTimeInTemp);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Reached when the particle limit stopped the loop; the backlog is cut
                            // to under one interval, so 0.035 at rate 0.01 becomes 0.005.
                            if (frameTimeInTemp >= emissionRate)
                            {
                                frameTimeInTemp %= emissionRate;
                            }
                            context.EmitCount = frameTimeInTemp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe being moved toward, since NextKeyFrame increments
        /// it, and StartTimePercent times LifeTime is that keyframe's absolute time.
        /// </summary>
        protected bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are multiplied by scale component-wise, so a scale of (2,1) doubles
            // only their X parts.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds: appearance moves at the rates NextKeyFrame set,
        /// then forces update velocity before velocity updates position.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            //update values by delta
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;


            Vector2D forces = Vector2D.Zero;
            //radial acceleration
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D radial);
                // (y, -x) is the radial direction turned a quarter turn, so TangentialAccel pushes
                // across the radial line.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                forces.X = radial.X + tangential.X;
                forces.Y = radial.Y + tangential.Y;
            }

            //gravity
            forces.X += context->Gravity.X;
            forces.Y += context->Gravity.Y;

            //Magnetic force

            Vector2D magneticForce;
            // Pull toward MagneticPoint grows with the particle's distance from it, measured in
            // the same space as RenderPosition before blending.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X)
                * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y)
                 * physicsEnvironment.MagneticForce;

            //add magneticForce to calculations
            Vector2D.Add(in forces, in magneticForce, out forces);


            //air resistance
            Vector2D airResistanceForce;
            // Drag opposes velocity in proportion to its size.
            airResistanceForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistanceForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in forces, in airResistanceForce, out forces);

            //update direction
            particle->Direction.X += forces.X * timeInSeconds;
            particle->Direction.Y += forces.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves position directly, without changing velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blend strength grows with age: elapsed 0.5 s of a 2 s life with multiplier 0.4 gives
            // 0.1.
            float blendAlphaMultplier = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlphaMultplier, out particle->RenderPosition);

            float time = particle->ElapsedTime / particle->LifeTime;
            // The curve offset is added to RenderPosition only, so it does not build up in
            // Position from step to step.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, time, out Vector2D vel);
            Vector2D.Add(in particle->RenderPosition, in vel, out particle->RenderPosition);
        }

        /// <summary>
        /// Leaves the current keyframe and computes per-second rates that reach the next keyframe's
        /// values, plus variance, exactly at its start time.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // On the last keyframe, a non-looping particle, or one with no lifetime, reports false
            // so the caller removes it. A looping particle restarts at keyframe 0 with its time
            // reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                else
                {
                    // After the reset the index is raised to 1 below, so a looping particle heads
                    // for keyframe 1 from its current values rather than jumping back to keyframe
                    // 0's values.
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0.0f;
                }
            }

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe being left, so they decide which channels change during
            // the coming segment.
            ParticlesFlags updateFlags = keyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 nKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the time left before the next keyframe: start 0.5 of a 2 s life with
            // 0.2 s elapsed gives 1 / 0.8 = 1.25.
            float lifeTime = 1.0f / (nKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float randomValue;
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                randomValue = 1.0f - (random.NextFloat() * 2.0f);
                float colorR = nKeyFrame.Color.R;
                particle->DeltaColorR = (colorR + nKeyFrame.ColorVariance.R * randomValue - particle->ColorR) * lifeTime;
            }
            else
                particle->DeltaColorR = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randomValue = 1.0f - (random.NextFloat() * 2.0f);
                float colorG = nKeyFrame.Color.G;
                particle->DeltaColorG = (colorG + nKeyFrame.ColorVariance.G * randomValue - particle->ColorG) * lifeTime;
            }
            else
                particle->DeltaColorG = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randomValue = 1.0f - (random.NextFloat() * 2.0f);
                float colorB = nKeyFrame.Color.B;
                particle->DeltaColorB = (colorB + nKeyFrame.ColorVariance.B * randomValue - particle->ColorB) * lifeTime;
            }
            else
                particle->DeltaColorB = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randomValue = 1.0f - (random.NextFloat() * 2.0f);
                float colorA = nKeyFrame.Color.A;
                // With the numbers above, alpha going from 1 to a target of 0 gets a rate of -1.25
                // per second.
                particle->DeltaColorA = (colorA + nKeyFrame.ColorVariance.A * randomValue - particle->ColorA) * lifeTime;
            }
            else
                particle->DeltaColorA = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaSizeX = (nKeyFrame.Size.X + nKeyFrame.SizeVariance.X * randomValue - particle->SizeX) * lifeTime;
            }
            else
                particle->DeltaSizeX = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                randomValue = 1.0f - (random.NextFloat() * 2.0f);
                particle->DeltaSizeY = (nKeyFrame.Size.Y + nKeyFrame.SizeVariance.Y * randomValue - particle->SizeY) * lifeTime;
            }
            else
                particle->DeltaSizeY = 0.0f;
            // Drawn whether or not the Frame flag is set, so the frame branch always consumes one
            // random value.
            randomValue = 1.0f - (random.NextFloat() * 2.0f);
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nKeyFrame.Frame + nKeyFrame.FrameVariance * randomValue - particle->Frame) * lifeTime;
            }
            else
            {
                // Without the Frame flag, the frame keeps running at a newly rolled emitter speed
                // instead of easing toward the keyframe.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
            }


            return true;
        }
    }
}
