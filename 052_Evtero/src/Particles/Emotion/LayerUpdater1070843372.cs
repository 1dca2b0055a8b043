/*
 * Runs one frame of a 2D particle layer. Live particles move toward their next keyframe with
 * linear changes in color, size and sprite frame, and their motion is integrated under radial,
 * tangential, gravity, magnetic, drag and wind forces. New particles are then spawned from pending
 * per-emitter counts and from a time-based emission rate. Particles are stored packed in the
 * layer's byte buffer and read as Particle13877320 structs, and a dead particle is replaced by the
 * last one in the buffer. Every spawn path calls InitParticle and then NextKeyFrame, so the
 * per-second deltas toward keyframe 1 exist before ProcessLifeTime and StepParticle use them.
 * Results depend on the exact order of draws from the shared XorshiftRandom.
 */
using System;
using System.Drawing;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater whose particles use the Particle13877320 layout; all pointer arithmetic over
    /// the layer buffer assumes that struct size.
    /// </summary>
    public class LayerUpdater1070843372 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle; the raw ParticlesData buffer is indexed in steps of this
        /// size.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// Fills a fresh particle slot from emitter settings, keyframe 0 and the emitter context;
        /// delta is the fraction of the frame, between 0 and 1, by which the spawn point is moved
        /// back toward the emitter's previous position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            float tmpRandLow;
            Vector2D rand;
            Vector2D pos;

            ref Emitter emitter = ref layer.Emitter;

            // Maps a random value of 0 to +1, 0.5 to 0 and 1 to -1, so each variance is spread
            // evenly around its base value; the same formula is used for every later tmpRandLow.
            tmpRandLow = 1f - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * tmpRandLow;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D stepPos;
            // EmitPosition = Position + (PrevPosition - Position) * delta: delta 0 spawns at the
            // current emitter position, delta 0.75 three quarters of the way back along this
            // frame's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out stepPos);
            Vector2D.Multiply(in stepPos, delta, out stepPos);
            Vector2D.Add(in emitterContext.Position, in stepPos, out particle->EmitPosition);
            // The emitter function gives a local offset; position jitter and the emitter offset
            // relative to origin are added before the 2x2 transform, which rotates or scales but
            // has no translation.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out pos);
            // rand.X and rand.Y are kept and used again below to pick the color mask pixel, so the
            // mask color follows the position jitter.
            rand.X = random.NextFloat();
            pos.X += (rand.X * 2 - 1) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;
            rand.Y = random.NextFloat();
            pos.Y += (rand.Y * 2 - 1) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction is derived from the untransformed local offset shifted by DirectionOrigin,
            // so particles fly away from that point; the zero check avoids normalizing a zero
            // vector, which leaves the direction at zero.
            pos.X += emitter.DirectionOrigin.X;
            pos.Y += emitter.DirectionOrigin.Y;

            if (pos.X != 0 || pos.Y != 0)
            {
                Vector2D.Normalize(pos, out pos);
            }

            particle->Direction.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Direction.Y = transform.C * pos.X + transform.D * pos.Y;

            tmpRandLow = 1f - random.NextFloat() * 2;
            float spd = emitter.Speed + emitter.SpeedVariance * tmpRandLow;

            // Direction here is a velocity: a unit direction times the randomized speed, plus the
            // inherited emitter motion added below.
            particle->Direction.X *= spd;
            particle->Direction.Y *= spd;

            tmpRandLow = 1f - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * tmpRandLow;

            tmpRandLow = 1f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * tmpRandLow;

            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Picks a mask pixel by truncation, e.g. width 64 and rand.X 0.5 give column 31;
            // pixels are read as 32-bit ARGB values in row-major order.
            int cmsX = (int)(rand.X * (emitter.ColorMaskImageSize.Width - 1));
            int cmsY = (int)(rand.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* cmsPixelPtr = (uint*)emitter.ColorMaskImage;
            cmsPixelPtr += cmsX + cmsY * emitter.ColorMaskImageSize.Width;

            Color cms;
            cms.Argb = *cmsPixelPtr;
            ColorF cmsColor;
            // Scales each 0..255 byte channel to about 0..1, so 255 gives about 1.
            cmsColor.R = cms.R * 0.003921569f;
            cmsColor.G = cms.G * 0.003921569f;
            cmsColor.B = cms.B * 0.003921569f;
            cmsColor.A = cms.A * 0.003921569f;

            tmpRandLow = 1f - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is stored per channel because NextKeyFrame multiplies every later keyframe
            // color target by it.
            particle->ColorMaskR = cmsColor.R;
            particle->ColorR *= cmsColor.R;
            // ColorInheritance 0 keeps the masked keyframe color and 1 takes the emitter context
            // color; the variance is added after the blend, so it applies in both cases.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * tmpRandLow;

            tmpRandLow = 1f - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = cmsColor.G;
            particle->ColorG *= cmsColor.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * tmpRandLow;

            tmpRandLow = 1f - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = cmsColor.B;
            particle->ColorB *= cmsColor.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * tmpRandLow;

            tmpRandLow = 1f - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = cmsColor.A;
            particle->ColorA *= cmsColor.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * tmpRandLow;

            tmpRandLow = 1f - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * tmpRandLow;
            // RenderSizeX is a separate copy so that turbulence in StepParticle can change the
            // drawn size without altering the simulated SizeX.
            particle->RenderSizeX = particle->SizeX;

            tmpRandLow = 1f - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * tmpRandLow;

            tmpRandLow = 1f - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * tmpRandLow;
        }

        /// <summary>
        /// frameTime is in milliseconds; existing particles are updated first, then pending counts
        /// are emitted, then rate-based emission runs, all in the same frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float deltaInSeconds = frameTime * 0.001f;
            float invDeltaInSeconds = 1f / deltaInSeconds;
            // Layer time drives the turbulence map scrolling in StepParticle through
            // helper->ElapsedTime.
            layer.ElapsedTime += deltaInSeconds;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle13877320* particles = (Particle13877320*)particlesData;

                // Per-frame physics values (scaled gravity and wind, layer time) are computed once
                // on the stack and shared by every StepParticle call in this update.
                PhysicsEnvironmentContext* helper = stackalloc PhysicsEnvironmentContext[1];
                helper->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, helper);

                // update alive particles
                for (int pi = 0; pi < layer.ParticlesCount; pi++)
                {
                    // True while the particle is still before the start of its target keyframe;
                    // the full frame delta has already been added to its ElapsedTime.
                    if (ProcessLifeTime(particles + pi, layer.KeyFrames, deltaInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, helper, particles + pi, deltaInSeconds);
                    }
                    else
                    {
                        // A false result means the particle has ended, and the last particle is
                        // copied into its slot; pi-- then makes the loop process the moved
                        // particle this frame. If pi is the last slot, it copies onto itself and
                        // the loop ends.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + pi))
                        {
                            layer.ParticlesCount--;
                            particles[pi] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the delta so that the retry through pi-- re-adds it; the
                            // particle is then checked against its new keyframe boundary and
                            // stepped once with the full delta.
                            particles[pi].ElapsedTime -= deltaInSeconds;
                        }
                        pi--;
                    }
                }

                // Called once before any InitParticle in this update, since every spawn below
                // calls Emit.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity because the buffer holds only Capacity
                // particles.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // emit remaining particles
                for (int ei = 0; ei < layer.EmittersCount; ei++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[ei];
                    // Pending counts spawn at the emitter's current position with no time advance;
                    // any count left when the limit is reached stays in EmitParticleCount for a
                    // later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // emit new particles
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the number of seconds between spawns; zero or a negative
                // value turns off time-based emission.
                float interval = emitterEnvironment.EmissionRate;
                if (interval > 0)
                {
                    for (int ei = 0; ei < layer.EmittersCount; ei++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[ei];

                        // Advances the context's own clock and keeps the new value in the same
                        // step.
                        float localTime = emitterContext.ElapsedTime += deltaInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (localTime < 0) continue;
                        // Duration -1 means the context emits with no time limit.
                        if (emitterEnvironment.Duration == -1 || localTime <= emitterEnvironment.Duration)
                        {
                            // The start/end window is a fraction of the context's LifeTime and is
                            // checked only when it differs from the full 0..1 range.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                {
                                    continue;
                                }
                            }

                            // EmitCount holds leftover seconds between frames: with interval
                            // 0.004, a carry of 0.001 and a delta of 0.016, the total is 0.017,
                            // which gives spawns with remaining 0.013, 0.009, 0.005 and 0.001, and
                            // 0.001 is carried forward.
                            float elapsedTime = emitterContext.EmitCount + deltaInSeconds;
                            while (elapsedTime >= interval && layer.ParticlesCount < particleLimit)
                            {
                                elapsedTime -= interval;
                                // The remaining time divided by the frame time is the spawn's
                                // fraction of the frame ago, so InitParticle moves the particle
                                // back along the emitter path by that fraction.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, elapsedTime * invDeltaInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // Each new particle is advanced by the time since its own spawn
                                // moment. If that time passes a keyframe, the particle moves on to
                                // its next keyframe as a live particle does, and it is not counted
                                // only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, elapsedTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                // A particle that is not kept is not counted, so the next spawn
                                // reuses its slot.
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, helper, particles + layer.ParticlesCount, elapsedTime);
                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stopped spawning, whole intervals are dropped so the
                            // backlog doesn't come out as a burst later; e.g. 0.017 with interval
                            // 0.004 becomes 0.001.
                            if (elapsedTime >= interval)
                            {
                                elapsedTime %= interval;
                            }
                            emitterContext.EmitCount = elapsedTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex already points at the target keyframe, so with LifeTime 2 and
        /// StartTimePercent 0.5 this returns true while ElapsedTime is below 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by the layer scale once per update, so all particles
        /// share the scaled values.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds: linear keyframe changes first, then forces.
        /// Velocity is updated before position, and render-only effects are applied last.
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

            // Radial acceleration points along the offset from the emit position and tangential is
            // that direction turned a quarter turn; both are skipped at the emit point, where the
            // offset can't be normalized.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(particle->Position, out Vector2D radial);
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magnetForce;
            // Pull toward MagneticPoint grows with the distance from the particle's absolute
            // position (emit position plus offset).
            magnetForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magnetForce, out acceleration);

            Vector2D resist;
            // Drag is proportional to the current velocity and opposes it.
            resist.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resist.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in resist, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and does not build up in the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from the simulated position on every step, so the age
            // blend and turbulence below never build up in Position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The mix weight grows linearly with age, starting at 0 at spawn and reaching
            // BlendAlphaMultiplier at the end of the lifetime.
            float ble = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, ble, out particle->RenderPosition);

            int x, y;
            // Turbulence lookup coordinates scroll with layer time and are made non-negative, so
            // the map tiles in every direction.
            x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            int xr, yr, x1, y1;
            // Mirror tiling: xr counts whole map widths and x1 is the remainder. An odd xr flips
            // x1 to Width-1-x1, e.g. width 100 gives 50 for x=250 and 49 for x=150.
            xr = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            yr = y / physicsEnvironment.TurbulenceMapImageSize.Height;
            x1 = x - xr * physicsEnvironment.TurbulenceMapImageSize.Width;
            y1 = y - yr * physicsEnvironment.TurbulenceMapImageSize.Height;
            x1 = x1 + ((physicsEnvironment.TurbulenceMapImageSize.Width - 1) - (x1 << 1)) * (xr & 1);
            y1 = y1 + ((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - (y1 << 1)) * (yr & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime of particle age, then stays
            // at full strength.
            float blend = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (blend > 1) blend = 1;

            byte* pixels = (byte*)physicsEnvironment.TurbulenceMapImage;
            Vector2D sample;
            // Both components come from the same one-byte-per-pixel column; X uses row y1 and Y
            // uses the vertically flipped row.
            sample.X = (pixels + x1)[y1 * physicsEnvironment.TurbulenceMapImageSize.Width];
            sample.Y = (pixels + x1)[((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - y1) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Byte values map to about -1..1: 0 gives -1, 255 gives about +1.
            Vector2D.Multiply(in sample, 0.0078431376f, out sample);
            Vector2D.Subtract(in sample, 1, out sample);
            Vector2D affect;
            Vector2D.Multiply(in sample, physicsEnvironment.TurbulenceAffectPosition * blend, out affect);
            Vector2D.Add(in particle->RenderPosition, in affect, out particle->RenderPosition);

            float affectSize = physicsEnvironment.TurbulenceAffectSize * blend;
            particle->RenderSizeX += sample.X * affectSize;
            // Turbulence can push the drawn size below zero, so it is clamped at 0.
            if (particle->RenderSizeX < 0) particle->RenderSizeX = 0;
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas, so that each flagged
        /// channel reaches the next keyframe's value exactly when that keyframe starts; returns
        /// false when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // At the last keyframe the particle dies unless the emitter loops and it has a
            // lifetime. Looping restarts it at keyframe 0 with its time reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs at least two keyframes because the index is incremented right
                // after being reset to 0.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 frame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which channels animate; a channel
            // without its flag gets a delta of 0 and keeps its value.
            ParticlesFlags flags = frame.UpdateFlags;
            particle->KeyFrameIndex++;

            float invTimeInterval;
            float interval;
            float vrand;
            float targetValueR;
            float targetValueG;
            float targetValueB;
            float targetValueA;

            ref KeyFrame2 nextFrame = ref keyframes[particle->KeyFrameIndex];
            // Time left until the next keyframe's start, measured from the particle's current
            // ElapsedTime; every delta is divided by this time.
            interval = nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime;
            invTimeInterval = 1f / interval;

            if ((flags & ParticlesFlags.ColorR) != ParticlesFlags.None)
            {
                vrand = 1 - random.NextFloat() * 2;
                // Color targets are multiplied by the particle's mask, as in InitParticle; size
                // targets are not.
                targetValueR = nextFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((targetValueR + nextFrame.ColorVariance.R * vrand) - particle->ColorR) * invTimeInterval;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != ParticlesFlags.None)
            {
                vrand = 1 - random.NextFloat() * 2;
                targetValueG = nextFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((targetValueG + nextFrame.ColorVariance.G * vrand) - particle->ColorG) * invTimeInterval;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != ParticlesFlags.None)
            {
                vrand = 1 - random.NextFloat() * 2;
                targetValueB = nextFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((targetValueB + nextFrame.ColorVariance.B * vrand) - particle->ColorB) * invTimeInterval;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != ParticlesFlags.None)
            {
                vrand = 1 - random.NextFloat() * 2;
                targetValueA = nextFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((targetValueA + nextFrame.ColorVariance.A * vrand) - particle->ColorA) * invTimeInterval;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != ParticlesFlags.None)
            {
                vrand = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = ((nextFrame.Size.X + nextFrame.SizeVariance.X * vrand) - particle->SizeX) * invTimeInterval;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // This value is drawn whether or not the Frame flag is set: it either randomizes the
            // target frame or rerolls the emitter's frame speed.
            vrand = 1 - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != ParticlesFlags.None)
            {
                particle->FrameSpeed = ((nextFrame.Frame + nextFrame.FrameVariance * vrand) - particle->Frame) * invTimeInterval;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * vrand;
            }

            return true;
        }
    }
}
