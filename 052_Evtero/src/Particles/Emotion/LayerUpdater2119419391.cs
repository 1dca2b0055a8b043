/*
 * Runs one particle layer per frame. It ages and moves live particles through their keyframes,
 * removes the ones whose life ends, and spawns new ones from the layer's emitter contexts, both in
 * bursts and at a steady interval. Particles are fixed-size structs in a pinned byte buffer. Each
 * live particle copies its position, velocity, color and size into the birth layer's emitter
 * context at the same index, and a dying particle hands its final state to a new context on the
 * death layer. Update steps live particles, then emits bursts, then emits by rate, and
 * NextKeyFrame turns each keyframe span into per-second rates that StepParticle applies linearly.
 */
namespace Evtero.Particles.Emotion
{
    using System;
    using Evtero.Utils;

    /// <summary>
    /// Keeps the particle array dense: live particles fill slots 0 to ParticlesCount - 1, and
    /// removal moves the last particle into the freed slot, so particle order is not preserved.
    /// </summary>
    public class LayerUpdater2119419391 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle slot in the layer's ParticlesData buffer; sizeof on a struct
        /// needs the unsafe context.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a fresh particle from the emitter settings and the spawning context. delta is the
        /// share of the frame between the spawn moment and the frame's end, and 0 spawns at the
        /// context's current position. Rates toward the next keyframe are not set here, so callers
        /// run NextKeyFrame right after.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D rn;
            Vector2D rv;
            var emitter = layer.Emitter;
            // Maps a NextFloat value in 0..1 onto -1..1. Each random property below draws its own
            // variance this way, so the order of draws decides which random value feeds which
            // property.
            var variance = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            // Index 0 is only the starting point; NextKeyFrame, called right after, moves it to 1,
            // so the index names the keyframe being approached.
            particle->KeyFrameIndex = (byte)0;
            particle->ElapsedTime = 0.0f;
            Vector2D ro;
            // EmitPosition = Position + (PrevPosition - Position) * delta places the spawn on the
            // context's path during the frame. Example: Position (10,0), PrevPosition (0,0) and
            // delta 0.75 give (2.5,0), near where the context was earlier in the frame.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out ro);
            Vector2D.Multiply(ro, delta, out ro);
            Vector2D.Add(emitterContext.Position, ro, out particle->EmitPosition);
            // The emitter function supplies a shape offset, and position jitter plus the emitter's
            // own offset from origin are added to it.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out rv);
            rn.X = random.NextFloat();
            rv.X += (rn.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            rv.X += emitter.EmitterPosition.X - origin.X;
            rn.Y = random.NextFloat();
            rv.Y += (rn.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            rv.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform is applied. The result is an offset relative to
            // EmitPosition, and StepParticle also uses it as the direction for radial and
            // tangential acceleration.
            particle->Position.X = transform.A * rv.X + transform.B * rv.Y;
            particle->Position.Y = transform.C * rv.X + transform.D * rv.Y;
            // RenderPosition is set now so that a particle that is not stepped this frame, as
            // after a burst, still has a valid position to draw and to copy.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            variance = 1.0f - random.NextFloat() * 2.0f;
            float rs;
            float rc;
            // Angle is in degrees. The unit vector from CosSin is rotated by the same transform
            // and then scaled by the random speed, so Direction holds the velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out rs, out rc);
            particle->Direction.X = transform.A * rs + transform.B * rc;
            particle->Direction.Y = transform.C * rs + transform.D * rc;
            variance = 1.0f - random.NextFloat() * 2.0f;
            float rl = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= rl;
            particle->Direction.Y *= rl;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
            // SpeedInheritance adds a share of the spawning context's velocity; 0 ignores it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // ColorInheritance blends the first keyframe's color with the context's color before
            // variance is added. Example: keyframe R 1.0, context R 0.2 and inheritance 0.25 give
            // 0.75 + 0.05 = 0.8.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size uses the same blend with SizeInheritance, and RenderSizeX starts equal to
            // SizeX.
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            particle->RenderSizeX = particle->SizeX;
            variance = 1.0f - random.NextFloat() * 2.0f;
            // NextKeyFrame always rewrites FrameSpeed, so the value set here does not survive
            // spawning.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are processed before any spawning, so burst
        /// spawns are not stepped this frame, while rate spawns are stepped by their leftover time.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var frameTimeInSeconds = frameTime * 0.001f;
            var oneOverFrameTimeInSeconds = 1.0f / frameTimeInSeconds;

            layer.ElapsedTime += frameTimeInSeconds;

            // The buffer is pinned for the whole update because particles are addressed through
            // raw pointers.
            fixed(byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle5488712*)particlesData;
                var birthLayer = layer.BirthLayer;
                var deathLayer = layer.DeathLayer;

                // Gravity and wind are scaled once per frame here rather than once per particle.
                var physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // The loop body can shrink ParticlesCount and revisit slot i, so the bound is read
                // again on every pass.
                for(int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle has not reached the start time of the keyframe it is
                    // heading for.
                    if(ProcessLifeTime(&particles[i], layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], frameTimeInSeconds);
                    }
                    else
                    {
                        // The particle has reached its target keyframe, and NextKeyFrame either
                        // starts the next span or reports the end of its life.
                        if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // birthLayer.EmitterContexts is indexed by particle slot, as the copy
                            // below shows, so the context for slot i is removed together with the
                            // particle.
                            birthLayer.RemoveEmitter(i);

                            // The death context starts with PrevPosition equal to Position, so its
                            // first emissions do not spread along a path.
                            ref var emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // This roll decides once whether the context will ever emit by rate:
                            // float.MinValue keeps its ElapsedTime negative, and the rate loop
                            // skips negative ages.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                            // Removal copies the last particle into slot i. That particle has not
                            // been processed this frame yet, and i-- below makes the loop handle
                            // it next.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back this frame's time, so the re-run of ProcessLifeTime after
                            // i-- adds it only once and checks the same moment against the new
                            // keyframe. Example: boundary 0.5 s, ElapsedTime 0.48, frame 0.033:
                            // 0.513 fails, the key advances, time returns to 0.48, and the retry
                            // reaches 0.513 again.
                            particles[i].ElapsedTime -= frameTimeInSeconds;
                        }

                        i--;
                        continue;
                    }

                    // The context keeps last frame's position in PrevPosition, which gives the
                    // path that InitParticle interpolates along when this context emits.
                    ref var emitterContext1 = ref birthLayer.EmitterContexts[i];
                    emitterContext1.PrevPosition = emitterContext1.Position;
                    emitterContext1.Position = particles[i].RenderPosition;
                    emitterContext1.Direction = particles[i].Direction;
                    emitterContext1.Color.R = particles[i].ColorR;
                    emitterContext1.Color.G = particles[i].ColorG;
                    emitterContext1.Color.B = particles[i].ColorB;
                    emitterContext1.Color.A = particles[i].ColorA;
                    emitterContext1.Size.X = particles[i].RenderSizeX;
                }

                // Runs once per frame, before any InitParticle call emits through the emitter
                // function.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emittersContexts = layer.EmitterContexts;

                // Spawning stops at the smaller of the limit and the buffer capacity. A negative
                // limit wraps to a large uint and so falls back to Capacity.
                var maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
                if(maxParticles > layer.Capacity)
                {
                    maxParticles = layer.Capacity;
                }

                for(int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emittersContexts[i];

                    // Each context emits its whole pending burst at once, at its current position
                    // since delta is 0, until the limit is reached. Any count left over stays in
                    // EmitParticleCount for a later frame.
                    while(emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        // Sets the rates toward keyframe 1. Its result is not checked here, so the
                        // burst particle is counted either way.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        ref var emitterContext1 = ref birthLayer.AddEmitter();
                        emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitterContext1.PrevPosition = emitterContext1.Position;
                        emitterContext1.Direction = particles[layer.ParticlesCount].Direction;
                        emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        // Every counted new particle gets a birth context at the same index, which
                        // keeps the two arrays in step.
                        emitterContext1.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext1.EmitCount = 0.0f;
                        emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        emitterContext1.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                float emitRate = emitterEnvironment.EmissionRate;

                // EmissionRate acts as the time in seconds between spawns, and a value of 0 or
                // less turns rate emission off.
                if(emitRate > 0.0f)
                {
                    for(int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emittersContexts[i];
                        var elapsed = emitterContext.ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if(elapsed < 0) continue;

                        // Duration -1 means no end; otherwise the context emits only while its own
                        // age is within Duration.
                        if(emitterEnvironment.Duration == -1.0f || elapsed <= emitterEnvironment.Duration)
                        {
                            float emitCounter;

                            // The window is a share of the context's LifeTime, and the defaults 0
                            // and 1 skip the check. Leaving through continue also skips storing
                            // EmitCount, so time outside the window does not pile up.
                            if(emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                var startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                var endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if(emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                {
                                    continue;
                                }
                            }

                            // The counter carries leftover time between frames, and each full
                            // EmissionRate of it yields one particle.
                            emitCounter = emitterContext.EmitCount + frameTimeInSeconds;
                            while(emitCounter >= emitRate && layer.ParticlesCount < maxParticles)
                            {
                                emitCounter -= emitRate;
                                // After the subtraction, emitCounter is how long before the
                                // frame's end this spawn happened, passed as a fraction of the
                                // frame. Example: frame 0.02 s, rate 0.015, carried 0.01: the
                                // counter is 0.03, so spawns happen at 0.015 (delta 0.75) and then
                                // at 0 (delta 0).
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCounter * oneOverFrameTimeInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCounter);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if(kept)
                                {
                                    ref var emitterContext1 = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the catch-up step and Position
                                    // after it, so the new context's path covers the particle's
                                    // first motion.
                                    emitterContext1.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCounter);
                                    emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
                                    emitterContext1.Direction = particles[layer.ParticlesCount].Direction;
                                    emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
                                    emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
                                    emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
                                    emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;
                                    emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    emitterContext1.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Starting at emitCounter minus the frame time means that
                                    // adding one frame time leaves exactly the time this particle
                                    // has existed.
                                    emitterContext1.EmitCount = emitCounter - frameTimeInSeconds;
                                    emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    emitterContext1.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                    // A dropped particle is not counted, so the next spawn reuses
                                    // its slot.
                                    layer.ParticlesCount++;
                                }
                            }

                            // This is only true when the particle limit stopped the loop. The
                            // modulo drops whole intervals so no backlog builds up. Example: rate
                            // 0.01, counter 0.035 becomes 0.005.
                            if(emitCounter >= emitRate)
                            {
                                emitCounter %= emitRate;
                            }

                            emitterContext.EmitCount = emitCounter;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and compares its age with StartTimePercent of the keyframe at
        /// KeyFrameIndex times LifeTime. A false result means the boundary is reached and the
        /// caller must call NextKeyFrame.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Multiplies gravity and wind by the layer's scale into the per-frame context that
        /// StepParticle reads.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Color, size and frame move linearly at the rates
        /// NextKeyFrame set. Forces change Direction first, and Position then moves with the new
        /// Direction.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            var expr = Vector2D.Zero;
            // Radial and tangential accelerations point along and across the particle's offset
            // from EmitPosition. At zero offset there is no direction to normalize, so they are
            // left out.
            if(particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(particle->Position, out var rad);
                // (y, -x) is the radial direction turned a quarter turn, so it is perpendicular to
                // it.
                var tan = new Vector2D(rad.Y, -rad.X);
                rad.X *= particle->RadialAccel;
                rad.Y *= particle->RadialAccel;
                tan.X *= particle->TangentialAccel;
                tan.Y *= particle->TangentialAccel;
                expr.X = rad.X + tan.X;
                expr.Y = rad.Y + tan.Y;
            }

            expr.X += context->Gravity.X;
            expr.Y += context->Gravity.Y;
            // The magnetic pull grows with the distance from the particle's world position,
            // EmitPosition plus Position, to MagneticPoint.
            expr.X += (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            expr.Y += (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            // Air resistance opposes the current velocity in proportion to it.
            expr.X += -particle->Direction.X * physicsEnvironment.AirResistance;
            expr.Y += -particle->Direction.Y * physicsEnvironment.AirResistance;
            particle->Direction.X += expr.X * timeInSeconds;
            particle->Direction.Y += expr.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and never builds up in Direction, so it acts as a
            // steady drift.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // RenderPosition is pulled toward BlendPosition by the life fraction times
            // BlendAlphaMultiplier, then offset by a cubic Bezier point at the life fraction.
            // These offsets touch only RenderPosition, so Position keeps the pure physics state.
            var nge = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, nge, out particle->RenderPosition);
            var pos = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, pos, out var rf);
            Vector2D.Add(particle->RenderPosition, rf, out particle->RenderPosition);
        }

        /// <summary>
        /// Starts the span from the keyframe at KeyFrameIndex to the next one. It sets per-second
        /// rates so that each flagged property reaches the next keyframe's value, plus variance,
        /// exactly at that keyframe's start time, and returns false when the particle's life is
        /// over.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // With a single keyframe this branch is always taken, so such particles die at their
            // first boundary, looping or not. A particle with no lifetime dies even with Loopback.
            if(particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                { 
                    return false;
                }

                // Looping restarts at keyframe 0 with ElapsedTime 0, so the next span runs from
                // the start of the life.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref var key0 = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties change during this
            // span.
            var flags = key0.UpdateFlags;
            particle->KeyFrameIndex++;

            // The inverse of the seconds left until the next keyframe's start time.
            var timeDiv = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            ref var key1 = ref keyframes[particle->KeyFrameIndex];
            float variance, colorr, colorg, colorb, colora;

            if((flags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                colorr = key1.Color.R;
                // Example: ColorR 1.0, target 0.0 with no variance and 0.5 s left give a
                // DeltaColorR of -2 per second.
                particle->DeltaColorR = (colorr + key1.ColorVariance.R * variance - particle->ColorR) * timeDiv;
            }
            else
            {
                // Unflagged properties hold their current value for the whole span.
                particle->DeltaColorR = 0.0f;
            }

            if((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                colorg = key1.Color.G;
                particle->DeltaColorG = (colorg + key1.ColorVariance.G * variance - particle->ColorG) * timeDiv;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                colorb = key1.Color.B;
                particle->DeltaColorB = (colorb + key1.ColorVariance.B * variance - particle->ColorB) * timeDiv;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                colora = key1.Color.A;
                particle->DeltaColorA = (colora + key1.ColorVariance.A * variance - particle->ColorA) * timeDiv;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if((flags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (key1.Size.X + key1.SizeVariance.X * variance - particle->SizeX) * timeDiv;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // Drawn before the flag test, so both branches use the same variance value.
            variance = 1.0f - random.NextFloat() * 2.0f;

            if((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed becomes the rate that reaches the target
                // frame at the next boundary; without it, a fresh random emitter speed is used.
                particle->FrameSpeed = (key1.Frame + key1.FrameVariance * variance - particle->Frame) * timeDiv;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
            }

            return true;
        }
    }
}
