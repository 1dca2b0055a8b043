/*
 * Advances one particle layer by one frame. Live particles age through keyframe segments and move,
 * and each survivor's state is copied into the matching emitter context of the birth layer. New
 * particles are spawned from this layer's own emitter contexts, first as bursts and then at a
 * fixed time interval. Particles sit in a pinned byte buffer viewed as Particle5488712 records,
 * and particle i is paired with BirthLayer emitter context i, so each add or removal here goes
 * with an AddEmitter or RemoveEmitter call there. NextKeyFrame sets per-second rates toward the
 * next keyframe, ProcessLifeTime reports when that keyframe is reached, and StepParticle applies
 * those rates plus forces and render offsets.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2136196589 : LayerUpdater
    {
        /// <summary>
        /// The byte size of one particle record. Update reads layer.ParticlesData as an array of
        /// this struct, so the buffer is walked in steps of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, the layer's first keyframe and the
        /// spawning emitter context. delta is the fraction of the frame since the particle was
        /// born: 0 for bursts, and emitCount * ratio for rate emission.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform,
            Particle5488712* particle, float delta)
        {
            Vector2D pos;
            ref Emitter emitter = ref layer.Emitter;
            float t;
             
            
            // t = 1 - 2r turns one random draw into a signed factor for the variance. For example
            // r = 0.25 gives t = 0.5, so LifeTime 2 with LifeTimeVariance 0.5 yields 2.25.
            t = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
                        
            // EmitPosition is placed back along the emitter's last move by delta. For example,
            // Position (10,0), PrevPosition (0,0) and delta 0.25 give (7.5,0), so particles
            // spawned earlier in the frame start nearer where the emitter was.
            Vector2D distance = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out distance);
            Vector2D.Multiply(in distance, delta, out distance);
            Vector2D.Add(in emitterContext.Position, in distance, out particle->EmitPosition);
            
            // The emitter function gives a spawn offset, which is then jittered by
            // PositionVariance and shifted by the emitter position relative to origin. The
            // distance variable is reused only as scratch for the random draws here.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out pos);

            // r * 2 * V - V spreads the offset across [-V, V] for r in [0, 1]. For example V = 4
            // and r = 0.75 adds 2.
            pos.X += (distance.X = random.NextFloat()) * 2 * emitter.PositionVariance.X - emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;
             
            pos.Y += (distance.Y = random.NextFloat()) * 2 * emitter.PositionVariance.Y - emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;
            
            // Only the 2x2 linear part of the transform is applied. Any translation comes from
            // EmitPosition, which the render position adds on the next lines.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
            
            // RenderPosition is always rebuilt as EmitPosition + Position. Position therefore
            // stays an offset from the spawn point, and the radial and tangential forces in
            // StepParticle work on that offset.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            
            // The launch direction points from -DirectionOrigin toward the spawn offset. For
            // example, offset (3,4) with DirectionOrigin (0,0) normalises to (0.6,0.8).
            pos.X += emitter.DirectionOrigin.X;
            pos.Y += emitter.DirectionOrigin.Y;
            // A zero vector is left as is rather than normalised, so such a particle gets no
            // launch speed and moves only by inherited speed and forces.
            if (pos.X != 0 || pos.Y != 0)
            {
                Vector2D.Normalize(in pos, out pos);
            }
            
            particle->Direction.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Direction.Y = transform.C * pos.X + transform.D * pos.Y;
            
            // Direction holds the velocity vector, not a unit direction. After normalising, it is
            // scaled to a randomised speed.
            t = 1 - random.NextFloat() * 2;
            float velocity = emitter.Speed  + emitter.SpeedVariance * t;
            particle->Direction.X *=  velocity;
            particle->Direction.Y *=  velocity;
            
            t = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;

            t = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;

            // A share of the emitting context's motion is added on top, so particles from a moving
            // parent carry some of its velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            t = 1 - random.NextFloat() * 2;
            // Each colour channel blends the first keyframe colour with the parent's colour by
            // ColorInheritance, then adds variance. For example, keyframe R 1, parent R 0 and
            // inheritance 0.25 give 0.75 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t;

            t = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;

            t = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t;

            t = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * t;

            t = 1 - random.NextFloat() * 2;
            // RenderSizeX starts equal to SizeX. StepParticle perturbs only RenderSizeX, so
            // turbulence never builds up in SizeX.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
            particle->RenderSizeX = particle->SizeX;

            t = 1 - random.NextFloat() * 2;
            // Frame and FrameSpeed are set here. NextKeyFrame may then replace FrameSpeed when the
            // first keyframe has the Frame flag.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t;

            t = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
        }
        
        /// <summary>
        /// frameTime is in milliseconds. The work runs in three passes: step or retire live
        /// particles, emit bursts, then emit by interval.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale,
            float frameTime)
        {
            // ratio converts seconds into a fraction of this frame, for the emit-position
            // interpolation in InitParticle.
            float timeInSeconds = frameTime * 0.001f;
            float ratio = 1 / timeInSeconds;

            // This layer clock drives the turbulence evolution for every particle in StepParticle.
            layer.ElapsedTime += timeInSeconds;

            // The byte buffer is pinned so it can be used as a typed pointer for the whole update.
            // Particle pointers must not escape this block.
            fixed (byte* basePtr = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*) basePtr;
                // BirthLayer's emitter contexts are indexed in step with this layer's particles.
                // Context i follows particle i and lets the birth layer spawn its particles from
                // it.
                Layer newLayer = layer.BirthLayer;

                // Gravity and wind are scaled once per frame into this stack context, which
                // StepParticle shares for all particles.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // While the particle has not reached its current target keyframe, it is just
                    // integrated. Crossing the keyframe's start time sends it to the keyframe
                    // logic below.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
                    }
                    else
                    {
                        // A false result means the particle is finished. It is removed by moving
                        // the last particle into slot i and shrinking the count, so order is not
                        // kept.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            newLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Re-runs slot i: after a keyframe advance the same particle is checked
                        // against its next keyframe, and after a removal the particle swapped in
                        // from the end still needs its update this frame. The time is taken back
                        // before the retry, so elapsed time grows by timeInSeconds only once per
                        // frame.
                        i--;
                        continue;
                    }

                    // The surviving particle's state is mirrored into its birth-layer context.
                    // PrevPosition keeps last frame's position, and the birth layer's InitParticle
                    // uses it to spread spawns along the path.
                    ref EmitterContext emitterContext = ref newLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;

                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;

                    emitterContext.Size.X = particles[i].RenderSizeX;
                }

                // Prepare runs once before any emission this frame, since InitParticle calls Emit
                // for every new particle.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                
                var emitterContexts = layer.EmitterContexts;
                // The cast and clamp cap emission at the buffer capacity. A negative ParticleLimit
                // becomes a large unsigned value and is clamped to Capacity too.
                uint particleLimit = (uint) layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                
                // Burst pass: each context emits its pending EmitParticleCount at once, as long as
                // the limit allows. Any remainder waits for a later frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 &&
                           layer.ParticlesCount < particleLimit)
                    {
                        // delta 0 puts a burst particle exactly at the context's current position.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform,
                            particles + (int) layer.ParticlesCount, 0);

                        // Sets the per-second rates toward keyframe 1. Its result is not checked
                        // here, so the particle is always counted.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames,
                            particles + (int) layer.ParticlesCount);

                        // Each new particle gets its own birth-layer context, starting with no
                        // motion history (PrevPosition equals Position). It is given the birth
                        // layer's initial burst count.
                        ref EmitterContext newEmitterContext  = ref newLayer.AddEmitter();
                        newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        newEmitterContext.PrevPosition = newEmitterContext.Position;
                        newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        newEmitterContext.EmitParticleCount = newLayer.EmitterEnvironment.InitialParticleCount;
                        newEmitterContext.EmitCount = 0;
                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // A failed probability roll sets elapsed time to float.MinValue. That
                        // keeps the emitter below zero, which the rate loop skips, so it
                        // never emits at a rate.
                        newEmitterContext.ElapsedTime = (random.NextFloat() <= newLayer.EmitterEnvironment.EmitProbability)
                            ? 0
                            : float.MinValue;

                        // The count is raised only after the slot at the old count has been fully
                        // set up. Until then, ParticlesCount indexes the particle being built.
                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the time between emissions in seconds, not a count per
                // second. EmitCount stores the time banked toward the next particle.
                var emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // Each context's own clock advances even when it does not emit this frame.
                        // This is what moves it through Duration and the emit window.
                        var elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means the context emits for as long as it lives.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            float emitCount;

                            // The emit window is a share of the parent particle's lifetime. For
                            // example, LifeTime 2 with percents 0.25 and 0.75 allows emission from
                            // 0.5 s to 1.5 s.
                            if (emitterEnvironment.StartEmitTimePercent != 0 ||
                                emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime ||
                                    emitterContext.ElapsedTime > endEmitTime)
                                {
                                    // Outside the window the banked time is left unchanged, so
                                    // time spent outside the window adds no emissions.
                                    continue;
                                }
                            }

                            // Banked time plus this frame. For example, rate 0.02 with 0.01 banked
                            // and a 0.05 s frame gives 0.06. The loop then emits three particles
                            // at leftovers 0.04, 0.02 and 0, ending with 0 banked.
                            emitCount = emitterContext.EmitCount + timeInSeconds;

                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;

                                InitParticle(random, layer, ref emitterContext,
                                    in origin, in transform,
                                    particles + layer.ParticlesCount, emitCount * ratio);

                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames,
                                    particles + layer.ParticlesCount);

                                // The particle is pre-aged by its leftover time, so it starts
                                // partway into its motion. If that time passes a keyframe, the
                                // particle moves on to its next keyframe as a live particle does,
                                // and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // PrevPosition is taken before the pre-age step and Position
                                    // after it, so the new context sees the motion covered during
                                    // the leftover time.
                                    ref EmitterContext newEmitterContext = ref newLayer.AddEmitter();
                                    newEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, context,particles + layer.ParticlesCount, emitCount);
                                    newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    newEmitterContext.EmitParticleCount =
                                        newLayer.EmitterEnvironment.InitialParticleCount;
                                    // The value is negative by one frame. Adding one frame's time
                                    // brings it back to the particle's pre-aged time, so the
                                    // child's emission clock matches the particle's age.
                                    newEmitterContext.EmitCount = emitCount - timeInSeconds;
                                    newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    newEmitterContext.ElapsedTime =
                                        (random.NextFloat() <= newLayer.EmitterEnvironment.EmitProbability)
                                            ? 0
                                            : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stops emission early, the backlog is cut to less than
                            // one interval. For example, 0.07 with rate 0.02 becomes 0.01, so it
                            // is not all released later.
                            if (emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Ages the particle and returns true while its elapsed time is below the start time of the
        /// keyframe it is heading to. For example, LifeTime 2 and StartTimePercent 0.5 give a limit
        /// of 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are both scaled by the layer scale, so forces match the scaled
            // drawing.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        
         /// <summary>
         /// Integrates one particle over timeInSeconds. Keyframe rates change colour, size and
         /// frame, forces change velocity and then position, and render-only offsets are added
         /// afterwards.
         /// </summary>
         protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            // The colour, size and frame rates are set by NextKeyFrame, so these values move in a
            // straight line between keyframes.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
  
            // Radial and tangential acceleration use the offset from the emit point. At a zero
            // offset there is no defined direction, so both are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D normalisedPosition = default;
                Vector2D.Normalize(in particle->Position, out normalisedPosition);
                // (y, -x) is the offset turned a quarter-turn. A positive TangentialAccel
                // therefore pushes the particle around the emit point.
                Vector2D tangent = new Vector2D(normalisedPosition.Y, -normalisedPosition.X);

                normalisedPosition.X *= particle->RadialAccel;
                normalisedPosition.Y *= particle->RadialAccel;

                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;

                acceleration.X = normalisedPosition.X + tangent.X;
                acceleration.Y = normalisedPosition.Y + tangent.Y;
            }

            acceleration.X += context->Gravity.X;             
            acceleration.Y += context->Gravity.Y;
               
            Vector2D magneticAccel;
            // This pull grows with the distance from the unblended particle position to
            // MagneticPoint. The blend, Bezier and turbulence offsets play no part in it.
            magneticAccel.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAccel.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticAccel, out acceleration);
                     
            Vector2D resistance;
            // Air resistance works against the current velocity in proportion to its size.
            resistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in resistance, out acceleration);            
                       
            // Velocity is updated before position, and the new velocity moves the particle in the
            // same step.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            
            // Wind moves the position directly and is never stored in the velocity, so air
            // resistance does not slow it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            
            // Render position is rebuilt from the physical position every step. The blend, Bezier
            // and turbulence offsets below therefore never build up across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            
            // The pull toward BlendPosition grows with the life fraction times
            // BlendAlphaMultiplier.
            var mixPercent = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, mixPercent, out particle->RenderPosition);
           
            var percent = particle->ElapsedTime / particle->LifeTime;
            Vector2D cubic = default;
            // Adds a Bezier-curve offset sampled at the particle's life fraction.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, percent,
                out cubic);
            Vector2D.Add(in particle->RenderPosition, in cubic, out particle->RenderPosition);
           
            {
                // The turbulence map is sampled at the render position, shifted over time by
                // TurbulenceEvolution and the layer clock. Negative coordinates are folded to
                // positive ones.
                var x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
                var y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
                x = (x < 0) ? -x : x;
                y = (y < 0) ? -y : y;
                // EventMapX and EventMapY are the tile numbers, and tx and ty are the coordinates
                // within the tile.
                var EventMapX = (x / physicsEnvironment.TurbulenceMapImageSize.Width);
                var EventMapY = (y / physicsEnvironment.TurbulenceMapImageSize.Height);
                var tx = x - EventMapX * physicsEnvironment.TurbulenceMapImageSize.Width;
                var ty = y - EventMapY * physicsEnvironment.TurbulenceMapImageSize.Height;
                // Odd tiles are mirrored so the map repeats without seams. For example, width 64
                // and x 70 give tile 1 and tx 6, which becomes 63 - 6 = 57.
                tx += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (tx << 1)) * (EventMapX & 0x01);
                ty += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (ty << 1)) * (EventMapY & 0x01);
                // Turbulence fades in linearly over TurbulenceFadeInTime and then stays at full
                // strength.
                var affectSizeCurrent = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
                if (affectSizeCurrent > 1 ) affectSizeCurrent = 1;
                var pBuffer = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
                Vector2D turbulenceDest;
                // X comes from row ty and Y from the mirrored row, both read from the same
                // single-byte-per-pixel map.
                turbulenceDest.X = pBuffer[(    ty)                                             *physicsEnvironment.TurbulenceMapImageSize.Width + tx    ];
                turbulenceDest.Y = pBuffer[(physicsEnvironment.TurbulenceMapImageSize.Height-1-ty)*physicsEnvironment.TurbulenceMapImageSize.Width + tx    ];
                // Maps a byte to [-1, 1]. For example, 0 gives -1 and 255 gives 1.
                Vector2D.Multiply(in turbulenceDest, 1f/127.5f, out turbulenceDest);
                Vector2D.Subtract(in turbulenceDest, 1, out turbulenceDest);
                Vector2D rpDis = default;
                Vector2D.Multiply(in turbulenceDest, physicsEnvironment.TurbulenceAffectPosition*affectSizeCurrent, out rpDis);
                Vector2D.Add(in particle->RenderPosition, in rpDis, out particle->RenderPosition);
                
                // The X turbulence value also changes the drawn size, which is held at zero or
                // above.
                float radius = physicsEnvironment.TurbulenceAffectSize * affectSizeCurrent;
                particle->RenderSizeX += turbulenceDest.X * radius;
                if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;
                
            }           
        }
        
        /// <summary>
        /// Moves the particle to its next keyframe. Each flagged channel gets a per-second rate
        /// that takes its current value to the next keyframe's value, with variance, by that
        /// keyframe's start time. Returns false when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // At the last keyframe there is no next frame to interpolate to. Looping restarts at
            // keyframe 0 and resets elapsed time, so the particle lives again. A particle with no
            // lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                // On loop, the current colour and size are kept. The new rates lead from those
                // values toward keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            float inverseTimeInSeconds;

            float randScalar;

            ref KeyFrame2 frame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, not the one being reached.
            var updateFlags = frame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 nextFrame = ref keyframes[particle->KeyFrameIndex];

            // This is one over the seconds left until the next keyframe starts. For example, start
            // 0.5 with LifeTime 2 and elapsed 0.2 gives 1/0.8.
            inverseTimeInSeconds =
                1 / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            {
                if ((updateFlags & ParticlesFlags.ColorR) != 0)
                {
                    randScalar = 1 - random.NextFloat() * 2;

                    float value = nextFrame.Color.R;
                    
                    // For example, current R 0.2, target 1.0 with no variance and 0.8 s left give
                    // a rate of 1.0 per second.
                    particle->DeltaColorR = ((value + (nextFrame.ColorVariance.R * randScalar)) - particle->ColorR) *
                                            inverseTimeInSeconds;
                }
                else
                {
                    // An unflagged channel keeps its value through the whole segment.
                    particle->DeltaColorR = 0.0f;
                }    
            }
            {
                if ((updateFlags & ParticlesFlags.ColorG) != 0)
                {
                    randScalar = 1 - random.NextFloat() * 2;

                    float value = nextFrame.Color.G;
                    
                    particle->DeltaColorG = ((value + (nextFrame.ColorVariance.G * randScalar)) - particle->ColorG) *
                                            inverseTimeInSeconds;
                }
                else
                {
                    particle->DeltaColorG = 0.0f;
                }    
            }
            {
                if ((updateFlags & ParticlesFlags.ColorB) != 0)
                {
                    randScalar = 1 - random.NextFloat() * 2;

                    float value = nextFrame.Color.B;
                    
                    particle->DeltaColorB = ((value + (nextFrame.ColorVariance.B * randScalar)) - particle->ColorB) *
                                            inverseTimeInSeconds;
                }
                else
                {
                    particle->DeltaColorB = 0.0f;
                }    
            }
            {
                if ((updateFlags & ParticlesFlags.ColorA) != 0)
                {
                    randScalar = 1 - random.NextFloat() * 2;

                    float value = nextFrame.Color.A;
                    
                    particle->DeltaColorA = ((value + (nextFrame.ColorVariance.A * randScalar)) - particle->ColorA) *
                                            inverseTimeInSeconds;
                }
                else
                {
                    particle->DeltaColorA = 0.0f;
                }    
            }
            {
                if ((updateFlags & ParticlesFlags.SizeX) != 0)
                {
                    randScalar = 1 - random.NextFloat() * 2;

                    float value = nextFrame.Size.X;
                    
                    particle->DeltaSizeX = ((value + (nextFrame.SizeVariance.X * randScalar)) - particle->SizeX) *
                                            inverseTimeInSeconds;
                }
                else
                {
                    particle->DeltaSizeX = 0.0f;
                }    
            }
            {
                // This draw happens whether or not the Frame flag is set.
                randScalar = 1 - random.NextFloat() * 2;
                
                if ((updateFlags & ParticlesFlags.Frame) != 0)
                {
                    float value = nextFrame.Frame;

                    particle->FrameSpeed = ((value + (nextFrame.FrameVariance * randScalar)) - particle->Frame) *
                                            inverseTimeInSeconds;
                }
                else
                {
                    // Without the Frame flag, the frame plays at a freshly randomised emitter
                    // speed instead of moving toward a target frame.
                    particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * randScalar);
                }                
            }
                

            return true;
        }
    }
}
