/*
 * Advances one particle layer per frame over a byte buffer read as an array of particle structs,
 * then spawns new particles from the layer's emitter contexts. Live particles first age, move on
 * between keyframes or are removed, and are integrated under simple forces. New particles then
 * come from pending bursts and from time-based emission. Each particle is also paired with the
 * emitter context at the same index in the birth layer, which is filled with the particle's
 * position, velocity, color and size so that child particles can spawn from it. NextKeyFrame turns
 * keyframe targets into per-second rates, and StepParticle applies them.
 */
using System.Runtime.InteropServices;

using Evtero.Utils;
using Evtero.Components;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Sequential layout keeps the fields in declared order, so sizeof and the pointer cast in
    /// Update agree on where each field lies; adding or reordering fields changes ParticleSize.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct Particle13877320
    {
        /// <summary>
        /// Anchor fixed at spawn; motion is integrated in Position as an offset from it, and
        /// RenderPosition is rebuilt from both on every step.
        /// </summary>
        public Vector2D EmitPosition;

        public float LifeTime;

        /// <summary>
        /// Index of the keyframe the particle is heading toward; NextKeyFrame moves it on and
        /// ProcessLifeTime reads that keyframe's start time.
        /// </summary>
        public int KeyFrameIndex;

        /// <summary>
        /// Seconds since spawn, or since the last loopback to keyframe 0.
        /// </summary>
        public float ElapsedTime;

        public float ColorR;

        /// <summary>
        /// The Delta fields are per-second rates set by NextKeyFrame so each value reaches its
        /// target at the keyframe's start time; StepParticle adds rate times frame time.
        /// </summary>
        public float DeltaColorR;

        public float ColorG;

        public float DeltaColorG;

        public float ColorB;

        public float DeltaColorB;

        public float ColorA;

        public float DeltaColorA;

        public float SizeX;

        public float DeltaSizeX;

        /// <summary>
        /// Copy of SizeX refreshed each step; this is the size passed to the birth layer's emitter
        /// context.
        /// </summary>
        public float RenderSizeX;

        public float Frame;

        /// <summary>
        /// Animation frames per second; NextKeyFrame either solves it to reach a keyframe's frame
        /// or rolls it again from the emitter.
        /// </summary>
        public float FrameSpeed;

        public Vector2D Position;
        /// <summary>
        /// Velocity in units per second, not a unit vector: InitParticle scales it by the rolled
        /// speed and StepParticle changes it through forces.
        /// </summary>
        public Vector2D Direction;

        /// <summary>
        /// Acceleration along the offset from EmitPosition, applied by StepParticle.
        /// </summary>
        public float RadialAccel;

        /// <summary>
        /// Acceleration at right angles to the offset from EmitPosition.
        /// </summary>
        public float TangentialAccel;

        /// <summary>
        /// Drawn position: EmitPosition plus Position, blended toward BlendPosition and offset
        /// along the Bézier curve; it is never fed back into Position.
        /// </summary>
        public Vector2D RenderPosition;

        /// <summary>
        /// Mask sample taken at spawn; NextKeyFrame multiplies it into each later target color, so
        /// the tint lasts for the particle's whole life.
        /// </summary>
        public float ColorMaskR;

        public float ColorMaskG;

        public float ColorMaskB;

        public float ColorMaskA;
    }

    public class LayerUpdater2127807981 : LayerUpdater
    {
        /// <summary>
        /// Bytes per particle; ParticlesData is read as a packed array of this struct.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// Fills a new particle from the emitter and keyframe 0. delta is a fraction of the current
        /// frame: 0 places the particle at the emitter context's current position and 1 at its
        /// previous one. Each property is a base value plus its variance times a roll between 1 and
        /// -1, and the order of the random draws decides which values a seed yields. KeyFrames[0]
        /// is read, so the layer needs at least one keyframe.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D random2D, position;
            ref Emitter emitter = ref layer.Emitter;

            // 1 - 2r maps r = 0.25 to 0.5 and r = 0.75 to -0.5, so variance spreads both ways
            // around the base.
            float random1D0 = 1f - random.NextFloat() * 2f;

            particle->LifeTime = (emitter.LifeTime + emitter.LifeTimeVariance * random1D0);

            particle->KeyFrameIndex = 0;

            particle->ElapsedTime = 0f;

            Vector2D deltaPosition;
            // Steps back along the emitter's last move by delta: with PrevPosition (0,0), Position
            // (10,0) and delta 0.25, EmitPosition is (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            // The draw is kept in random2D because the same value later picks the color mask
            // column, tying the mask color to the jitter.
            random2D.X = random.NextFloat();

            position.X += (random2D.X * 2f - 1f) * emitter.PositionVariance.X;

            position.X += emitter.EmitterPosition.X - origin.X;

            random2D.Y = random.NextFloat();

            position.Y += (random2D.Y * 2f - 1f) * emitter.PositionVariance.Y;

            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, with no translation, so it rotates,
            // scales or skews the offset while EmitPosition supplies the placement.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction comes from the untransformed offset shifted by DirectionOrigin; a zero
            // vector is kept as it is because normalizing it would divide by zero.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            if (position.X != 0f || position.Y != 0f)
            {
                Vector2D.Normalize(in position, out position);
            }

            // The same 2x2 transform turns the unit direction, which is then scaled by the rolled
            // speed.
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            random1D0 = 1f - random.NextFloat() * 2f;

            float speed = emitter.Speed + emitter.SpeedVariance * random1D0;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            random1D0 = 1f - random.NextFloat() * 2f;

            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random1D0;

            random1D0 = 1f - random.NextFloat() * 2f;

            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random1D0;

            // Adds the emitter context's velocity scaled by SpeedInheritance: 0 ignores it and 1
            // adds all of it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Scales the two jitter draws to pixel coordinates and truncates them: a draw of 0.5
            // with a width of 64 gives column 31.
            int maskPositionX = (int)(random2D.X * (emitter.ColorMaskImageSize.Width - 1)),
                maskPositionY = (int)(random2D.Y * (emitter.ColorMaskImageSize.Height - 1));

            // The mask is read as row-major 32-bit pixels, one uint each, at x + y × Width.
            uint* maskImagePixel = (uint*)emitter.ColorMaskImage;
            maskImagePixel += maskPositionX + maskPositionY * emitter.ColorMaskImageSize.Width;

            Color maskColor;
            maskColor.Argb = *maskImagePixel;
            ColorF maskColorF;
            // Channels go from 0..255 to 0..1, so 255 gives 1 and 0 gives 0.
            maskColorF.R = maskColor.R * (1f / 255f);
            maskColorF.G = maskColor.G * (1f / 255f);
            maskColorF.B = maskColor.B * (1f / 255f);
            maskColorF.A = maskColor.A * (1f / 255f);

            random1D0 = 1f - random.NextFloat() * 2f;

            // Keyframe color times mask, then mixed with the context color by ColorInheritance,
            // then varied: color 1, mask 0.5, inheritance 0.25 and context color 0 give 0.375
            // before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = maskColorF.R;
            particle->ColorR *= maskColorF.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random1D0;

            random1D0 = 1f - random.NextFloat() * 2f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = maskColorF.G;
            particle->ColorG *= maskColorF.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random1D0;

            random1D0 = 1f - random.NextFloat() * 2f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = maskColorF.B;
            particle->ColorB *= maskColorF.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random1D0;

            random1D0 = 1f - random.NextFloat() * 2f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = maskColorF.A;
            particle->ColorA *= maskColorF.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random1D0;

            random1D0 = 1f - random.NextFloat() * 2f;

            // Size uses the same inheritance mix as color but has no mask.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random1D0;
            particle->RenderSizeX = particle->SizeX;

            random1D0 = 1f - random.NextFloat() * 2f;

            particle->Frame = (layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random1D0);

            random1D0 = 1f - random.NextFloat() * 2f;

            particle->FrameSpeed = (emitter.FrameSpeed + emitter.FrameSpeedVariance * random1D0);
        }

        /// <summary>
        /// frameTime is in milliseconds. The steps run in a fixed order: live particles are
        /// advanced, the emitter function is prepared, bursts are spent, and then time-based
        /// emission runs. Particles spawned in this call are not touched by the first loop.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // A frameTime of 16 gives 0.016 s and a multiplier of 62.5, which turns leftover
            // seconds into the frame fraction InitParticle expects.
            float timeInSeconds = frameTime * 0.001f;
            float fixedUpdateTimeMultiplier = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // Pinning keeps the pointer valid while the array is used; the particles pointer must
            // not outlive this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle13877320* particles = (Particle13877320*)particlesData;

                Layer birthLayer = layer.BirthLayer;

                // One context on the stack is shared by every step this frame and holds the layer
                // time plus the scaled gravity and wind.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // ParticlesCount is read again on every pass because removals shrink it.
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // True while the particle is still before its target keyframe's time, so it
                    // only moves; false means it has reached the keyframe.
                    if (ProcessLifeTime(particles + particleIndex, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + particleIndex, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + particleIndex))
                        {
                            // Removal moves the last particle into this slot. The birth layer's
                            // emitter at this index is dropped at the same time, because its
                            // context at index i is read for particle i.
                            birthLayer.RemoveEmitter(particleIndex);
                            layer.ParticlesCount--;
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time was already added, so it is taken back before the
                            // same index is processed again.
                            particles[particleIndex].ElapsedTime -= timeInSeconds;
                        }
                        // This always steps back, so the same index is processed again. That
                        // covers the swapped-in particle, and also the particle that just moved to
                        // its next keyframe, which then moves this frame with its clock advanced once.
                        particleIndex--;

                        continue;
                    }

                    // Stores the old Position as PrevPosition so that children spawned from this
                    // context can be placed along this frame's movement.
                    ref EmitterContext birthEmitterContext = ref birthLayer.EmitterContexts[particleIndex];
                    birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                    birthEmitterContext.Position = particles[particleIndex].RenderPosition;
                    birthEmitterContext.Direction = particles[particleIndex].Direction;
                    birthEmitterContext.Color.R = particles[particleIndex].ColorR;
                    birthEmitterContext.Color.G = particles[particleIndex].ColorG;
                    birthEmitterContext.Color.B = particles[particleIndex].ColorB;
                    birthEmitterContext.Color.A = particles[particleIndex].ColorA;
                    birthEmitterContext.Size.X = particles[particleIndex].RenderSizeX;
                }

                // Runs once, before any InitParticle call in this frame, since InitParticle calls
                // Emit on the same function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // Cast to uint and then capped at Capacity; a negative limit becomes a very large
                // uint and so also ends up at Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Each context's pending EmitParticleCount is spent one particle at a time;
                // whatever the limit blocks stays pending for later frames. These particles use
                // delta 0 and are not aged.
                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0f);
                        // This sets up the deltas toward keyframe 1. With fewer than two
                        // keyframes it returns false and sets none.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        // The birth layer gets a new context as each particle is appended, which
                        // keeps the index pairing. PrevPosition equals Position, so the child's
                        // first emissions are not spread along a path.
                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;

                        // Gives the child context its own pending burst.
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0f;

                        // The particle's lifetime becomes the child context's lifetime, which
                        // scales the start and end emission window below.
                        birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // float.MinValue marks a child that fails the EmitProbability roll; the
                        // rate loop skips a context below zero, so it never emits by rate.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                // Emit
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate works as seconds between particles, since accumulated time is spent
                // in steps of it; zero or less turns time-based emission off.
                float emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

                        ref float elapsedTime = ref emitterContext.ElapsedTime;

                        // Advances the context's own clock through the ref.
                        float nextElapsedTime = elapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (nextElapsedTime < 0) continue;
                        // -1 means no time limit; otherwise emission stops once the context's
                        // clock passes Duration. Every continue here leaves EmitCount unchanged,
                        // so skipped time is not banked.
                        if (emitterEnvironment.Duration != -1f && nextElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The check is skipped when the window covers the whole life. With
                        // LifeTime 2, start 0.25 and end 0.5, emission runs from 0.5 s to 1 s on
                        // the context's clock.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            float minEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float maxEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < minEmitTime || emitterContext.ElapsedTime > maxEmitTime)
                            {
                                continue;
                            }
                        }

                        // With rate 0.01, carry 0.005 and frame 0.016, the total of 0.021 emits
                        // one particle aged 0.011 and one aged 0.001, leaving 0.001. The older one
                        // gets delta 0.6875 and is placed nearer PrevPosition.
                        float numParticles = emitterContext.EmitCount + timeInSeconds;

                        while (numParticles >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            numParticles -= emissionRate;

                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, numParticles * fixedUpdateTimeMultiplier);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            // This ages the new particle by the leftover time, so it is not drawn
                            // at its spawn point. If that time passes a keyframe, the particle
                            // moves on to its next keyframe as a live particle does, and it is not
                            // counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, numParticles);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                // PrevPosition is taken before the step and Position after it, so
                                // the child's first placement path covers the leftover movement.
                                ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                                birthEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, numParticles);
                                birthEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                birthEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                birthEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                birthEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                birthEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                birthEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                birthEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;

                                birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // The child's accumulator starts at numParticles minus this frame;
                                // if its layer then adds a frame of equal length, it holds the new
                                // particle's age.
                                birthEmitterContext.EmitCount = numParticles - timeInSeconds;

                                birthEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }

                        // Only reached when the particle limit stopped the loop. The modulo keeps
                        // less than one interval, for example 0.035 with rate 0.01 becomes 0.005,
                        // so the backlog is dropped and no burst follows once room frees up.
                        if (numParticles >= emissionRate)
                        {
                            numParticles %= emissionRate;
                        }

                        emitterContext.EmitCount = numParticles;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time and returns true while the clock is before StartTimePercent × LifeTime of the
        /// target keyframe: with lifetime 2 and a keyframe at 0.5, it returns false from 1 s on. It
        /// never moves to the next keyframe itself.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled once per frame, and every particle step uses the scaled
        /// values.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Color, size and frame change linearly, then forces are applied with semi-implicit Euler:
        /// velocity is updated first and the new velocity moves the position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;

            particle->ColorG += particle->DeltaColorG * timeInSeconds;

            particle->ColorB += particle->DeltaColorB * timeInSeconds;

            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D force = Vector2D.Zero;

            // Radial and tangential forces need a direction from EmitPosition, so they are skipped
            // at zero offset, where normalizing would divide by zero. (Y, -X) is the radial
            // direction turned a quarter turn.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D normalizedPosition;
                Vector2D.Normalize(in particle->Position, out normalizedPosition);

                Vector2D tangential = new Vector2D(
                    normalizedPosition.Y,
                    -normalizedPosition.X);

                normalizedPosition.X *= particle->RadialAccel;
                normalizedPosition.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                force.X = normalizedPosition.X + tangential.X;
                force.Y = normalizedPosition.Y + tangential.Y;
            }

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;

            Vector2D magnetic;
            // The pull toward MagneticPoint grows with the distance from the physical position,
            // EmitPosition plus Position, not from RenderPosition.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in force, in magnetic, out force);

            Vector2D dragForce;
            // Drag opposes velocity and is proportional to it.
            dragForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            dragForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in force, in dragForce, out force);

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly rather than through velocity, so drag never reduces
            // it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Both percents use the fraction of life: elapsed 0.5 of a lifetime of 2 gives 0.25.
            // They change only RenderPosition, never the integrated Position.
            float blendPercent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendPercent, out particle->RenderPosition);

            float curvePercent = particle->ElapsedTime / particle->LifeTime;

            Vector2D curvePosition;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint,
                physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint,
                curvePercent, out curvePosition);

            Vector2D.Add(in particle->RenderPosition, in curvePosition, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle's index on by one. Each property flagged in the keyframe being left
        /// gets a per-second delta that reaches the target, plus variance, at the target's start
        /// time. Returns false once the last keyframe is passed and looping is not possible; Update
        /// then removes the particle.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive lifetime. An empty
                // or one-entry array also reaches here, because index 0 is at or past Length - 1.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                else
                {
                    // Looping resets only the clock and the index; the values are kept, and the
                    // new deltas run from them toward keyframe 1.
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0f;
                }
            }

            ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];

            ParticlesFlags flags = prevKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float randomMultiplier, deltaColorR, deltaColorG, deltaColorB, deltaColorA;
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

            // Inverse of the seconds left: with lifetime 2, target at 0.5 and elapsed 0.2, 0.8 s
            // remain, so alpha going from 1 to 0 gets a delta of -1.25 per second.
            randomMultiplier = 1f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Flags come from the keyframe being left. An unflagged property gets delta 0 and
            // holds its value. Random draws happen only in flagged branches, so the flags change
            // how many draws are used.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                float randomVariance = 1f - random.NextFloat() * 2f;

                float nextColor = keyFrame.Color.R * particle->ColorMaskR;

                particle->DeltaColorR = (nextColor + keyFrame.ColorVariance.R * randomVariance - particle->ColorR) * randomMultiplier;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                float randomVariance = 1f - random.NextFloat() * 2f;

                float nextColor = keyFrame.Color.G * particle->ColorMaskG;

                particle->DeltaColorG = (nextColor + keyFrame.ColorVariance.G * randomVariance - particle->ColorG) * randomMultiplier;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                float randomVariance = 1f - random.NextFloat() * 2f;

                float nextColor = keyFrame.Color.B * particle->ColorMaskB;

                particle->DeltaColorB = (nextColor + keyFrame.ColorVariance.B * randomVariance - particle->ColorB) * randomMultiplier;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                float randomVariance = 1f - random.NextFloat() * 2f;

                float nextColor = keyFrame.Color.A * particle->ColorMaskA;

                particle->DeltaColorA = (nextColor + keyFrame.ColorVariance.A * randomVariance - particle->ColorA) * randomMultiplier;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float randomVariance = 1f - random.NextFloat() * 2f;

                particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * randomVariance - particle->SizeX) * randomMultiplier;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            // This draw is taken whatever the Frame flag, so both branches consume exactly one
            // value here.
            float randomVariance2 = 1f - random.NextFloat() * 2f;

            // When flagged, FrameSpeed is solved to reach the target frame at the keyframe's time;
            // otherwise it is rolled again from the emitter's speed and variance.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * randomVariance2 - particle->Frame) * randomMultiplier;
            }
            else
            {
                particle->FrameSpeed = (emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance2);
            }

            return true;
        }
    }
}
