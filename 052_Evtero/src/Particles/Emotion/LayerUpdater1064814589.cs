/*
 * Advances one layer of a particle system by one frame and spawns the layer's new particles.
 * Update pins the layer's byte buffer as an array of Particle7848008 and moves each live particle
 * through keyframe segments with ProcessLifeTime, StepParticle and NextKeyFrame. Each surviving
 * particle is copied into a same-index context of the birth layer, which that layer emits from.
 * Update then spawns particles for this layer's own emitter contexts: pending burst counts first,
 * then rate-based emission, and it seeds a birth-layer context for each new particle. Every
 * InitParticle call is followed by NextKeyFrame, which sets the per-second deltas that
 * StepParticle applies.
 */
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1064814589 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets ParticlesData as an array of Particle7848008 and indexes it by
        /// particle count, so this size must match the struct for the buffer arithmetic to hold.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Builds a new particle from the emitter's base values plus random variance, blended with
        /// the parent context where inheritance applies. Per-segment deltas stay unset, so the
        /// caller must run NextKeyFrame afterwards. delta is a fraction of the frame: 0 spawns at
        /// the context's current position, and 1 spawns at its previous position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Vector2D position, outputPosition;
            float turbulance;

            // Maps a random value v to 1 - 2v, so v = 0.25 gives 0.5 and v = 0.75 gives -0.5.
            // Every varied attribute below takes a fresh draw of this form and scales its variance
            // by it.
            turbulance = 1f - (random.NextFloat() * 2f);
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * turbulance);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // Interpolates back along the parent's last movement. With delta 0.5, Position (10,0)
            // and PrevPosition (0,0), the particle is emitted at (5,0). This spreads particles
            // spawned within one frame along the path.
            Vector2D delta2 = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
            Vector2D.Multiply(in delta2, delta, out delta2);
            Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);

            // The emitter's shape function supplies the base offset. Variance and the emitter
            // offset relative to origin are added to it before the transform.
            emitter.Function.Function(random, emitter, out outputPosition);
            position.X = random.NextFloat();
            outputPosition.X += ((position.X * 2f) - 1f) * emitter.PositionVariance.X;
            outputPosition.X += emitter.EmitterPosition.X - origin.X;
            position.Y = random.NextFloat();
            outputPosition.Y += ((position.Y * 2f) - 1f) * emitter.PositionVariance.Y;
            outputPosition.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 linear part of the transform is applied, so Position stays an offset
            // relative to EmitPosition. RenderPosition is always EmitPosition + Position before
            // effects.
            particle->Position.X = transform.A * outputPosition.X + transform.B * outputPosition.Y;
            particle->Position.Y = transform.C * outputPosition.X + transform.D * outputPosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            turbulance = 1f - (random.NextFloat() * 2f);
            // Angle and variance are in degrees. The unit direction is rotated by the same linear
            // transform as the position, then scaled by speed to become the velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * turbulance)), out float dirX, out float dirY);
            particle->Direction.X = transform.A * dirX + transform.B * dirY;
            particle->Direction.Y = transform.C * dirX + transform.D * dirY;

            turbulance = 1f - (random.NextFloat() * 2f);
            float speed = emitter.Speed + (emitter.SpeedVariance * turbulance);
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            turbulance = 1f - (random.NextFloat() * 2f);
            particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * turbulance);
            turbulance = 1f - (random.NextFloat() * 2f);
            particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * turbulance);

            // Inherited velocity is added after the speed scaling, so SpeedInheritance alone
            // controls how much of the parent's motion carries over.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            turbulance = 1f - (random.NextFloat() * 2f);
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // Linear blend between the first keyframe colour and the parent's colour. With
            // keyframe R 1.0, parent R 0.2 and ColorInheritance 0.25, R becomes 0.8 before
            // variance is added.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * turbulance;
            turbulance = 1f - (random.NextFloat() * 2f);
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * turbulance;
            turbulance = 1f - (random.NextFloat() * 2f);
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * turbulance;
            turbulance = 1f - (random.NextFloat() * 2f);
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * turbulance;

            turbulance = 1f - (random.NextFloat() * 2f);
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * turbulance;
            // Render size starts equal to the base size. Turbulence in StepParticle changes only
            // the render copy, so its offset does not build up across frames.
            particle->RenderSizeX = particle->SizeX;
            turbulance = 1f - (random.NextFloat() * 2f);
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * turbulance;
            particle->RenderSizeY = particle->SizeY;

            turbulance = 1f - (random.NextFloat() * 2f);
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * turbulance;

            turbulance = 1f - (random.NextFloat() * 2f);
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * turbulance;

            turbulance = 1f - (random.NextFloat() * 2f);
            // This starting FrameSpeed is used only until NextKeyFrame replaces it.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * turbulance;
        }

        /// <summary>
        /// frameTime is scaled by 0.001, so a value of 16 becomes 0.016 for the seconds-based
        /// helpers. rDeltaTime turns time left over inside this frame into the frame fraction that
        /// InitParticle expects.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            var deltaTime = frameTime * 0.001f;
            var rDeltaTime = 1.0f / deltaTime;

            // Pinning keeps the managed buffer from moving while the raw Particle7848008 pointer
            // indexes into it.
            fixed (byte* particles = layer.ParticlesData)
            {
                var particle = (Particle7848008*)particles;
                var outputLayer = layer.BirthLayer;
                var description = layer.Emitter;
                EmitterContext[] emitterContexts;
                uint particleLimit;

                for (int j = 0; j < layer.ParticlesCount; j++)
                {
                    // A true result means the particle is still inside its current segment, so it
                    // is integrated. Otherwise it has reached its target keyframe and must advance
                    // or die.
                    if (ProcessLifeTime(particle + j, description.KeyFrames, deltaTime))
                        StepParticle(description, particle + j, deltaTime);
                    else
                    {
                        // No further keyframe and no loopback: the particle is removed by moving
                        // the last particle into slot j. The birth-layer context at the same index
                        // is removed as well, because contexts are read by particle index below.
                        if (!NextKeyFrame(random, description, particle + j))
                        {
                            outputLayer.RemoveEmitter(j);
                            layer.ParticlesCount--;
                            particle[j] = particle[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's time, because the j-- retry calls
                            // ProcessLifeTime again and adds deltaTime back. The total elapsed
                            // time stays the same while it is tested against the new target
                            // keyframe, which may chain through several short segments.
                            particle[j].ElapsedTime -= deltaTime;
                        }
                        // Reprocesses slot j, which now holds either the same particle on its next
                        // keyframe or the particle swapped in from the end.
                        j--;
                        continue;
                    }
                    {
                        ref EmitterContext emitterContext = ref outputLayer.EmitterContexts[j];
                        // Shifting Position into PrevPosition gives the birth layer a one-frame
                        // path to interpolate spawns along.
                        emitterContext.PrevPosition = emitterContext.Position;
                        emitterContext.Position = particle[j].RenderPosition;
                        emitterContext.Direction = particle[j].Direction;
                        emitterContext.Color.R = particle[j].ColorR;
                        emitterContext.Color.G = particle[j].ColorG;
                        emitterContext.Color.B = particle[j].ColorB;
                        emitterContext.Color.A = particle[j].ColorA;
                        emitterContext.Size.X = particle[j].SizeX;
                        emitterContext.Size.Y = particle[j].SizeY;
                    }
                }

                emitterContexts = layer.EmitterContexts;

                // The emitter limit is clamped to the buffer capacity, so writes at ParticlesCount
                // never run past the pinned buffer.
                particleLimit = (uint)description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                for (int j = 0; j < layer.EmittersCount; j++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[j];
                    // Burst emission: pending EmitParticleCount particles are spawned in full this
                    // frame at the context's current position (delta 0), until the limit is
                    // reached. Any leftover count carries to the next frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, description, ref emitterContext, origin, transform, particle + layer.ParticlesCount, 0.0f);
                        // The return value is ignored. The call is needed for its side effect of
                        // setting KeyFrameIndex to the first target and computing the segment
                        // deltas.
                        NextKeyFrame(random, description, particle + layer.ParticlesCount);
                        {
                            ref EmitterContext outputEmitterContext = ref outputLayer.AddEmitter();
                            outputEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
                            outputEmitterContext.PrevPosition = outputEmitterContext.Position;
                            outputEmitterContext.Direction = particle[layer.ParticlesCount].Direction;
                            outputEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
                            outputEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
                            outputEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
                            outputEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
                            outputEmitterContext.Size.X = particle[layer.ParticlesCount].SizeX;
                            outputEmitterContext.Size.Y = particle[layer.ParticlesCount].SizeY;
                            // Each new birth-layer context gets the child emitter's burst size and
                            // inherits the particle's lifetime as its own emission-window basis.
                            outputEmitterContext.EmitParticleCount = outputLayer.Emitter.InitialParticleCount;
                            outputEmitterContext.EmitCount = 0.0f;
                            outputEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
                            // float.MinValue keeps ElapsedTime at the most negative float even
                            // after deltaTime is added. The rate-emission window test below
                            // therefore fails for any non-negative start time. Burst emission is
                            // not gated by ElapsedTime.
                            outputEmitterContext.ElapsedTime = random.NextFloat() <= outputLayer.Emitter.EmitProbability ?
                                0.0f : float.MinValue;
                        }
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                if (description.EmissionRate > 0)
                {
                    // EmissionRate is compared against accumulated seconds, so it acts as the
                    // interval between particles. For example, 0.005 means one particle every 5
                    // ms.
                    var averageParticleTime = description.EmissionRate;
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[j];
                        emitterContext.ElapsedTime += deltaTime;
                        // A Duration of -1 means the context emits for an unlimited time.
                        // Otherwise it stops once ElapsedTime passes Duration.
                        if (description.Duration == -1 || emitterContext.ElapsedTime <= description.Duration)
                        {
                            // The emission window is given as fractions of the context's lifetime.
                            // With LifeTime 2, start 0.25 and end 0.5, emission happens from 0.5 s
                            // up to, but not including, 1.0 s.
                            var startTime = description.StartEmitTimePercent * emitterContext.LifeTime;
                            var endTime = description.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime >= startTime && emitterContext.ElapsedTime < endTime)
                            {
                                // Accumulates the time carried from earlier frames plus this
                                // frame. Each interval consumed produces one particle.
                                var emitCount = emitterContext.EmitCount + deltaTime;
                                while (emitCount >= averageParticleTime && layer.ParticlesCount < particleLimit)
                                {
                                    // After subtraction, emitCount is how long ago in this frame
                                    // the particle was born. With deltaTime 0.02, interval 0.005
                                    // and nothing carried, the values are 0.015, 0.01, 0.005 and
                                    // 0: four particles spaced back along the parent's path.
                                    emitCount -= averageParticleTime;
                                    InitParticle(random, description, ref emitterContext, origin, transform, particle + layer.ParticlesCount, emitCount * rDeltaTime);
                                    NextKeyFrame(random, description, particle + layer.ParticlesCount);
                                    // Ages the newborn by its head start. If that already passes
                                    // its first segment, the particle is not counted, and its slot
                                    // is overwritten by the next spawn.
                                    if(ProcessLifeTime(particle + layer.ParticlesCount, description.KeyFrames, emitCount))
                                    {
                                        ref EmitterContext outputEmitterContext = ref outputLayer.AddEmitter();
                                        // PrevPosition is taken before the head-start step and
                                        // Position after it, so the child context's first movement
                                        // spans only the time the particle has lived.
                                        outputEmitterContext.PrevPosition = particle[layer.ParticlesCount].RenderPosition;
                                        StepParticle(description, particle + layer.ParticlesCount, emitCount);
                                        outputEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
                                        outputEmitterContext.Direction = particle[layer.ParticlesCount].Direction;
                                        outputEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
                                        outputEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
                                        outputEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
                                        outputEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
                                        outputEmitterContext.Size.X = particle[layer.ParticlesCount].SizeX;
                                        outputEmitterContext.Size.Y = particle[layer.ParticlesCount].SizeY;
                                        outputEmitterContext.EmitParticleCount = outputLayer.Emitter.InitialParticleCount;
                                        // Stored negative so that the child context's next
                                        // addition of deltaTime gives back emitCount, the time it
                                        // has actually existed.
                                        outputEmitterContext.EmitCount = emitCount - deltaTime;
                                        outputEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
                                        outputEmitterContext.ElapsedTime = random.NextFloat() <= outputLayer.Emitter.EmitProbability ?
                                            0.0f : float.MinValue;
                                        layer.ParticlesCount++;
                                    }
                                }
                                // Reached only when the particle limit stopped the loop. The
                                // modulo drops the backlog, so 0.023 with an interval of 0.005
                                // keeps 0.003 instead of releasing a burst later.
                                if (emitCount >= averageParticleTime)
                                    emitCount %= averageParticleTime;
                                emitterContext.EmitCount = emitCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances the particle's age and reports whether it is still before its target keyframe.
        /// KeyFrameIndex names the keyframe being approached, so the threshold is that keyframe's
        /// StartTimePercent times LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. Keyframed attributes move linearly by their
        /// per-second deltas, velocity gets explicit Euler forces and per-millisecond damping, and
        /// render position and size are then built from the simulated state plus blend and
        /// turbulence.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D force = Vector2D.Zero, temp = default;
            // Radial and tangential forces need a direction from the emit point, so they are
            // skipped at the exact origin, where the position cannot be normalized.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out temp);
                // Perpendicular to the radial direction. For Position (3,4) the radial unit is
                // (0.6,0.8) and this is (0.8,-0.6).
                Vector2D normalT = new Vector2D(temp.Y, -temp.X);

                temp.X *= particle->RadialAccel;
                temp.Y *= particle->RadialAccel;
                normalT.X *= particle->TangentialAccel;
                normalT.Y *= particle->TangentialAccel;

                force.X = temp.X + normalT.X;
                force.Y = temp.Y + normalT.Y;
            }

            force.X += description.Gravity.X;
            force.Y += description.Gravity.Y;

            // Pulls toward MagneticPoint in proportion to the distance. It uses the absolute
            // position EmitPosition + Position, not the local offset.
            temp.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            temp.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in force, in temp, out force);

            // Drag proportional to velocity and opposite to it.
            temp.X = -particle->Direction.X * description.AirResistance;
            temp.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in force, in temp, out force);

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            // Viscosity is raised to the whole number of milliseconds in the step. 16.7 ms
            // truncates to 16, so a viscosity of 0.99 scales velocity by about 0.851.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and never enters Direction, so drag and viscosity
            // do not damp it.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend factor grows with age. At half the lifetime with BlendAlphaMultiplier 0.4,
            // the render position is mixed with BlendPosition by 0.2.
            var blend = (particle->ElapsedTime / particle->LifeTime) * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blend, out particle->RenderPosition);

            Vector2D textureFlow;
            // Converts the render position into 0..1 coordinates inside TurbulenceArea. The map is
            // applied only when both coordinates fall within [0,1).
            textureFlow.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            textureFlow.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (textureFlow.X >= 0 && textureFlow.Y >= 0 && textureFlow.X < 1 && textureFlow.Y < 1)
            {
                // Turbulence strength ramps up linearly over TurbulenceFadeInTime seconds of
                // particle age and is capped at 1.
                var turbulanceIn = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (turbulanceIn > 1f)
                    turbulanceIn = 1f;

                // The map is read as one byte per pixel, with rows TurbulenceMapImageSize.Width
                // bytes apart.
                byte* pixels = (byte*)(void*)(System.IntPtr)description.TurbulenceMapImage;
                float valueX = pixels[
                    (int)(textureFlow.X * description.TurbulenceMapImageSize.Width) +
                    (int)(textureFlow.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                // The Y sample reads the same map at transposed coordinates, so a single-channel
                // image supplies two different offsets.
                float valueY = pixels[
                    (int)(textureFlow.Y * description.TurbulenceMapImageSize.Width) +
                    (int)(textureFlow.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                valueX *= (1f / 255f);
                valueY *= (1f / 255f);
                // Byte values are normalised to 0..1 and then mapped to -1..1. A byte of 191 gives
                // about 0.749 and then about 0.498.
                textureFlow.X = valueX * 2f - 1f;
                textureFlow.Y = valueY * 2f - 1f;

                Vector2D.Multiply(in textureFlow, description.TurbulenceAffectPosition * turbulanceIn, out textureFlow);
                Vector2D.Add(in particle->RenderPosition, in textureFlow, out particle->RenderPosition);

                var turbulenceAffectSize = description.TurbulenceAffectSize * turbulanceIn;
                // valueX still holds the 0..1 sample, so the same -1..1 mapping is applied again
                // here for the size offset.
                valueX = valueX * 2f - 1f;
                valueX *= turbulenceAffectSize;
                particle->RenderSizeX += valueX;
                // Clamped so a strong negative offset cannot produce a negative render size.
                if (particle->RenderSizeX < 0)
                    particle->RenderSizeX = 0;

                valueY = valueY * 2f - 1f;
                valueY *= turbulenceAffectSize;
                particle->RenderSizeY += valueY;
                if (particle->RenderSizeY < 0)
                    particle->RenderSizeY = 0;
            }
        }

        /// <summary>
        /// Moves the particle to its next segment and computes per-second deltas that reach the
        /// target keyframe's value, plus fresh variance, exactly at the target's start time.
        /// Returns false when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7848008* particle)
        {
            // The particle has reached the last keyframe. It restarts at keyframe 0 with age 0
            // only if the emitter loops, has at least two keyframes and the particle has a
            // positive lifetime.
            if (particle->KeyFrameIndex >= (emitter.KeyFrames.Length - 1))
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 current = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // UpdateFlags of the segment's source keyframe decide which attributes change during
            // the segment.
            var neededComponents = current.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 other = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // Inverse of the seconds remaining until the target keyframe. With LifeTime 2, target
            // StartTimePercent 0.5 and ElapsedTime 0.25, 0.75 s remain and rTime is about 1.333.
            var rTime = 1.0f / (other.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((neededComponents & ParticlesFlags.ColorR) != 0)
            {
                var turbulence = 1f - (random.NextFloat() * 2f);
                var tcR = other.Color.R;
                // The distance to the randomised target value divided by the remaining time, so
                // linear stepping arrives on schedule.
                particle->DeltaColorR = (tcR + other.ColorVariance.R * turbulence -
                    particle->ColorR) * rTime;
            }
            else
                particle->DeltaColorR = 0;
            if ((neededComponents & ParticlesFlags.ColorG) != 0)
            {
                var turbulence = 1f - (random.NextFloat() * 2f);
                var tcG = other.Color.G;
                particle->DeltaColorG = (tcG + other.ColorVariance.G * turbulence -
                    particle->ColorG) * rTime;
            }
            else
                particle->DeltaColorG = 0;
            if ((neededComponents & ParticlesFlags.ColorB) != 0)
            {
                var turbulence = 1f - (random.NextFloat() * 2f);
                var tcB = other.Color.B;
                particle->DeltaColorB = (tcB + other.ColorVariance.B * turbulence -
                    particle->ColorB) * rTime;
            }
            else
                particle->DeltaColorB = 0;
            if ((neededComponents & ParticlesFlags.ColorA) != 0)
            {
                var turbulence = 1f - (random.NextFloat() * 2f);
                var tcA = other.Color.A;
                particle->DeltaColorA = (tcA + other.ColorVariance.A * turbulence -
                    particle->ColorA) * rTime;
            }
            else
                particle->DeltaColorA = 0;

            if ((neededComponents & ParticlesFlags.SizeX) != 0)
            {
                var turbulence = 1f - (random.NextFloat() * 2f);
                particle->DeltaSizeX = (other.Size.X + other.SizeVariance.X * turbulence -
                    particle->SizeX) * rTime;
            }
            else
                particle->DeltaSizeX = 0;
            if ((neededComponents & ParticlesFlags.SizeY) != 0)
            {
                var turbulence = 1f - (random.NextFloat() * 2f);
                particle->DeltaSizeY = (other.Size.Y + other.SizeVariance.Y * turbulence -
                    particle->SizeY) * rTime;
            }
            else
                particle->DeltaSizeY = 0;

            if ((neededComponents & ParticlesFlags.Rotate) != 0)
            {
                var turbulence = 1f - (random.NextFloat() * 2f);
                particle->DeltaRotate = (other.Rotate + other.RotateVariance * turbulence -
                    particle->Rotate) * rTime;
            }
            else
                particle->DeltaRotate = 0;

            // The draw is taken whether or not Frame is flagged.
            var multiplier = 1f - (random.NextFloat() * 2f);
            if ((neededComponents & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (other.Frame + other.FrameVariance * multiplier - particle->Frame) * rTime;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * multiplier;

            return true;
        }
    }
}
