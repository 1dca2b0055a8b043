/*
 * Runs one particle layer per frame and keeps each of its particles paired with an emitter context
 * in the layer's birth layer, so particles here can serve as moving emitters for that layer.
 * Update first ages every live particle through ProcessLifeTime, moves it with StepParticle or
 * hands it to NextKeyFrame when its keyframe segment ends, and drops particles that cannot go on.
 * It then copies each particle's position, velocity, color and size into its birth-layer context.
 * Last, it spawns new particles from this layer's own emitter contexts, first from their pending
 * burst counts and then at a fixed rate. InitParticle seeds a particle from the emitter settings,
 * keyframe 0 and a color-mask pixel, and NextKeyFrame sets the per-second deltas that StepParticle
 * applies.
 */
using Evtero.Particles;
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Particle storage is the layer's raw byte buffer, read through a pointer as an array of the
    /// particle struct, so every method here works on particles in place.
    /// </summary>
    public class LayerUpdater1072940541:LayerUpdater
    {
        /// <summary>
        /// Update casts layer.ParticlesData to this struct, so this size is the stride of that
        /// buffer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle15974472);

        /// <summary>
        /// delta places the spawn point on the line from the context's current position back toward
        /// its previous one: EmitPosition = Position + (PrevPosition - Position) * delta, so 0
        /// gives the current position, 1 the previous one and 0.5 the midpoint. Burst spawns pass
        /// 0, and rate spawns pass their age as a fraction of the frame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,Particle15974472* particle,float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            // Each variance uses 1 - 2r for a random r, so r = 0.25 gives 0.5, and LifeTime 2 with
            // LifeTimeVariance 0.5 then gives 2.25.
            float random1 = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random1;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D v;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out v);
            Vector2D.Multiply(in v, delta, out v);
            Vector2D.Add(in emitterContext.Position, in v, out particle->EmitPosition);
            Vector2D position;
            // The emitter function gives a local offset. Position jitter and the emitter's offset
            // from origin are added to it before the transform, and random2 is kept because the
            // same two numbers later pick the color-mask pixel, which ties the sampled color to
            // the jitter.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            Vector2D random2;
            random2.X = random.NextFloat();
            position.X += (random2.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            random2.Y = random.NextFloat();
            position.Y += (random2.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the matrix (A, B, C, D) is applied. Position stays an offset
            // from EmitPosition, and RenderPosition is always rebuilt as EmitPosition + Position.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            // Angle is taken in degrees and rotated by the same matrix as the offset, then scaled
            // by speed, so Direction holds a velocity in units per second, not a unit vector.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random1), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * random1;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random1;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random1;
            // The inherited context velocity is added after the transform, so it is not rotated.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // The pixel index scales the jitter numbers by size minus one. With a width of 64 and
            // random2.X = 0.5 this gives column 31, and the image is read as 32-bit ARGB rows that
            // are Width pixels long.
            int px = (int)(random2.X * (emitter.ColorMaskImageSize.Width - 1));
            int py = (int)(random2.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* pd = (uint*)emitter.ColorMaskImage;
            pd += px + py * emitter.ColorMaskImageSize.Width;
            Color color;
            color.Argb = *pd;
            ColorF colorMask;
            // The channels are scaled to 0..1 so they can multiply keyframe colors.
            colorMask.R = color.R * (1.0f / 255.0f);
            colorMask.G = color.G * (1.0f / 255.0f);
            colorMask.B = color.B * (1.0f / 255.0f);
            colorMask.A = color.A * (1.0f / 255.0f);
            random1 = 1.0f - random.NextFloat() * 2.0f;
            // Each channel is keyframe 0 color times mask, blended with the context color by
            // ColorInheritance and then varied. For example R 1.0, mask 0.5, context 0.2 and
            // inheritance 0.25 give 0.5*0.75 + 0.2*0.25 = 0.425. The mask is stored so
            // NextKeyFrame can apply it to later keyframe targets too.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random1;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random1;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random1;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random1;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            // Size uses the same inheritance blend without a mask. RenderSize starts equal to
            // Size, because turbulence changes only RenderSize while Size keeps the keyframe path.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random1;
            particle->RenderSizeX = particle->SizeX;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * random1;
            particle->RenderSizeY = particle->SizeY;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            // Frame comes from keyframe 0 and FrameSpeed from the emitter, and NextKeyFrame may
            // replace FrameSpeed right after spawning.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random1;
            random1 = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random1;
        }

        /// <summary>
        /// Order matters: existing particles are processed first, so particles spawned this frame
        /// are not stepped twice, and burst spawns come before rate spawns so both share the same
        /// particleLimit.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {

            // frameTime is in milliseconds, so 16 becomes 0.016 s.
            float timeInSeconds = frameTime * (1f / 1000);
            // Used to turn leftover emission time into the fraction of the frame that
            // InitParticle's delta expects.
            float oneTime = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;
            // The buffer is pinned only inside this block, so no particle pointer may be kept past
            // it.
            fixed (byte* pointer = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)pointer;

                // The birth layer holds one emitter context per particle of this layer at the same
                // index, and the removal, mirroring and AddEmitter calls below all rely on that
                // pairing.
                Layer emitterLayer = layer.BirthLayer;

                // One context per frame holds gravity and wind scaled by scale, plus the layer's
                // total elapsed time that drives turbulence evolution.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                // When a segment ends, either the particle is dropped by moving the last particle
                // into slot p, or it is moved to its next keyframe. In both cases p is decremented
                // so the same slot is handled again, and the particle moved in from the end is
                // still unprocessed this frame.
                for (int p = 0; p < layer.ParticlesCount; p++)
                {
                    if (ProcessLifeTime(particles + p, layer.KeyFrames, timeInSeconds))
                        StepParticle(layer.PhysicsEnvironment, physicsContext, particles + p, timeInSeconds);
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + p))
                        {
                            // Context p keeps describing particle p only if RemoveEmitter compacts
                            // the birth layer's contexts the same way as the swap on the next
                            // lines.
                            emitterLayer.RemoveEmitter(p);
                            layer.ParticlesCount--;
                            particles[p] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime already added this frame's time. Taking it back lets
                            // the repeated pass add it once more against the new segment without
                            // aging the particle twice.
                            particles[p].ElapsedTime -= timeInSeconds;
                        }
                        p--;
                        continue;
                    }

                    // PrevPosition is saved before Position is updated, so a spawn in the birth
                    // layer can be placed back along this frame's motion through InitParticle's
                    // delta.
                    ref EmitterContext emitterContext = ref emitterLayer.EmitterContexts[p];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[p].RenderPosition;
                    emitterContext.Direction = particles[p].Direction;
                    emitterContext.Color.R = particles[p].ColorR;
                    emitterContext.Color.G = particles[p].ColorG;
                    emitterContext.Color.B = particles[p].ColorB;
                    emitterContext.Color.A = particles[p].ColorA;
                    emitterContext.Size.X = particles[p].RenderSizeX;
                    emitterContext.Size.Y = particles[p].RenderSizeY;
                }

                // Called once before any Emit call this frame.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so spawns never write past the buffer. A
                // negative ParticleLimit becomes a large uint and is clamped too.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;
                // Burst pass: each context spawns up to EmitParticleCount particles at its current
                // position (delta 0) and gives each one a new birth-layer context whose own burst
                // count is the birth layer's InitialParticleCount.
                for (int e = 0; e < layer.EmittersCount; e++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[e];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount,0);
                        // The result is not checked here, so the particle is counted either way
                        // and a later Update's life loop decides its fate.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        ref EmitterContext emitterContext1 = ref emitterLayer.AddEmitter();
                        emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so spawns from this new context have no
                        // spread along a path until it has moved once.
                        emitterContext1.PrevPosition = emitterContext1.Position;
                        emitterContext1.Direction = particles[layer.ParticlesCount].Direction;
                        emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        emitterContext1.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        emitterContext1.EmitParticleCount = emitterLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext1.EmitCount = 0;
                        emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // A roll above EmitProbability sets float.MinValue, which stays negative
                        // after adding frame times, so the rate pass skips that context.
                        emitterContext1.ElapsedTime = random.NextFloat() <= emitterLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment env = ref layer.EmitterEnvironment;
                float emissionRate;
                // EmissionRate works as seconds per particle. For example, with a rate of 0.01, a
                // stored EmitCount of 0.004 and a frame of 0.016, count is 0.020, so two particles
                // spawn. The first is left with count 0.010 and delta 0.625, and the second with 0
                // and delta 0.
                if ((emissionRate = env.EmissionRate) > 0)
                {
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[e];
                        float elapsed = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsed < 0) continue;
                        // A Duration of -1 means no limit. Otherwise the context emits only while
                        // its ElapsedTime is within Duration.
                        if (env.Duration == -1 || elapsed <= env.Duration)
                        {
                            // The window is a share of the context's LifeTime, and 0 and 1 skip
                            // the check. LifeTime 2 with 0.25 and 0.5 emits only between 0.5 s and
                            // 1 s.
                            if (env.StartEmitTimePercent != 0 || env.EndEmitTimePercent != 1)
                            {
                                float startTime = env.StartEmitTimePercent * emitterContext.LifeTime;
                                float endTime = env.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                    continue;
                            }
                            var count = emitterContext.EmitCount + timeInSeconds;
                            while (count >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                count -= emissionRate;
                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, count * oneTime);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The leftover time is how long ago within this frame the particle
                                // was born. Stepping it by that much puts particles spawned in one
                                // frame at staggered points along their paths. If that time passes
                                // a keyframe, the particle moves on to its next keyframe as a live
                                // particle does, and it is not counted only when NextKeyFrame ends
                                // it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, count);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                // If the particle did not survive, its slot is not claimed.
                                // ParticlesCount stays the same and the next spawn overwrites it.
                                if (kept)
                                {
                                    ref EmitterContext emitterContext1 = ref emitterLayer.AddEmitter();
                                    // PrevPosition is taken before the partial step and Position
                                    // after it, so the new context covers the motion the particle
                                    // made since its birth.
                                    emitterContext1.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, count);
                                    emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
                                    emitterContext1.Direction = particles[layer.ParticlesCount].Direction;
                                    emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
                                    emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
                                    emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
                                    emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;
                                    emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    emitterContext1.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    emitterContext1.EmitParticleCount = emitterLayer.EmitterEnvironment.InitialParticleCount;
                                    // The stored offset is the leftover time minus this frame.
                                    // Count 0.01 with a frame of 0.016 gives -0.006, which reaches
                                    // 0.01 again once the next 0.016 s frame is added.
                                    emitterContext1.EmitCount = count - timeInSeconds;
                                    emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    emitterContext1.ElapsedTime = random.NextFloat() <= emitterLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }
                            // When the limit stops the loop, whole periods are dropped so the
                            // backlog does not burst later. With a rate of 0.01, 0.035 becomes
                            // 0.005.
                            if (count >= emissionRate) count %= emissionRate;
                            emitterContext.EmitCount = count;
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Ages the particle and returns true while it is still before the start time of keyframe
        /// KeyFrameIndex, which NextKeyFrame has already advanced to the target keyframe. LifeTime
        /// 2 with StartTimePercent 0.5 ends the segment at 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Only gravity and wind are scaled component-wise by scale. Magnetic, air and turbulence
        /// settings are used unscaled.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Per-second deltas move color, size and frame in a straight line. Forces then change the
        /// velocity before it moves the position, while wind shifts the position directly and
        /// leaves the velocity alone.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle,float timeInSeconds)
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

            Vector2D force = Vector2D.Zero, temp;

            // Radial and tangential forces need a direction from the emit point, so they are
            // skipped at a zero offset, where normalizing has no direction. The tangent (y, -x) is
            // that direction turned by a right angle.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(particle->Position, out var direction);
                Vector2D tangent = new Vector2D(direction.Y, -direction.X);
                direction.X *= particle->RadialAccel;
                direction.Y *= particle->RadialAccel;
                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;
                force.X = direction.X + tangent.X;
                force.Y = direction.Y + tangent.Y;
            }

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;


            // The pull grows with the distance from the particle's absolute position (EmitPosition
            // + Position) to MagneticPoint.
            temp.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            temp.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(force, temp, out force);

            // Air resistance is proportional to the velocity and opposite to it.
            temp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            temp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(force, temp, out force);

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with age: at half its lifetime with a multiplier of 1, the
            // weight passed to Mix is 0.5. Only RenderPosition is blended, so the physics Position
            // keeps its own path.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);



            // The map is sampled at the render position shifted by evolution times layer time.
            // Negative coordinates are mirrored to positive, and odd tiles are read mirrored so
            // tiles meet without a seam. With width 100, 250 reads column 50, and 150 (tile 1,
            // remainder 50) reads 99 - 50 = 49.
            int tmx = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int tmy = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            tmx = tmx < 0 ? -tmx : tmx;
            tmy = tmy < 0 ? -tmy : tmy;

            int tcx = tmx / physicsEnvironment.TurbulenceMapImageSize.Width;
            int tcy = tmy / physicsEnvironment.TurbulenceMapImageSize.Height;
            tmx -= tcx * physicsEnvironment.TurbulenceMapImageSize.Width;
            tmy -= tcy * physicsEnvironment.TurbulenceMapImageSize.Height;
            tmx += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (tmx << 1)) * (tcx & 1);
            tmy += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (tmy << 1)) * (tcy & 1);


            // Turbulence fades in over TurbulenceFadeInTime seconds of the particle's age,
            // reaching full strength at that age.
            float turbulenceFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceFactor > 1)
                turbulenceFactor = 1;

            byte* turbulenceMap = (byte*)physicsEnvironment.TurbulenceMapImage;
            Vector2D noise;
            // X comes from the sampled row and Y from the row mirrored vertically, so the two axes
            // get different noise. Bytes 0..255 map to -1..1.
            noise.X = *(turbulenceMap + tmx + tmy * physicsEnvironment.TurbulenceMapImageSize.Width);
            noise.Y = *(turbulenceMap + tmx + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - tmy) * physicsEnvironment.TurbulenceMapImageSize.Width);
            Vector2D.Multiply(noise, 2.0f / 255, out noise);
            Vector2D.Subtract(noise, 1.0f, out noise);

            // Turbulence offsets only RenderPosition and RenderSize, and sizes are clamped at 0 so
            // noise cannot make them negative.
            Vector2D.Multiply(noise, physicsEnvironment.TurbulenceAffectPosition * turbulenceFactor, out temp);
            Vector2D.Add(particle->RenderPosition, temp, out particle->RenderPosition);

            float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFactor;
            particle->RenderSizeX += noise.X * turbulenceAffectSize;
            if (particle->RenderSizeX < 0)
                particle->RenderSizeX = 0;
            particle->RenderSizeY += noise.Y * turbulenceAffectSize;
            if (particle->RenderSizeY < 0)
                particle->RenderSizeY = 0;


        }

        /// <summary>
        /// On entry KeyFrameIndex is the keyframe just reached. The index is advanced and linear
        /// per-second deltas are set so each flagged value reaches the next keyframe's value at
        /// that keyframe's start time, while unflagged values get a delta of 0.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            // At the last keyframe the particle either ends (no loopback) or restarts at keyframe
            // 0 with its elapsed time reset. The lifetime itself is kept, so every loop lasts the
            // same time. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            // The flags come from the keyframe being left, so they decide which values change over
            // the segment that follows it.
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;
            KeyFrame2 nextKeyframe = keyframes[particle->KeyFrameIndex];
            // This is one over the time left in the segment. For example, StartTimePercent 0.5,
            // LifeTime 2 and ElapsedTime 0 give 1, so ColorR going from 0.2 to 0.8 gets a delta of
            // 0.6 per second.
            float oneTime = 1 / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                float random1 = 1.0f - random.NextFloat() * 2.0f;
                // The stored mask also tints every later keyframe target, while size targets have
                // no mask.
                float value = nextKeyframe.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (value + nextKeyframe.ColorVariance.R * random1 - particle->ColorR) * oneTime;
            }
            else
                particle->DeltaColorR = 0.0f;
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                float random1 = 1.0f - random.NextFloat() * 2.0f;
                float value = nextKeyframe.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (value + nextKeyframe.ColorVariance.G * random1 - particle->ColorG) * oneTime;
            }
            else
                particle->DeltaColorG = 0.0f;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                float random1 = 1.0f - random.NextFloat() * 2.0f;
                float value = nextKeyframe.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (value + nextKeyframe.ColorVariance.B * random1 - particle->ColorB) * oneTime;
            }
            else
                particle->DeltaColorB = 0.0f;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                float random1 = 1.0f - random.NextFloat() * 2.0f;
                float value = nextKeyframe.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (value + nextKeyframe.ColorVariance.A * random1 - particle->ColorA) * oneTime;
            }
            else
                particle->DeltaColorA = 0.0f;


            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float random1 = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * random1 - particle->SizeX) * oneTime;
            }
            else
                particle->DeltaSizeX = 0.0f;
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                float random1 = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (nextKeyframe.Size.Y + nextKeyframe.SizeVariance.Y * random1 - particle->SizeY) * oneTime;
            }
            else
                particle->DeltaSizeY = 0.0f;

            // This random number is drawn whether or not the Frame flag is set. Without the flag,
            // FrameSpeed is drawn again from the emitter instead of being aimed at a target frame.
            float random2 = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * random2 - particle->Frame) * oneTime;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random2;
            return true;
        }
    }
}
