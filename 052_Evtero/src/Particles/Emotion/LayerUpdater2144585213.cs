/*
 * Advances one layer of 2D particles per frame: it ages and moves the live particles, removes
 * those past their last keyframe by moving the last particle into the freed slot, then spawns new
 * ones from each emitter context by burst counts and by a timed stream. The birth layer's emitter
 * context at each particle's index is written from that particle every frame, and a context is
 * added for each spawned particle that is kept, so child layers can emit from moving particles.
 * NextKeyFrame sets per-second rates toward the next keyframe, StepParticle applies those rates
 * together with physics, and ProcessLifeTime reports when a keyframe's start time has been
 * reached. Particles are raw structs in a byte buffer that Update pins for the whole frame.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    unsafe public class LayerUpdater2144585213 : LayerUpdater
    {
        /// <summary>
        /// Update reads layer.ParticlesData as an array of this struct, so this size is the
        /// buffer's stride per particle.
        /// </summary>
        public override Int32 ParticleSize
        {
            get
            {
                return sizeof(Particle13877320);
            }
        }
        /// <summary>
        /// Builds a new particle from emitter settings plus random variance; each `1 - NextFloat()
        /// * 2` draw scales a variance around its base value. delta picks the emit point between
        /// the current and previous emitter positions: 0 for bursts, a fraction of the frame for
        /// stream emissions.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, Single delta)
        {
            Vector2D v1, v2;
            ref Emitter emitter = ref layer.Emitter;

            // Example: LifeTime 2, LifeTimeVariance 0.5 and t1 = -0.4 give a lifetime of 1.8
            // seconds.
            Single t1 = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t1;
            particle->KeyFrameIndex = 0; particle->ElapsedTime = 0;

            Vector2D v0 = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 is the
            // current position and delta 0.25 lies a quarter of the way back toward the previous
            // one.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out v0);
            Vector2D.Multiply(in v0, delta, out v0);
            Vector2D.Add(in emitterContext.Position, in v0, out particle->EmitPosition); // emitter position

            // Emit relies on EmitterFunction.Prepare, which Update calls before either emission
            // loop.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out v2); // offset position

            // apply position and position variance
            v1.X = random.NextFloat();
            v2.X += (v1.X * 2 - 1) * emitter.PositionVariance.X;
            // The offset is made relative to origin before the transform, so the emitter is
            // rotated and scaled about origin.
            v2.X += emitter.EmitterPosition.X - origin.X;

            v1.Y = random.NextFloat();
            v2.Y += (v1.Y * 2 - 1) * emitter.PositionVariance.Y;
            v2.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part (A, B, C, D) is applied; Position stays an offset from
            // EmitPosition, and RenderPosition is always rebuilt as their sum.
            particle->Position.X = transform.A * v2.X + transform.B * v2.Y;
            particle->Position.Y = transform.C * v2.X + transform.D * v2.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // calculate the direction of the particle
            t1 = 1 - random.NextFloat() * 2;
            // Angle is in degrees, and the unit direction goes through the same 2x2 transform, so
            // a scaling transform also scales the later speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * t1), out Single radianCos, out Single radianSin);
            particle->Direction.X = transform.A * radianCos + transform.B * radianSin;
            particle->Direction.Y = transform.C * radianCos + transform.D * radianSin;

            // calculate the speed of the particle
            t1 = 1 - random.NextFloat() * 2;
            // From here Direction holds a velocity in units per second, not a unit vector.
            Single speed = emitter.Speed + emitter.SpeedVariance * t1;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // calculate Accel
            t1 = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t1;
            t1 = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t1;

            // calculate the speed inheritance of the particle
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // calculate the color of the particle
            // read color from mask image
            Int32 maskImagePixelOffsetX = (Int32)(v1.X * (emitter.ColorMaskImageSize.Width - 1));
            Int32 maskImagePixelOffsetY = (Int32)(v1.Y * (emitter.ColorMaskImageSize.Height - 1));

            UInt32* pMaskImage = (UInt32*)emitter.ColorMaskImage;
            pMaskImage += maskImagePixelOffsetX + maskImagePixelOffsetY * emitter.ColorMaskImageSize.Width;

            Color color;
            color.Argb = *pMaskImage;

            ColorF maskColor;
            // Byte channels are mapped to 0..1, so 255 gives 1 and 0 gives 0.
            maskColor.R = color.R * (1f / 255f);
            maskColor.G = color.G * (1f / 255f);
            maskColor.B = color.B * (1f / 255f);
            maskColor.A = color.A * (1f / 255f);

            // apply color
            t1 = 1 - random.NextFloat() * 2;

            // Each channel is keyframe 0's color times the mask, blended with the inherited color
            // by ColorInheritance, then varied. Example R: color 1, mask 0.5, inheritance 0.25,
            // context 0.8 gives 0.5 * 0.75 + 0.8 * 0.25 = 0.575 before variance. The mask is
            // stored so NextKeyFrame can tint later targets the same way.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = maskColor.R;
            particle->ColorR *= maskColor.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t1;

            t1 = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = maskColor.G;
            particle->ColorG *= maskColor.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t1;

            t1 = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = maskColor.B;
            particle->ColorB *= maskColor.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t1;

            t1 = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = maskColor.A;
            particle->ColorA *= maskColor.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * t1;

            // calculate the size of the particle
            t1 = 1 - random.NextFloat() * 2;
            // Size follows the same inherit-then-vary rule on the X component only, and
            // RenderSizeX starts equal to it.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t1;
            particle->RenderSizeX = particle->SizeX;

            t1 = 1 - random.NextFloat() * 2;
            // NextKeyFrame runs right after every InitParticle in Update and replaces FrameSpeed
            // whenever it returns true, so this FrameSpeed survives only when there is no next
            // keyframe.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t1;

            t1 = 1 - random.NextFloat() * 2;

            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t1;
        }
        /// <summary>
        /// Runs in a fixed order: age and step the live particles and refresh their birth contexts,
        /// prepare the emitter function, then run burst emission and stream emission. New particles
        /// are appended at ParticlesCount, so they are not stepped again by the first loop this
        /// frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, Single frameTime)
        {
            // frame time is given in milliseconds, all elapsed times are in seconds
            Single timeInSeconds = frameTime * (1f / 1000f);
            // inverseTime turns a stream particle's leftover time into the frame fraction that
            // InitParticle uses to place it along the emitter's path.
            Single inverseTime = 1f / timeInSeconds;

            // The layer's total age drives how far the turbulence map has drifted in StepParticle.
            layer.ElapsedTime += timeInSeconds;

            // pin the particle buffer
            fixed (Byte* lpParticlesBuffer = layer.ParticlesData)
            {
                Particle13877320* pParticles = (Particle13877320*)lpParticlesBuffer;
                Layer pBirthLayer = layer.BirthLayer;

                // A single context holds the scaled gravity and wind and the layer age, and every
                // StepParticle call this frame reads from it.
                PhysicsEnvironmentContext* lpPhysicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                lpPhysicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, lpPhysicsEnvironmentContext);

                // update logic of active particles
                for (Int32 i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time and stays true while the particle is
                    // before its target keyframe's start. Otherwise, if NextKeyFrame finds no next
                    // keyframe, the birth context at i is removed and the last particle moves into
                    // slot i. If it advances, the frame time is subtracted again so that
                    // reprocessing the slot after i-- adds it only once. Example: a boundary at 1
                    // s, age 0.98 and a 0.03 step give 1.01; after advancing the age goes back to
                    // 0.98 and then 1.01 against the new target.
                    if (ProcessLifeTime(pParticles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, lpPhysicsEnvironmentContext, pParticles + i, timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + i))
                        {
                            pBirthLayer.RemoveEmitter(i);

                            layer.ParticlesCount--;
                            pParticles[i] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            pParticles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;

                        continue;
                    }

                    // update birth layer emitters
                    ref EmitterContext emitterContext = ref pBirthLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = pParticles[i].RenderPosition;
                    emitterContext.Direction = pParticles[i].Direction;
                    emitterContext.Color.R = pParticles[i].ColorR;
                    emitterContext.Color.G = pParticles[i].ColorG;
                    emitterContext.Color.B = pParticles[i].ColorB;
                    emitterContext.Color.A = pParticles[i].ColorA;
                    emitterContext.Size.X = pParticles[i].RenderSizeX;
                }

                // prepare emitter function
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // emit new particles from burst emitters from old particles
                EmitterContext[] emitters = layer.EmitterContexts;
                // Emission stops at the smaller of ParticleLimit and Capacity; a negative
                // ParticleLimit becomes a large unsigned value here and so falls back to Capacity.
                UInt32 maxCapacity = (UInt32)layer.EmitterEnvironment.ParticleLimit;
                if (maxCapacity > layer.Capacity)
                {
                    // clamp to the layer capacity
                    maxCapacity = layer.Capacity;
                }

                // A burst places every pending particle at the context's current position (delta
                // 0); any count left when the layer is full stays in EmitParticleCount for a later
                // frame.
                for (Int32 i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitters[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxCapacity)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, pParticles + layer.ParticlesCount, 0f);
                        // The result is ignored, so a burst particle is counted even when it has
                        // no keyframe to move toward.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount);

                        // The new birth context is added in the same step as the particle, and
                        // PrevPosition equals Position, so the child's first spread has zero
                        // length.
                        ref EmitterContext birthEmitterContext = ref pBirthLayer.AddEmitter();
                        birthEmitterContext.Position = pParticles[layer.ParticlesCount].RenderPosition;
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = pParticles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = pParticles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = pParticles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = pParticles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = pParticles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = pParticles[layer.ParticlesCount].RenderSizeX;
                        // The child gets its birth layer's initial burst count, which that layer's
                        // burst loop spends.
                        birthEmitterContext.EmitParticleCount = pBirthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0f;
                        birthEmitterContext.LifeTime = pParticles[layer.ParticlesCount].LifeTime;
                        // Only on a successful probability roll does the child start at zero;
                        // otherwise it starts at float.MinValue, the most negative float, so the
                        // rate loop skips it as a context below zero.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= pBirthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // emit new particles from stream emitters
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the number of seconds between emissions; zero or less
                // turns stream emission off.
                Single emittingInterval = emitterEnvironment.EmissionRate;
                if (emittingInterval > 0)
                {
                    for (Int32 i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitters[i];

                        // The context's age is advanced before the test on every frame, even when
                        // it ends up not emitting; a Duration of -1 means emit without end.
                        if ((emitterContext.ElapsedTime += timeInSeconds) <= emitterEnvironment.Duration 
                            || emitterEnvironment.Duration == -1f)
                        {
                            // A context that failed its probability roll never emits over time.
                            if (emitterContext.ElapsedTime < 0) continue;
                            // The window is a fraction of the context's LifeTime; with the
                            // defaults 0 and 1 the check is skipped. Example: 0.2 and 0.8 of a 5 s
                            // lifetime emit only between 1 s and 4 s.
                            if(emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                Single startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                Single endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if(emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries unspent time between frames. Example: interval
                            // 0.1, carry 0.03 and a 0.25 frame give 0.28, which emits at remaining
                            // times 0.18 and 0.08 and carries 0.08.
                            Single elapsedTime = emitterContext.EmitCount + timeInSeconds;

                            while (elapsedTime >= emittingInterval 
                                && layer.ParticlesCount < maxCapacity)
                            {
                                elapsedTime -= emittingInterval;

                                // phase shifting
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, pParticles + layer.ParticlesCount, elapsedTime * inverseTime);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount);

                                // phase shifting
                                bool kept = ProcessLifeTime(pParticles + layer.ParticlesCount, layer.KeyFrames, elapsedTime);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(pParticles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext birthEmitterContext = ref pBirthLayer.AddEmitter();
                                    birthEmitterContext.PrevPosition = pParticles[layer.ParticlesCount].RenderPosition;

                                    // PrevPosition is taken before the particle moves, then
                                    // StepParticle moves it by its age so it is not bunched at the
                                    // spawn point.
                                    StepParticle(in layer.PhysicsEnvironment, lpPhysicsEnvironmentContext, pParticles + layer.ParticlesCount, elapsedTime);
                                    birthEmitterContext.Position = pParticles[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = pParticles[layer.ParticlesCount].Direction;
                                    birthEmitterContext.Color.R = pParticles[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = pParticles[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = pParticles[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = pParticles[layer.ParticlesCount].ColorA;
                                    birthEmitterContext.Size.X = pParticles[layer.ParticlesCount].RenderSizeX;
                                    birthEmitterContext.EmitParticleCount = pBirthLayer.EmitterEnvironment.InitialParticleCount;
                                    // With age 0.18 in a 0.25 frame this gives -0.07, so the
                                    // child's stream carry starts below zero by the part of the
                                    // frame before the particle existed; adding the 0.25 frame
                                    // time in the step above brings it back to 0.18.
                                    birthEmitterContext.EmitCount = elapsedTime - timeInSeconds;
                                    birthEmitterContext.LifeTime = pParticles[layer.ParticlesCount].LifeTime;
                                    birthEmitterContext.ElapsedTime = random.NextFloat() <= pBirthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                    // A particle that NextKeyFrame ended above is not counted, so
                                    // its slot is reused by the next emission.
                                    layer.ParticlesCount++;
                                }
                            }

                            // The carry can still reach a full interval only when capacity stopped
                            // the loop; the remainder drops the missed emissions so they do not
                            // all fire once space frees up.
                            if (elapsedTime >= emittingInterval)
                            {
                                elapsedTime %= emittingInterval;
                            }
                            emitterContext.EmitCount = elapsedTime;
                        }
                    }
                }
            }
        }
        #region Private Method
        /// <summary>
        /// KeyFrameIndex is the keyframe the particle is heading toward, and its StartTimePercent
        /// times LifeTime is the age at which it is reached. Example: LifeTime 2 and
        /// StartTimePercent 0.5 keep this true until age 1 s.
        /// </summary>
        protected unsafe Boolean ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, Single timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Gravity and wind are scaled per component by the layer scale.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // apply the scaling
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Applies the keyframe rates, then semi-implicit Euler motion: acceleration updates the
        /// velocity first, and the new velocity moves Position. Blend, Bezier and turbulence change
        /// only RenderPosition, which is rebuilt from EmitPosition plus Position on each step, so
        /// these offsets do not build up across frames.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, Single timeInSeconds)
        {
            // synchronous update some scalar values
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // calculate physics
            Vector2D acceleration = Vector2D.Zero, v0 = default, v1 = default;

            // calculate the acceleration of the particle
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D dir = default;
                Vector2D.Normalize(in particle->Position, out dir); // radial acceleration

                // (y, -x) is the radial direction turned by a quarter turn, perpendicular to the
                // line from the emit point.
                Vector2D accel = new Vector2D(dir.Y, -dir.X); // tangential acceleration

                // (gravity + radial + tangential)
                dir.X *= particle->RadialAccel;
                dir.Y *= particle->RadialAccel;
                accel.X *= particle->TangentialAccel;
                accel.Y *= particle->TangentialAccel;
                acceleration.X = dir.X + accel.X;
                acceleration.Y = dir.Y + accel.Y;
            }

            // gravity
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // magnetic field
            v0.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            v0.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in v0, out acceleration);

            // AirResistance
            v0.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            v0.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in v0, out acceleration);

            // p' = p + v * t
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // blend path
            Single t0 = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, t0, out particle->RenderPosition);

            // bezier curve path
            t0 = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t0, out v0);
            Vector2D.Add(in particle->RenderPosition, in v0, out particle->RenderPosition);

            // turbulence (a vector field map image that create turbulence like a mirage r[u,v]=p[u+t*x, v+t*y]
            Int32 srcX = (Int32)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            Int32 srcY = (Int32)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            srcX = srcX < 0 ? -srcX : srcX; // uv mirror to hide the seam
            srcY = srcY < 0 ? -srcY : srcY; // uv mirror to hide the seam

            // The map is tiled with mirroring: after the absolute value, odd tiles are flipped.
            // Example with width 100: 250 is tile 2, local 50, kept as 50; 150 is tile 1, local
            // 50, flipped to 50 + (99 - 100) = 49.
            Int32 mirXIndex = srcX / physicsEnvironment.TurbulenceMapImageSize.Width;
            Int32 mirYIndex = srcY / physicsEnvironment.TurbulenceMapImageSize.Height;
            srcX -= mirXIndex * physicsEnvironment.TurbulenceMapImageSize.Width;
            srcY -= mirYIndex * physicsEnvironment.TurbulenceMapImageSize.Height;
            // if mirXIndex or mirYIndex is odd then 1 else 0
            srcX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (srcX << 1)) * (mirXIndex & 1);
            srcY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (srcY << 1)) * (mirYIndex & 1);

            // fading
            t0 = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (t0 > 1f) { t0 = 1f; }

            // turbulence map read
            Byte* pMap = (Byte*)physicsEnvironment.TurbulenceMapImage;
            v0.X = *((pMap + srcX) + srcY * physicsEnvironment.TurbulenceMapImageSize.Width);
            v0.Y = *((pMap + srcX) + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - srcY) * physicsEnvironment.TurbulenceMapImageSize.Width);
            Vector2D.Multiply(in v0, 2f / 255f, out v0);
            Vector2D.Subtract(in v0, 1f, out v0);

            // turbulence affect position
            Vector2D.Multiply(in v0, physicsEnvironment.TurbulenceAffectPosition * t0, out v1);
            Vector2D.Add(in particle->RenderPosition, in v1, out particle->RenderPosition);

            // turbulence affect particle size
            Single scale = physicsEnvironment.TurbulenceAffectSize * t0;
            particle->RenderSizeX += v0.X * scale;
            particle->RenderSizeX = particle->RenderSizeX < 0f ? 0f : particle->RenderSizeX;
        }
        /// <summary>
        /// Moves KeyFrameIndex to the next target and sets per-second rates so each flagged value
        /// reaches that keyframe's value, plus variance, at its start time. It returns false only
        /// when there is no next keyframe and no loopback.
        /// </summary>
        protected unsafe Boolean NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // The last keyframe has no successor: without Loopback, or with no lifetime, the
            // particle dies, and with it the particle restarts at keyframe 0 with its age reset.
            if (particle->KeyFrameIndex >= (keyframes.Length - 1))
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                else
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
            }

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so they decide which channels change
            // during this segment; unflagged channels get a rate of 0 and hold their value.
            ParticlesFlags updateFlags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            Single deltaTime;
            Single t0;
            Single t1;

            ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];

            // delta time of keyframe
            deltaTime = 1 / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) == ParticlesFlags.ColorR)
            {
                t1 = 1 - random.NextFloat() * 2; // in [-1,1]
                // The target is multiplied by the particle's stored mask so the mask tint carries
                // through every keyframe.
                t0 = nextKeyframe.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (t0 + nextKeyframe.ColorVariance.R * t1 - particle->ColorR) * deltaTime;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) == ParticlesFlags.ColorG)
            {
                t1 = 1 - random.NextFloat() * 2; // in [-1,1]
                t0 = nextKeyframe.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (t0 + nextKeyframe.ColorVariance.G * t1 - particle->ColorG) * deltaTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) == ParticlesFlags.ColorB)
            {
                t1 = 1 - random.NextFloat() * 2; // in [-1,1]
                t0 = nextKeyframe.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (t0 + nextKeyframe.ColorVariance.B * t1 - particle->ColorB) * deltaTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) == ParticlesFlags.ColorA)
            {
                t1 = 1 - random.NextFloat() * 2; // in [-1,1]
                t0 = nextKeyframe.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (t0 + nextKeyframe.ColorVariance.A * t1 - particle->ColorA) * deltaTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) == ParticlesFlags.SizeX)
            {
                t1 = 1 - random.NextFloat() * 2; // in [-1,1]
                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * t1 - particle->SizeX) * deltaTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // This number is drawn before the flag test, so exactly one is used whichever branch
            // runs.
            t1 = 1 - random.NextFloat() * 2;
            if ((updateFlags & ParticlesFlags.Frame) == ParticlesFlags.Frame)
            {
                // With the Frame flag set, FrameSpeed becomes the rate that reaches the target
                // frame on time; otherwise a new emitter frame speed is drawn.
                particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * t1 - particle->Frame) * deltaTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t1;
            }
            return true;
        }
        #endregion
    }
}
