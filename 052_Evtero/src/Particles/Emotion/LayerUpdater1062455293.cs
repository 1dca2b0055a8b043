/*
 * Advances one particle layer per frame and spawns new particles into it, storing particles as
 * fixed-size records inside the layer's byte buffer. Update first ages every live particle through
 * its keyframes with ProcessLifeTime, StepParticle and NextKeyFrame, removing finished ones. It
 * then emits new particles from this layer's emitter contexts, first as an initial burst and then
 * at a time-based rate. Each live particle owns a context in the birth layer at the same index as
 * its record, refreshed every frame, so a following layer can emit from it.
 */
using System;
using Evtero.Components;
using Evtero.Utils;
using static Evtero.Particles.Emotion.ParticlesFlags;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater bound to the Particle5488712 record layout; every pointer and size here
    /// assumes that struct.
    /// </summary>
    public class LayerUpdater1062455293 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets layer.ParticlesData as a packed
        /// array of records this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);
        
        /// <summary>
        /// Fills a fresh particle from the emitter settings and its source context; delta picks the
        /// emit point between the context's current position (0) and previous position (1), so
        /// particles emitted earlier within a frame start nearer where the source was.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin,
            in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D polarVelocity;
            float delta2;
            Vector2D temp;
                    
            

            ///--- Particles ---///
            delta2 = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * delta2;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            
            
            ///--- EmitPosition ---///
            temp = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta; e.g. Position (10,0),
            // PrevPosition (0,0), delta 0.25 gives (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
            Vector2D.Multiply(in temp, delta, out temp);
            Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);
                    

            
            ///--- Cartesian Position + Transformation ---///
            emitter.Function.Function(random, emitter, out polarVelocity);
            temp.X = random.NextFloat();
            // Adds jitter of up to ±PositionVariance per axis, then the emitter position relative
            // to origin.
            polarVelocity.X += ((temp.X * 2) - 1) * emitter.PositionVariance.X;
            polarVelocity.X += emitter.EmitterPosition.X - origin.X;
            temp.Y = random.NextFloat();
            polarVelocity.Y += ((temp.Y * 2) - 1) * emitter.PositionVariance.Y;
            polarVelocity.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies only the 2x2 part of the transform (A, B, C, D), so Position stays an offset
            // from EmitPosition; the render position is their sum.
            particle->Position.X = transform.A * polarVelocity.X + transform.B * polarVelocity.Y;
            particle->Position.Y = transform.C * polarVelocity.X + transform.D * polarVelocity.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            


            ///--- Cartesian Direction + Transformation ---///
            delta2 = 1 - random.NextFloat() * 2;
            // Angle and variance are in degrees, converted before taking the unit direction, which
            // is then rotated by the same transform as the position.
            CosSin(ToRadians(emitter.Angle + emitter.AngleVariance * delta2), out var x, out var y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            
            
            ///--- Speed ---///
            delta2 = 1 - random.NextFloat() * 2;
            var speed = emitter.Speed + emitter.SpeedVariance * delta2;
            // Scaling the unit direction by speed turns Direction into the particle's velocity,
            // which StepParticle integrates.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            
            
            ///--- RadialAccel ---///
            delta2 = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * delta2;


            
            ///--- TangentialAccel ---///
            delta2 = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * delta2;
                    

            
            ///--- SpeedInheritance ---///
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            
            
            ///--- ColorR ---///
            delta2 = 1 - random.NextFloat() * 2;
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // Blends keyframe colour with the source's colour; e.g. keyframe 1.0, source 0.5,
            // ColorInheritance 0.25 gives 0.875 before the variance is added.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * delta2;

            
            
            ///--- ColorG ---///
            delta2 = 1 - random.NextFloat() * 2;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * delta2;

            
            
            ///--- ColorB ---///
            delta2 = 1 - random.NextFloat() * 2;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * delta2;

            
            
            ///--- ColorA ---///
            delta2 = 1 - random.NextFloat() * 2;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * delta2;
            
            

            ///--- SizeX ---///
            delta2 = 1 - random.NextFloat() * 2;
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * delta2;
            // RenderSizeX starts equal to SizeX; only the render copy takes the turbulence offset,
            // so the animated size is not disturbed by it.
            particle->RenderSizeX = particle->SizeX;
            


            ///--- Frame ---///
            delta2 = 1 - random.NextFloat() * 2;
            // Frame and FrameSpeed set here are starting values; NextKeyFrame may replace
            // FrameSpeed when the first segment is set up.
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * delta2;

            
            ///--- FrameSpeed ---///
            delta2 = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * delta2;
        }

        /// <summary>
        /// Runs in a fixed order: age existing particles, emit initial bursts, then emit by rate;
        /// new particles are appended after the survivors so they are not aged twice.
        /// </summary>
        public override unsafe void Update(
            Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds; second is the step in seconds and realTime its
            // inverse, used to turn leftover seconds into a fraction of this frame.
            var second = frameTime * 0.001f;            
            var realTime = 1f / second;

            // Pins the particle buffer so the raw pointers below stay valid for the whole update.
            fixed (byte* particlePointer = layer.ParticlesData)
            {
                var particles = (Particle5488712*)particlePointer;
            
                // The birth layer holds one emitter context per particle of this layer, at the
                // same index, which lets particles act as emitters for another layer.
                var inputLayer = layer.BirthLayer;
                var emitter = layer.Emitter;
                #region Existing Particles
                
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the step and reports whether the particle is still
                    // before its target keyframe; only then is it simulated this frame.
                    if (ProcessLifeTime(&particles[i], emitter.KeyFrames, second)) 
                        StepParticle(emitter, &particles[i], second);
                    
                    else
                    {
                        // Segment finished: either advance to the next keyframe or, if none
                        // remains, remove the particle by moving the last record into slot i and
                        // dropping the matching birth context.
                        if (!NextKeyFrame(random, emitter, &particles[i]))
                        {
                            inputLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                            particles[i].ElapsedTime -= second;

                        // Re-runs index i, which now holds either the same particle on its new
                        // segment or the record moved in from the end.
                        i--;
                        continue;
                    }

                    // Refreshes this particle's birth context; PrevPosition keeps last frame's
                    // position so the next layer can interpolate emission along the motion.
                    ref var context = ref inputLayer.EmitterContexts[i];
                    context.PrevPosition = context.Position;
                    context.Position = particles[i].RenderPosition;
                    context.Direction = particles[i].Direction;
                    context.Color.R = particles[i].ColorR;
                    context.Color.G = particles[i].ColorG;
                    context.Color.B = particles[i].ColorB;
                    context.Color.A = particles[i].ColorA;
                    context.Size.X = particles[i].SizeX;
                }

                #endregion
                #region New Particles

                // These are this layer's own source contexts, one per emitter feeding it, as
                // opposed to the birth contexts written for its particles.
                var emitterContexts = layer.EmitterContexts;
                // The emitter's limit is capped at the buffer capacity, so writes at
                // ParticlesCount never pass the end of the record array.
                uint particleLimit = (uint)emitter.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    ref var context = ref emitterContexts[i];
                    // Initial burst: spends the context's remaining EmitParticleCount at once, at
                    // the current position (delta 0) and without aging, until the limit is
                    // reached; any remainder waits for a later frame.
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(
                            random, emitter, ref context, origin, transform, &particles[layer.ParticlesCount], 0);
                        // Sets the per-second deltas toward keyframe 1 before the particle is
                        // first stepped.
                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
                        
                        ref var outContext = ref inputLayer.AddEmitter();
                        outContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        outContext.PrevPosition = outContext.Position;
                        outContext.Direction = particles[layer.ParticlesCount].Direction;
                        
                        outContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        outContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        outContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        outContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        
                        outContext.Size.X = particles[layer.ParticlesCount].SizeX;
                        // Each new particle gets the birth emitter's InitialParticleCount as its
                        // own burst, and a fresh EmitCount accumulator.
                        outContext.EmitParticleCount = inputLayer.Emitter.InitialParticleCount;
                        outContext.EmitCount = 0;
                        outContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // With probability EmitProbability the child starts rate emission at time
                        // 0; otherwise float.MinValue keeps its ElapsedTime far below any
                        // non-negative start time, so it never emits by rate, though its burst
                        // still runs.
                        outContext.ElapsedTime =
                            random.NextFloat() <= inputLayer.Emitter.EmitProbability ? 0 : float.MinValue;
                        layer.ParticlesCount++;
                        
                        context.EmitParticleCount--;
                    }
                }

                
                
                // EmissionRate is seconds between particles, since EmitCount accumulates seconds;
                // 0 or less turns rate emission off.
                var emissionRate = emitter.EmissionRate;
                if (emissionRate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var context = ref emitterContexts[i];
                        // ElapsedTime is advanced before the test; a Duration of -1 means emission
                        // time is unlimited.
                        if ((context.ElapsedTime += second) <= emitter.Duration || emitter.Duration == -1)
                        {
                            // The emission window is a fraction of the context's lifetime, e.g.
                            // 0.2 to 0.8 of a 5 s lifetime emits between 1 s and 4 s.
                            var startEmitTime = emitter.StartEmitTimePercent * context.LifeTime;
                            var endEmitTime = emitter.EndEmitTimePercent * context.LifeTime;

                            
                            if (context.ElapsedTime >= startEmitTime && context.ElapsedTime < endEmitTime)
                            {
                                // Adds this frame's step to the time left over from the last
                                // frame; each whole EmissionRate in it yields one particle.
                                var emitCount = context.EmitCount + second;
                                
                                while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                                {
                                    // The leftover emitCount after subtracting is how long ago,
                                    // within this frame, the particle was born; e.g. rate 0.01,
                                    // step 0.016, carried 0.005 gives 0.021, so two particles aged
                                    // 0.011 and 0.001 s.
                                    emitCount -= emissionRate;
                                    
                                    // emitCount * realTime is that age as a fraction of the frame,
                                    // e.g. 0.011 / 0.016 = 0.6875, placing the emit point that far
                                    // back toward PrevPosition.
                                    InitParticle(random, emitter, ref context, origin, transform,
                                        &particles[layer.ParticlesCount], emitCount * realTime);
                                    NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
                                    
                                    // Ages the new particle by its birth offset; if that already
                                    // carries it past its first keyframe, ParticlesCount is not
                                    // advanced and the next iteration reuses the slot.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emitCount))
                                    {
                                        ref var outContext = ref inputLayer.AddEmitter();
                                        // PrevPosition is taken before the catch-up step and
                                        // Position after, so the child context sees the motion
                                        // covered during the aging.
                                        outContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                        StepParticle(emitter, &particles[layer.ParticlesCount], emitCount);
                                        outContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                        outContext.Direction = particles[layer.ParticlesCount].Direction;
                                        
                                        outContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                        outContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                        outContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                        outContext.Color.A = particles[layer.ParticlesCount].ColorA;

                                        outContext.Size.X = particles[layer.ParticlesCount].SizeX;

                                        outContext.EmitParticleCount = inputLayer.Emitter.InitialParticleCount;
                                        // Stored minus one step so that adding the step on the
                                        // child's next rate update brings it back to the
                                        // particle's age.
                                        outContext.EmitCount = emitCount - second;
                                        outContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                        outContext.ElapsedTime = random.NextFloat() <= inputLayer.Emitter.EmitProbability ? 0 : float.MinValue;
                                        
                                        layer.ParticlesCount++;
                                    }
                                }
                                
                                // Only true when the particle limit stopped the loop; the
                                // remainder is kept under one interval so the backlog does not
                                // pile up into a burst once room frees up.
                                if (emitCount >= emissionRate) emitCount %= emissionRate;
                                context.EmitCount = emitCount;
                            }
                        }
                    }
                }
                
                #endregion
            }
        }

        /// <summary>
        /// Adds time to the particle and returns true while it is before the time of the keyframe
        /// it is heading to (KeyFrameIndex, already advanced by NextKeyFrame), i.e.
        /// StartTimePercent × LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds: linear colour, size and frame change, then
        /// forces into velocity, velocity into position, then render-only blending and turbulence.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5488712* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            
            
            Vector2D resultAccel = Vector2D.Zero;
            #region Radial and Tangential
            
            // Radial and tangential forces need a direction away from the emit point; at offset
            // zero that direction is undefined, so they are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radial = default;
                Vector2D.Normalize(in particle->Position, out radial);
                // (y, -x) is the radial direction turned a quarter turn, so TangentialAccel pushes
                // the particle around the emit point.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                resultAccel.X = radial.X + tangential.X;
                resultAccel.Y = radial.Y + tangential.Y;
            }
            
            #endregion

            #region Magnetic
            
            resultAccel.X += description.Gravity.X;
            resultAccel.Y += description.Gravity.Y;
             
            Vector2D magnetic;
            // Pulls toward MagneticPoint in proportion to the distance from the particle's
            // absolute position (EmitPosition + Position), acting like a spring.
            magnetic.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            magnetic.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in resultAccel, in magnetic, out resultAccel);
            
            #endregion

            #region Resistance
            
            Vector2D resistance;
            // Drag proportional to velocity and opposite to it.
            resistance.X = -particle->Direction.X * description.AirResistance;
            resistance.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in resultAccel, in resistance, out resultAccel);
            
            #endregion
            
            particle->Direction.X += resultAccel.X * timeInSeconds;
            particle->Direction.Y += resultAccel.Y * timeInSeconds;
            // Viscosity is applied once per whole millisecond of the step, e.g. 0.99 over 16 ms
            // gives 0.99^16 ≈ 0.851; the cast truncates, so 16.7 ms also counts as 16.
            var deltaViscosity = MathHelper.Power(description.Viscosity, (int) (timeInSeconds * 1000));

            particle->Direction.X *= deltaViscosity;
            particle->Direction.Y *= deltaViscosity;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts the position directly and is not stored in the velocity.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;
            // RenderPosition is rebuilt from EmitPosition and Position every step, so the blend
            // and turbulence offsets below never accumulate across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            
            // Blend weight grows with the fraction of life used, e.g. elapsed 1 s of 2 s with
            // multiplier 0.5 gives 0.25 toward BlendPosition.
            var deltaBlend = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            
            Vector2D.Mix(
                in particle->RenderPosition, in description.BlendPosition, deltaBlend,
                out particle->RenderPosition);

            #region Turbulence

            Vector2D relativePos;
            // Maps the render position into the turbulence rectangle's unit square; only points
            // inside [0, 1) on both axes are affected.
            relativePos.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            relativePos.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (relativePos.X >= 0 && relativePos.Y >= 0 && relativePos.X < 1 && relativePos.Y < 1)
            {
                // Turbulence fades in linearly over TurbulenceFadeInTime seconds, then stays at
                // full strength.
                var deltaTime = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (deltaTime > 1) deltaTime = 1;
                // The map is read as one byte per pixel, row by row with the image width as
                // stride.
                var image = (byte*) (IntPtr) description.TurbulenceMapImage;
                // The X sample reads the pixel at (relX × width, relY × height).
                var x = (float) image[(int) (relativePos.X * description.TurbulenceMapImageSize.Width) + (int) (relativePos.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                // The Y sample reads the pixel at the two relative coordinates swapped.
                var y = (float) image[(int) (relativePos.Y * description.TurbulenceMapImageSize.Width) + (int) (relativePos.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                // Bytes 0..255 become 0..1 here and -1..1 on the next lines, e.g. 255 gives 1 and
                // 0 gives -1.
                x /= 255; y /= 255;
                relativePos.X = x * 2 - 1;
                relativePos.Y = y * 2 - 1;
                Vector2D.Multiply(in relativePos, description.TurbulenceAffectPosition * deltaTime, out relativePos);
                Vector2D.Add(in particle->RenderPosition, in relativePos, out particle->RenderPosition);
                var affectSize = description.TurbulenceAffectSize * deltaTime;
                // x is still in 0..1 at this point, so it is remapped to -1..1 before offsetting
                // the size.
                x = x * 2 - 1;
                x *= affectSize;
                particle->RenderSizeX += x;
                // The turbulence offset may make the size negative, so it is clamped at zero.
                if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;
            }


            #endregion

        }

        /// <summary>
        /// Starts the next keyframe segment: for each channel flagged on the current keyframe it
        /// sets a per-second delta that reaches the next keyframe's randomized value exactly when
        /// that keyframe's time arrives.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5488712* particle)
        {
            // The particle is at the last keyframe. Without Loopback, or with no lifetime, it
            // returns false and the caller removes the particle. With Loopback it restarts from
            // keyframe 0 with elapsed time reset.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length-1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0) return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref var cKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which channels animate during this
            // segment.
            ParticlesFlags scFlags = cKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            float inv, deltaColor, delta2;
            ref var nKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // Inverse of the time left until the next keyframe; e.g. LifeTime 2, StartTimePercent
            // 0.5, elapsed 0 gives 1, so ColorR moving from 0.2 to 0.8 gets a delta of 0.6 per
            // second.
            inv = 1 / (nKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((scFlags & ColorR) != 0)
            {
                delta2 = 1 - random.NextFloat() * 2;
                deltaColor = nKeyFrame.Color.R;
                particle->DeltaColorR = ((deltaColor + nKeyFrame.ColorVariance.R * delta2) - particle->ColorR) * inv;
            }
            else
                particle->DeltaColorR = 0;

            if ((scFlags & ColorG) != 0)
            {
                delta2 = 1 - random.NextFloat() * 2;
                deltaColor = nKeyFrame.Color.G;
                particle->DeltaColorG = ((deltaColor + nKeyFrame.ColorVariance.G * delta2) - particle->ColorG) * inv;
            }
            else
                particle->DeltaColorG = 0;

            if ((scFlags & ColorB) != 0)
            {
                delta2 = 1 - random.NextFloat() * 2;
                deltaColor = nKeyFrame.Color.B;
                particle->DeltaColorB = ((deltaColor + nKeyFrame.ColorVariance.B * delta2) - particle->ColorB) * inv;
            }
            else
                particle->DeltaColorB = 0;

            if ((scFlags & ColorA) != 0)
            {
                delta2 = 1 - random.NextFloat() * 2;
                deltaColor = nKeyFrame.Color.A;
                particle->DeltaColorA = ((deltaColor + nKeyFrame.ColorVariance.A * delta2) - particle->ColorA) * inv;
            }
            else
                particle->DeltaColorA = 0;


            if ((scFlags & SizeX) != 0)
            {
                delta2 = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = ((nKeyFrame.Size.X + nKeyFrame.SizeVariance.X * delta2) - particle->SizeX) * inv;
            }
            else
                particle->DeltaSizeX = 0;

            
            // Drawn once and shared by both branches below: as the frame variance when Frame is
            // flagged, otherwise as the FrameSpeed variance.
            delta2 = 1 - random.NextFloat() * 2;

            if ((scFlags & Frame) != 0)
            {
                // With Frame flagged, FrameSpeed becomes the rate that lands on the next
                // keyframe's frame, replacing the random speed.
                particle->FrameSpeed = ((nKeyFrame.Frame + nKeyFrame.FrameVariance * delta2) - particle->Frame) * inv;
            }
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * delta2;

            return true;
        }

    }
}
