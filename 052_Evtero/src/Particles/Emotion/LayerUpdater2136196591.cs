/*
 * Advances one particle layer by a single frame and emits new particles into its shared
 * `ParticlesData` buffer. `Update` first ages every live particle, stepping its physics or moving
 * it to its next keyframe. A particle that has run out of keyframes is swap-removed and hands its
 * state to a new emitter context on `DeathLayer`. Then pending burst counts and rate-based
 * emission on each of this layer's emitter contexts create particles. Each new particle gets a
 * `BirthLayer` context at the same index, refreshed every frame from the particle. `NextKeyFrame`
 * must follow `InitParticle`, because it sets the per-second deltas and the target keyframe index
 * that `ProcessLifeTime` and `StepParticle` read.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// The particle buffer is reinterpreted as `Particle5488712` records through raw pointers, so
    /// `ParticleSize` must match that struct for the buffer sizing to agree with the pointer
    /// arithmetic.
    /// </summary>
    public unsafe class LayerUpdater2136196591 : LayerUpdater
    {
        public override int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a fresh particle at the given slot from the emitter, its keyframe 0 and the
        /// spawning context; `delta` is how far, from 0 to 1, the spawn point is pulled back from
        /// the context's current position toward its previous one. The number and order of random
        /// draws decide which random value each property gets, so reordering them changes seeded
        /// output.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, 
            in Vector2D origin, in Matrix2D transform, Particle5488712 * particle, float delta)
        {
            Vector2D vector2 = default;
            Vector2D vector;

            ref Emitter emitter = ref layer.Emitter;

            // Maps the 0..1 random value to a signed factor running from 1 down to -1, so variance
            // spreads evenly on both sides of the base value; the same pattern repeats below.
            float percent = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * percent;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D tmp = Vector2D.Zero;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp);
            Vector2D.Multiply(in tmp, delta, out tmp);
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 spawns at
            // the current position and 0.25 spawns a quarter of the way back along last frame's
            // path, spreading rate-emitted particles along a moving emitter.
            Vector2D.Add(in emitterContext.Position, in tmp, out particle->EmitPosition);

            // The emitter function supplies the shape offset; the random position jitter and the
            // emitter's offset from `origin` are then added on top of it, before the transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out vector);

            vector2.X = random.NextFloat();

            vector.X += (vector2.X * 2 - 1) * emitter.PositionVariance.X;
            vector.X += emitter.EmitterPosition.X - origin.X;

            vector2.Y = random.NextFloat();

            vector.Y += (vector2.Y * 2 - 1) * emitter.PositionVariance.Y;
            vector.Y += emitter.EmitterPosition.Y - origin.Y;

            // `Position` is kept relative to `EmitPosition` and run through the 2x2 transform (A B
            // / C D); physics moves only this offset, and the render position is rebuilt from the
            // two each step.
            particle->Position.X = transform.A * vector.X + transform.B * vector.Y;
            particle->Position.Y = transform.C * vector.X + transform.D * vector.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            
            // The direction starts from the untransformed offset shifted by `DirectionOrigin`, so
            // particles head away from that point; a zero vector is left as is rather than
            // normalized, which avoids a zero-length division and gives no launch direction.
            vector.X += emitter.DirectionOrigin.X;
            vector.Y += emitter.DirectionOrigin.Y;
            if (vector.X != 0 || vector.Y != 0)
            {
                Vector2D.Normalize(in vector, out vector);
            }

            particle->Direction.X = transform.A * vector.X + transform.B * vector.Y;
            particle->Direction.Y = transform.C * vector.X + transform.D * vector.Y;

            percent = 1 - random.NextFloat() * 2;
            // `ndistance` is the launch speed with variance, applied to the unit direction so
            // `Direction` holds a velocity.
            float ndistance = emitter.Speed + emitter.SpeedVariance * percent;

            particle->Direction.X *= ndistance;
            particle->Direction.Y *= ndistance;

            percent = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * percent;

            percent = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * percent;

            // Part of the spawning context's velocity is added after the transform and speed
            // scaling, so it is neither rotated nor scaled by them.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            percent = 1 - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends the keyframe colour toward the spawning context's colour: with key R 1.0,
            // context R 0.2 and inheritance 0.5 this gives 0.6, before the variance is added.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * percent;

            percent = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * percent;

            percent = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * percent;

            percent = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * percent;

            percent = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * percent;
            // `RenderSizeX` starts equal to `SizeX`; later only `RenderSizeX` takes turbulence, so
            // that offset never accumulates into `SizeX`.
            particle->RenderSizeX = particle->SizeX;

            percent = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * percent;

            percent = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * percent;
        }

        /// <summary>
        /// `frameTime` is in milliseconds. The three phases run in a fixed order: existing
        /// particles are updated first, then burst emission, then rate emission, so newly emitted
        /// particles are not stepped a second time this frame.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, 
            in Vector2D origin, in Matrix2D transform, in Vector2D scale, 
            float frameTime)
        {
            float deltaTimeInSeconds = frameTime * 0.001f;
            // Reciprocal of the step in seconds; multiplying leftover emit time by it gives that
            // time as a fraction of the frame, which `InitParticle` uses to place the spawn point.
            float deltaTimeInMilliseconds = 1 / deltaTimeInSeconds;
            layer.ElapsedTime += deltaTimeInSeconds;

            // The array is pinned so the particle pointers stay valid for the whole update,
            // including across calls that add emitters to other layers.
            fixed (byte * particlesPtr = layer.ParticlesData)
            {
                Particle5488712 * particles = (Particle5488712*)particlesPtr;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // Gravity and wind are scaled once per frame into this stack context, and every
                // `StepParticle` call shares them along with the layer's elapsed time.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // `ProcessLifeTime` adds the step to the particle's age and reports whether it
                    // is still short of its target keyframe's start time.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, particles + i, deltaTimeInSeconds);
                    }
                    else if (NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                    {
                        // The keyframe advanced, so the age is rolled back and `i--` re-runs this
                        // particle: the same step is added again and checked against the new
                        // target. This can repeat across several short keyframes in one frame.
                        particles[i].ElapsedTime -= deltaTimeInSeconds;
                        i--;
                        continue;
                    }
                    else
                    {
                        // Birth-layer context `i` is the one read for particle `i` below, so the
                        // dying particle's context is removed at the same index.
                        birthLayer.RemoveEmitter(i);

                        ref var deathEmitterContext = ref deathLayer.AddEmitter();
                        deathEmitterContext.Position = particles[i].RenderPosition;
                        deathEmitterContext.PrevPosition = deathEmitterContext.Position;
                        deathEmitterContext.Direction = particles[i].Direction;
                        deathEmitterContext.Color.R = particles[i].ColorR;
                        deathEmitterContext.Color.G = particles[i].ColorG;
                        deathEmitterContext.Color.B = particles[i].ColorB;
                        deathEmitterContext.Color.A = particles[i].ColorA;
                        deathEmitterContext.Size.X = particles[i].RenderSizeX;
                        deathEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                        deathEmitterContext.EmitCount = 0;
                        deathEmitterContext.LifeTime = particles[i].LifeTime;
                        // On a failed roll, `float.MinValue` stays negative no matter how many
                        // frame steps are added to it, because each step is far below that value's
                        // precision.
                        deathEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                        
                        // Swap-remove: the last particle moves into slot `i`, and `i--` makes the
                        // loop process that moved particle too.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];

                        i--;
                        continue;
                    }

                    // Only particles that were stepped reach here; the context keeps last frame's
                    // position as `PrevPosition`, which `InitParticle` on the birth layer
                    // interpolates along.
                    ref EmitterContext em = ref birthLayer.EmitterContexts[i];
                    em.PrevPosition = em.Position;
                    em.Position = particles[i].RenderPosition;
                    em.Direction = particles[i].Direction;
                    em.Color.R = particles[i].ColorR;
                    em.Color.G = particles[i].ColorG;
                    em.Color.B = particles[i].ColorB;
                    em.Color.A = particles[i].ColorA;
                    em.Size.X = particles[i].RenderSizeX;
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitters = layer.EmitterContexts;
                // The limit is clamped to the buffer capacity, so writes at `particles +
                // ParticlesCount` stay inside the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext em = ref emitters[i];
                    // Burst emission: any count left over when the limit is hit remains in
                    // `EmitParticleCount` and is emitted on a later frame.
                    while (em.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref em, origin, transform, particles + layer.ParticlesCount, 0f);

                        // The return value is ignored here; the call moves the particle to
                        // keyframe 1 and sets its per-second deltas toward it.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        // The birth context is added in the same order the particle is appended,
                        // keeping context index equal to particle index.
                        ref var newContext = ref birthLayer.AddEmitter();
                        newContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        newContext.PrevPosition = newContext.Position;
                        newContext.Direction = particles[layer.ParticlesCount].Direction;
                        newContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        newContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        newContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        newContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        newContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        newContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newContext.EmitCount = 0;
                        newContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        newContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        layer.ParticlesCount++;

                        em.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment env = ref layer.EmitterEnvironment;
                float rate = env.EmissionRate;
                if (rate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext ctx = ref emitters[i];
                        // Adds the step to the context's age before any checks, so the age
                        // advances even on frames when the context does not emit.
                        float elapsedTime = (ctx.ElapsedTime += deltaTimeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A `Duration` of -1 means emission never times out; otherwise it stops
                        // once the context is older than `Duration` seconds.
                        if (env.Duration == -1f || elapsedTime <= env.Duration)
                        {
                            //
                            // Activate and stop emit by time
                            //
                            if (env.StartEmitTimePercent != 0f || env.EndEmitTimePercent != 1f)
                            {
                                // The emit window is a fraction of the context's `LifeTime`: with
                                // `LifeTime` 2 and percents 0.25 and 0.5, emission runs only
                                // between ages 0.5 and 1.0. While skipped, `EmitCount` does not
                                // grow.
                                float v1 = env.StartEmitTimePercent * ctx.LifeTime;
                                float v2 = env.EndEmitTimePercent * ctx.LifeTime;
                                if (ctx.ElapsedTime < v1 || ctx.ElapsedTime > v2)
                                {
                                    continue;
                                }
                            }

                            // `EmitCount` carries unspent time between frames, and `rate` is
                            // seconds per particle. With a 0.02 s step, rate 0.005 and carry 0,
                            // the timer goes 0.015, 0.01, 0.005, 0, giving four particles at frame
                            // fractions 0.75 to 0.
                            float timer = ctx.EmitCount + deltaTimeInSeconds;
                            while (timer >= rate && layer.ParticlesCount < particleLimit)
                            {
                                timer -= rate;
                                // The remaining `timer` is both the spawn-point fraction passed
                                // here and, just below, the age the particle has already lived
                                // this frame.
                                InitParticle(random, layer, ref ctx, origin, transform, particles + layer.ParticlesCount, timer * deltaTimeInMilliseconds);

                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                //
                                // Some of the particles initially positioned by 0 - will be rendered multiple times.
                                // Just skip the process to avoid particles stacks
                                //
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, timer);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                // A particle that ran out of keyframes during its partial-frame
                                // age is not counted, so its slot is reused by the next emission.
                                if (kept)
                                {
                                    ref var newContext = ref birthLayer.AddEmitter();
                                    // `PrevPosition` is taken before the partial step and
                                    // `Position` after it, so the new context sees the particle's
                                    // motion over its leftover time.
                                    newContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, timer);
                                    newContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    newContext.Direction = particles[layer.ParticlesCount].Direction;
                                    newContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    newContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    newContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    newContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    newContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    newContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Stores the leftover minus a full step, which is zero or
                                    // negative here, as the new context's starting emit carry.
                                    newContext.EmitCount = timer - deltaTimeInSeconds;
                                    newContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    newContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // The loop can only stop with a timer at or above `rate` when the
                            // particle limit was hit; the modulo drops that backlog instead of
                            // emitting it in a burst later.
                            if (timer >= rate)
                            {
                                timer %= rate;
                            }

                            ctx.EmitCount = timer;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// `KeyFrameIndex` points at the keyframe the particle is moving toward. With `LifeTime` 2
        /// and that keyframe's `StartTimePercent` 0.5, this returns true while the age stays below
        /// 1.0.
        /// </summary>
        protected bool ProcessLifeTime(Particle5488712 * particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext * context)
        {
            // Gravity and wind are multiplied by the layer scale, so only these environment forces
            // follow it.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over `timeInSeconds`. Physics updates `Direction` and then
        /// `Position`. The blend, Bezier and turbulence offsets touch only `RenderPosition`, which
        /// is rebuilt from `EmitPosition + Position` at each call, so those offsets never feed back
        /// into the physics.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext * context, Particle5488712 * particle, float timeInSeconds)
        {
            // Colour, size and frame move linearly at the rates `NextKeyFrame` computed, reaching
            // the keyframe values when the particle's age hits the target keyframe's start.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D radial = Vector2D.Zero;

            // Radial acceleration points away from the emit point, and tangential uses the
            // perpendicular (y, -x). Both are skipped at the exact emit point, where no direction
            // exists.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(particle->Position, out Vector2D delta);
                Vector2D tangential = new Vector2D(delta.Y, -delta.X);

                delta.X *= particle->RadialAccel;
                delta.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                radial.X = delta.X + tangential.X;
                radial.Y = delta.Y + tangential.Y;
            }
            radial.X += context->Gravity.X;
            radial.Y += context->Gravity.Y;

            Vector2D delta2 = Vector2D.Zero;
            // `MagneticPoint - EmitPosition - Position` is the vector from the particle to the
            // magnetic point, so the pull grows linearly with distance.
            Vector2D.Subtract(physicsEnvironment.MagneticPoint, particle->EmitPosition, out Vector2D tmp);
            Vector2D.Subtract(tmp, particle->Position, out delta2);
            Vector2D.Multiply(delta2, physicsEnvironment.MagneticForce, out tmp);
            Vector2D.Add(radial, tmp, out radial);

            // The drag opposes the current velocity in proportion to `AirResistance`.
            Vector2D.Multiply(particle->Direction, -physicsEnvironment.AirResistance, out Vector2D resistance);
            Vector2D.Add(radial, resistance, out radial);

            // Velocity is updated before position, so this step's acceleration already affects
            // this step's movement.
            particle->Direction.X += radial.X * timeInSeconds;
            particle->Direction.Y += radial.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and is not added to `Direction`, so it never builds
            // up as velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // `RenderPosition` is mixed toward `BlendPosition` using the particle's age as a
            // fraction of its life times `BlendAlphaMultiplier`, then the Bezier point at that
            // fraction is added as an offset.
            float progress = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, progress, out particle->RenderPosition);

            float bt2 = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(
                physicsEnvironment.StartPoint,
                physicsEnvironment.CPoint1,
                physicsEnvironment.CPoint2,
                physicsEnvironment.EndPoint,
                bt2, out Vector2D t2c);

            Vector2D.Add(particle->RenderPosition, t2c, out particle->RenderPosition);

            // The turbulence map is sampled at the render position shifted over the layer's
            // elapsed time, and negative coordinates are folded to positive ones.
            int data_x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int data_y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            data_x = (data_x < 0) ? -data_x : data_x;
            data_y = (data_y < 0) ? -data_y : data_y;

            // `local` counts whole map tiles and `pos` is the remainder within the tile.
            int local_x = data_x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int local_y = data_y / physicsEnvironment.TurbulenceMapImageSize.Height;
            int pos_x = data_x - (local_x * physicsEnvironment.TurbulenceMapImageSize.Width);
            int pos_y = data_y - (local_y * physicsEnvironment.TurbulenceMapImageSize.Height);
            // On odd tiles the coordinate is mirrored to (size-1-pos): with width 64, x 70 gives
            // tile 1, remainder 6 and sample 57, while x 130 gives tile 2 and sample 2. The map
            // therefore tiles without seams.
            pos_x += ((physicsEnvironment.TurbulenceMapImageSize.Width - 1) - (pos_x << 1)) * (local_x & 1);
            pos_y += ((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - (pos_y << 1)) * (local_y & 1);

            // Turbulence ramps in linearly over the particle's first `TurbulenceFadeInTime`
            // seconds and then stays at full strength.
            float fade = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fade > 1.0f) fade = 1.0f;

            byte * turbulenceMapPtr = (byte *)(physicsEnvironment.TurbulenceMapImage);
            Vector2D p;
            p.X = (int)(turbulenceMapPtr[pos_x + pos_y * physicsEnvironment.TurbulenceMapImageSize.Width]);
            // The Y component is read from the vertically flipped row, so X and Y come from
            // different texels of the same single-channel map. The map must hold at least width
            // times height bytes.
            p.Y = (int)(turbulenceMapPtr[pos_x + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - pos_y) * physicsEnvironment.TurbulenceMapImageSize.Width]);
            // Maps each byte 0..255 onto -1..1: 0 becomes -1, 255 becomes 1, and 128 is about
            // 0.004.
            Vector2D.Multiply(p, (1f / 255f) * 2f, out p);
            Vector2D.Subtract(p, 1.0f, out p);
            Vector2D.Multiply(p, physicsEnvironment.TurbulenceAffectPosition * fade, out Vector2D p3c);
            Vector2D.Add(particle->RenderPosition, p3c, out particle->RenderPosition);

            float turbulenceSizeFactor = physicsEnvironment.TurbulenceAffectSize * fade;
            particle->RenderSizeX += p.X * turbulenceSizeFactor;
            // Negative turbulence can shrink the rendered size, so it is clamped to keep it
            // non-negative.
            if (particle->RenderSizeX < 0.0f) particle->RenderSizeX = 0.0f;
        }

        /// <summary>
        /// Makes the next keyframe the particle's target and sets per-second rates so each flagged
        /// property lands on that keyframe's value, plus variance, at its start time. It returns
        /// false only when a particle at its last keyframe cannot loop, which makes the caller
        /// retire it.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712 * particle)
        {
            // At the last keyframe, a non-looping particle, or one with no lifetime, reports the
            // end of its life. A looping particle restarts at keyframe 0 with its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 k1 = ref keyframes[particle->KeyFrameIndex];

            // The flags of the keyframe being left, not the target, decide which properties are
            // interpolated on this segment.
            ParticlesFlags flags = k1.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 k2 = ref keyframes[particle->KeyFrameIndex];

            float recipDuration;
            float p;

            // Reciprocal of the seconds left until the target keyframe starts. With `LifeTime` 2,
            // target start 0.5 and age 0 this is 1, so `ColorR` going from 0.2 to 1.0 changes by
            // 0.8 per second.
            recipDuration = 1 / (k2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                p = 1 - random.NextFloat() * 2;
                float v2 = k2.Color.R;

                particle->DeltaColorR = (v2 + k2.ColorVariance.R * p - particle->ColorR) * recipDuration;
            }
            else
            {
                // A cleared flag gives a zero rate, so the property holds its current value
                // through this segment.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                p = 1 - random.NextFloat() * 2;
                float v2 = k2.Color.G;

                particle->DeltaColorG = (v2 + k2.ColorVariance.G * p - particle->ColorG) * recipDuration;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                p = 1 - random.NextFloat() * 2;
                float v2 = k2.Color.B;

                particle->DeltaColorB = (v2 + k2.ColorVariance.B * p - particle->ColorB) * recipDuration;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                p = 1 - random.NextFloat() * 2;
                float v2 = k2.Color.A;

                particle->DeltaColorA = (v2 + k2.ColorVariance.A * p - particle->ColorA) * recipDuration;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                p = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (k2.Size.X + k2.SizeVariance.X * p - particle->SizeX) * recipDuration;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // Drawn before the branch, so the same number of random values is used whichever way
            // the frame flag is set.
            p = 1 - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (k2.Frame + k2.FrameVariance * p - particle->Frame) * recipDuration;
            }
            else
            {
                // Without the frame flag, the frame speed is re-rolled from the emitter on each
                // keyframe change rather than aimed at a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * p;
            }

            return true;
        }
    }
}
