/*
 * Runs one particle layer per frame: it ages, steps and retires particles stored as packed records
 * in the layer's byte buffer, then spawns new ones from each emitter context. Update drives the
 * flow. ProcessLifeTime decides whether a particle is still inside its current keyframe span,
 * StepParticle integrates color, size, frame and motion, and NextKeyFrame sets per-second deltas
 * toward the next keyframe or ends the particle. A particle that ends becomes a new emitter
 * context in the death layer. New particles come first from each context's pending burst count and
 * then from time accumulated against the emission rate; InitParticle seeds each one, and
 * NextKeyFrame is called right after to set its first deltas.
 */
namespace Evtero.Particles.Emotion
{
    using System;
    using System.Runtime.CompilerServices;
    using Evtero;
    using Evtero.Utils;
    
    public class LayerUpdater1070843390 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets ParticlesData as a contiguous
        /// array of these records, so the buffer must hold Capacity records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);
        
        /// <summary>
        /// Fills a fresh particle from emitter settings plus random variance. Every variance uses a
        /// bias in [-1, 1], so a value V with variance W lands in [V-W, V+W]. delta picks the spawn
        /// point between the context's current position (0) and its previous position (1), which
        /// spreads particles emitted in one frame along the emitter's path.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        { 
            Vector2D random2f, randomPos;
            ref Emitter emitter = ref layer.Emitter;
            var randomBias = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomBias;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            Vector2D temp_velocity = Vector2D.Zero;
            // EmitPosition = Position + (PrevPosition - Position) * delta. For example, with
            // Position (10,0), PrevPosition (0,0) and delta 0.25, the result is (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp_velocity);
            Vector2D.Multiply(in temp_velocity, delta, out temp_velocity);
            Vector2D.Add(in emitterContext.Position, in temp_velocity, out particle->EmitPosition);
            
            // The emitter function supplies a shape offset. The code then adds a per-axis jitter
            // in [-PositionVariance, PositionVariance] and the emitter position relative to
            // origin.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out randomPos);
            random2f.X = random.NextFloat();
            randomPos.X += (random2f.X * 2 - 1f) * emitter.PositionVariance.X;
            randomPos.X += emitter.EmitterPosition.X - origin.X;
            random2f.Y = random.NextFloat();
            randomPos.Y += (random2f.Y * 2 - 1f) * emitter.PositionVariance.Y;
            randomPos.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform is applied, so Position stays an offset from
            // EmitPosition, and the physics step later works on this local offset.
            particle->Position.X = transform.A * randomPos.X + transform.B * randomPos.Y;
            particle->Position.Y = transform.C * randomPos.X + transform.D * randomPos.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            
            randomBias = 1f - random.NextFloat() * 2f;
            // Angle and AngleVariance are in degrees. The unit direction is rotated by the same
            // matrix as the position and then scaled by the randomized speed.
            var angle = MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomBias);
            MathHelper.CosSin(angle, out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            randomBias = 1f - random.NextFloat() * 2f;
            var speedRandomized = emitter.Speed + emitter.SpeedVariance * randomBias;
            particle->Direction.X *= speedRandomized;
            particle->Direction.Y *= speedRandomized;
            
            randomBias = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomBias;
            randomBias = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomBias;
            // Part of the emitter context's own velocity is added after the speed scaling, so
            // SpeedInheritance is not affected by Speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            
            // The jitter randoms from the position step are reused here. A particle's color mask
            // pixel therefore matches where it fell inside the variance box. For example, with
            // random2f.X of 0.5 and a mask width of 101, x is 50. The pixels are read as 32-bit
            // ARGB in row-major order.
            var randomX = (int)(random2f.X * (emitter.ColorMaskImageSize.Width - 1));
            var randomY = (int)(random2f.Y * (emitter.ColorMaskImageSize.Height - 1));
            var argb = (uint*)emitter.ColorMaskImage + randomX + randomY * emitter.ColorMaskImageSize.Width;
            Color src;
            src.Argb = *argb;
            ColorF srcf;
            // Maps each 0–255 channel to 0–1 so it can scale keyframe colors.
            srcf.R = src.R * .003921569f;
            srcf.G = src.G * .003921569f;
            srcf.B = src.B * .003921569f;
            srcf.A = src.A * .003921569f;
            
            randomBias = 1f - random.NextFloat() * 2f;
            // Each channel is the first keyframe's color times the mask, blended toward the
            // inherited context color by ColorInheritance (0 keeps its own, 1 takes the
            // context's), plus keyframe variance. The mask value is kept so that NextKeyFrame
            // applies it to later targets too.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = srcf.R;
            particle->ColorR *= srcf.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomBias;
            randomBias = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = srcf.G;
            particle->ColorG *= srcf.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomBias;
            randomBias = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = srcf.B;
            particle->ColorB *= srcf.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomBias;
            randomBias = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = srcf.A;
            particle->ColorA *= srcf.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomBias;
            
            randomBias = 1f - random.NextFloat() * 2f;
            // Size follows the same inheritance and variance rule as color. RenderSizeX starts
            // equal and later receives the turbulence offset.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomBias;
            particle->RenderSizeX = particle->SizeX;
            
            randomBias = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomBias;
            randomBias = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomBias;
        }
        
        /// <summary>
        /// frameTime is in milliseconds. The first pass ages and steps live particles and retires
        /// finished ones. The second pass spawns pending bursts, and the third spawns particles by
        /// emission rate. All passes share one pinned pointer into ParticlesData.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * .001f;
            // Used to turn leftover emission time into the spawn fraction handed to InitParticle.
            var invTimeSeconds = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            
            fixed (byte* data = layer.ParticlesData)
            {
                Particle13877320* particles = (Particle13877320*)data;
                var deathLayer = layer.DeathLayer;
                
                // A single per-frame physics context holds the scaled gravity and wind and the
                // layer time, and every StepParticle call this frame shares it.
                var physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle is stepped only while it has not yet reached the start time of
                    // the keyframe it is heading to.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
                    }
                    //  remove particle.
                    else
                    {
                        // When no further keyframe can be taken, the particle dies. It is swapped
                        // with the last record and the count shrinks, so the array stays dense
                        // with no holes.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The dead particle's final render state seeds a death-layer emitter,
                            // which releases InitialParticleCount particles at once from that
                            // spot.
                            ref var ctx = ref deathLayer.AddEmitter();
                            ctx.Position = particles[i].RenderPosition;
                            ctx.PrevPosition = ctx.Position;
                            ctx.Direction = particles[i].Direction;
                            ctx.Color.R = particles[i].ColorR;
                            ctx.Color.G = particles[i].ColorG;
                            ctx.Color.B = particles[i].ColorB;
                            ctx.Color.A = particles[i].ColorA;
                            ctx.Size.X = particles[i].RenderSizeX;
                            ctx.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            ctx.EmitCount = 0;
                            ctx.LifeTime = particles[i].LifeTime;
                            // This random roll decides whether the new context also emits over
                            // time. Single.MinValue keeps its elapsed time negative.
                            ctx.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : Single.MinValue;
    
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The subtraction cancels the addition ProcessLifeTime makes when
                            // index i is processed again, so the same elapsed time is tested
                            // against the new keyframe boundary.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        
                        // Index i is processed again. It holds either the same particle with its
                        // new keyframe or the record swapped in from the end, which has not been
                        // processed this frame. If the removed particle was the last one, the loop
                        // ends because the count now equals i.
                        i--;
                    }
                }
                
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                
                var emitterContexts = layer.EmitterContexts;
                // The configured limit is clamped to the buffer capacity, so spawn writes never go
                // past the allocated records.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                
                // Burst spawns use delta 0, which places them at the context's current position.
                // These particles are not stepped until the next frame. The return value of
                // NextKeyFrame is ignored here, so a new particle always counts.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var ctx = ref emitterContexts[i];
                    while (ctx.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref ctx, in origin, in transform, &particles[layer.ParticlesCount], 0);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        ctx.EmitParticleCount--;
                    }
                }
                
                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                var emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var ctx = ref emitterContexts[i];
                        var currentTime = ctx.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (currentTime < 0) continue;
                        // A Duration of -1 means the context emits over time with no end.
                        if (emitterEnvironment.Duration == -1f || currentTime <= emitterEnvironment.Duration)
                        {
                            // The window is a fraction of the context's LifeTime, and the check is
                            // skipped for the default 0..1. Outside the window the loop continues
                            // before EmitCount is stored, so time spent there does not build up
                            // toward later emissions.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                var startTime = emitterEnvironment.StartEmitTimePercent * ctx.LifeTime;
                                var endTime = emitterEnvironment.EndEmitTimePercent * ctx.LifeTime;
                                if (ctx.ElapsedTime < startTime || ctx.ElapsedTime > endTime)
                                {
                                    continue;
                                }
                            }
                            
                            // emissionRate acts as seconds per particle. For example, a carry of
                            // 0.002, a frame of 0.016 and a rate of 0.005 give 0.018. The loop
                            // then spawns at leftovers 0.013, 0.008 and 0.003, with deltas of
                            // about 0.81, 0.5 and 0.19, and carries 0.003 into the next frame.
                            var emitCount = ctx.EmitCount + timeInSeconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                // The leftover time divided by the frame time places the particle
                                // proportionally between this frame's and the last frame's emitter
                                // positions.
                                InitParticle(random, layer, ref ctx, in origin, in transform, &particles[layer.ParticlesCount], emitCount * invTimeSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                // The particle is advanced by its leftover time. If that time
                                // passes a keyframe, the particle moves on to its next keyframe as
                                // a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // The particle is stepped by its own leftover time, so earlier
                                    // spawns in the frame have moved further.
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            
                            // This is reached only when the particle limit stopped the loop. It
                            // drops the whole intervals, so the backlog never grows past one
                            // interval while the layer is full.
                            if (emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }
                            ctx.EmitCount = emitCount;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// While a particle is being stepped, KeyFrameIndex points at the target keyframe, because
        /// NextKeyFrame has already advanced it. For example, with LifeTime 2 s and a target
        /// StartTimePercent of 0.5, the particle stays in this span until its elapsed time reaches
        /// 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        
        /// <summary>
        /// Gravity and wind are scaled per axis by the layer scale once per frame, not once per
        /// particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        
        /// <summary>
        /// Color, size and frame advance linearly by the deltas NextKeyFrame set. Motion uses the
        /// new velocity to move the position within the same step. Render position and size then
        /// receive the blend and turbulence offsets on top of the simulated state.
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
            
            Vector2D acceleration = Vector2D.Zero;
            // Radial acceleration points along the local offset from the emit point, and
            // tangential acceleration is perpendicular to it, at (Y, -X). Both are skipped at the
            // exact emit point because a zero vector has no direction.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D normalized = default;
                Vector2D.Normalize(in particle->Position, out normalized);
                var tangential = new Vector2D(normalized.Y, -normalized.X);
                normalized.X *= particle->RadialAccel;
                normalized.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                acceleration.X = normalized.X + tangential.X;
                acceleration.Y = normalized.Y + tangential.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            
            Vector2D magnetlocalVelocity, magnetForce;
            // The pull is proportional to the distance from the particle's absolute position to
            // MagneticPoint. The value stored in magnetForce is a drag term opposing the current
            // velocity, scaled by AirResistance.
            magnetlocalVelocity.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetlocalVelocity.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magnetlocalVelocity, out acceleration);
            magnetForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            magnetForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in magnetForce, out acceleration);
            
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts the position directly and never enters the velocity, so it does not
            // build up over time.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The render position is drawn toward BlendPosition in proportion to the fraction of
            // lifetime elapsed, times BlendAlphaMultiplier.
            var blendRate = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendRate, out particle->RenderPosition);
            
            // The turbulence map is sampled at the render position, scrolled by
            // TurbulenceEvolution over the layer's elapsed time. Taking the absolute value keeps
            // the coordinates non-negative before wrapping.
            var blendX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            var blendY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            blendX = blendX < 0 ? -blendX : blendX;
            blendY = blendY < 0 ? -blendY : blendY;
            var blendXDiv = blendX / physicsEnvironment.TurbulenceMapImageSize.Width;
            var blendYDiv = blendY / physicsEnvironment.TurbulenceMapImageSize.Height;
            blendX = blendX - blendXDiv * physicsEnvironment.TurbulenceMapImageSize.Width;
            blendY = blendY - blendYDiv * physicsEnvironment.TurbulenceMapImageSize.Height;  
            // The map repeats as mirrored tiles: odd tiles are read in reverse. For example, with
            // width 64 and blendX 70, the tile is 1 and the remainder 6, so the column becomes 6 +
            // (63 - 12) = 57.
            blendX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (blendX << 1)) * (blendXDiv & 1);
            blendY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (blendY << 1)) * (blendYDiv & 1);
    
            // Turbulence ramps in linearly over TurbulenceFadeInTime seconds of the particle's
            // age, then stays at full strength.
            var fadeInScale = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeInScale > 1f)
            {
                fadeInScale = 1f;
            }
     
            byte* turbulenceMapImage = (byte*)physicsEnvironment.TurbulenceMapImage;
            Vector2D blend;
            blend.X = *(turbulenceMapImage + blendX + blendY * physicsEnvironment.TurbulenceMapImageSize.Width);
            // The Y component is read from the vertically mirrored row of the same map, so one
            // grayscale map gives two different offsets.
            blend.Y = *(turbulenceMapImage + blendX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - blendY) * physicsEnvironment.TurbulenceMapImageSize.Width);
            Vector2D.Multiply(in blend, 2.0f / 255.0f, out blend);    // color to float.
            Vector2D.Subtract(in blend, 1, out blend); // color disallowed negative value, convert to [-1, 1]
            Vector2D newCoode = default;
            Vector2D.Multiply(in blend, physicsEnvironment.TurbulenceAffectPosition * fadeInScale, out newCoode);   // fade in
            Vector2D.Add(in particle->RenderPosition, in newCoode, out particle->RenderPosition);
            
            var newSizeIndex = physicsEnvironment.TurbulenceAffectSize * fadeInScale;   // fade in
            // Only the X sample drives the size offset, and the render size is clamped at zero so
            // turbulence can never make it negative.
            particle->RenderSizeX += blend.X * newSizeIndex;
            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }
        }
        
        /// <summary>
        /// Moves the particle onto its next keyframe and sets the per-second rates that bring each
        /// flagged channel from its current value to the next keyframe's randomized value by that
        /// keyframe's start time. It returns false when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // At the last keyframe the particle either ends (false) or restarts its keyframe cycle
            // with its timer reset. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Loopback
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                
                // Restarting at index 0 means the increment below targets keyframe 1 again.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            
            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so that keyframe decides which channels
            // change over the coming span.
            var updateFlags = keyframe.UpdateFlags;
            
            particle->KeyFrameIndex++;
            
            ref var nextFrame = ref keyframes[particle->KeyFrameIndex];
            // This is the reciprocal of the seconds left until the next keyframe. For example,
            // ColorR going from 1.0 to 0.2 with 0.5 s left gives a delta of -1.6 per second.
            var timeDist = 1.0f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float randomBias;
            float nextRandomized;
            
            //  color r
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                randomBias = 1f - random.NextFloat() * 2f;
                // The target color is scaled by the mask sampled at spawn, so the mask tint lasts
                // through every keyframe.
                nextRandomized = nextFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (nextRandomized + nextFrame.ColorVariance.R * randomBias - particle->ColorR) * timeDist;
            }
            else
            {
                // A cleared flag freezes the channel at its current value for this span.
                particle->DeltaColorR = 0;
            }
            
            //  color g
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randomBias = 1f - random.NextFloat() * 2f;
                nextRandomized = nextFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (nextRandomized + nextFrame.ColorVariance.G * randomBias - particle->ColorG) * timeDist;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            
            //  color b
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randomBias = 1f - random.NextFloat() * 2f;
                nextRandomized = nextFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (nextRandomized + nextFrame.ColorVariance.B * randomBias - particle->ColorB) * timeDist;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            
            //  color a
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randomBias = 1f - random.NextFloat() * 2f;
                nextRandomized = nextFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (nextRandomized + nextFrame.ColorVariance.A * randomBias - particle->ColorA) * timeDist;
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            
            //  size
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomBias = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * randomBias - particle->SizeX) * timeDist;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            
            //  sprite
            randomBias = 1f - random.NextFloat() * 2f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * randomBias - particle->Frame) * timeDist;
            }
            else
            {
                // Without the Frame flag, the frame speed is re-rolled from the emitter's base
                // speed and variance, not interpolated toward a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomBias;
            }
            
            return true;
        }
    }
}
