/*
 * Advances one layer of particles by a frame and spawns new ones from the layer's emitters. Update
 * reads the layer's byte buffer as packed particle records. For each record, ProcessLifeTime adds
 * the frame time and checks it against the next keyframe's start, and StepParticle moves the
 * particle while that start is not yet reached. Otherwise NextKeyFrame aims the particle at the
 * following keyframe or reports that it should be removed. New particles come from per-emitter
 * pending counts and from a time accumulator; each one runs through InitParticle, then
 * NextKeyFrame, before it is stepped or counted. Live particles always fill the first
 * ParticlesCount slots.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    using static MathHelper;

    public class LayerUpdater1054328828 : LayerUpdater
    {
        /// <summary>
        /// Update casts the layer's byte buffer to an array of these records, so this byte size is
        /// the stride every slot uses.
        /// </summary>
        public override unsafe Int32 ParticleSize
        {
            get { return sizeof(Particle14139464); }
        }

        /// <summary>
        /// Sets up a new record. Most values are base plus variance times rnd, where rnd is 1 minus
        /// twice a NextFloat draw, so a draw of 0.25 gives 0.5. Draws are taken in a fixed order,
        /// so reordering these steps changes every value produced from the same seed. delta places
        /// the emission point between the context's current and previous positions.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, Single delta)
        {
            Vector2D coord0, position;
            Single rnd;
            // LifeTime
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Example: LifeTime 2, LifeTimeVariance 0.5 and rnd -0.4 give a life of 1.8 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
            // Index 0 is only a start point: the callers run NextKeyFrame right after this, which
            // moves the index to 1 and sets the per-second deltas.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            // Emission Position
            Vector2D v = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta; with Position (10,0),
            // PrevPosition (0,0) and delta 0.25 the particle starts at (7.5,0), and delta 0 gives
            // the current position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out v);
            Vector2D.Multiply(in v, delta, out v);
            Vector2D.Add(in emitterContext.Position, in v, out particle->EmitPosition);
            // Position
            emitter.Function.Function(random, emitter, out position);
            // The two draws in coord0 serve both as position jitter here and as the color mask
            // pixel below, so where a particle lands and which mask pixel it takes are tied
            // together.
            coord0.X = random.NextFloat();
            position.X += (coord0.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            coord0.Y = random.NextFloat();
            position.Y += (coord0.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of transform is applied; EmitPosition supplies the offset, and the
            // two are added to give RenderPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Direction
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // The angle is in degrees before ToRadians; the resulting unit direction goes through
            // the same 2x2 transform as the position.
            CosSin(ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            // Speed
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Scaling by speed turns Direction from a unit vector into a velocity, which
            // StepParticle integrates.
            Single speed = emitter.Speed + emitter.SpeedVariance * rnd;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            // RadialAccel
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;
            // TangentialAccel
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;
            // Speed Inheritance
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Color Mask
            var maskX = (Int32)(coord0.X * (emitter.ColorMaskImageSize.Width - 1));
            var maskY = (Int32)(coord0.Y * (emitter.ColorMaskImageSize.Height - 1));
            var color = (UInt32*)(void*)(IntPtr)emitter.ColorMaskImage;
            color += maskX + maskY * emitter.ColorMaskImageSize.Width;
            var outputColor = new Color() { Argb = *color };
            var ditherColor = new ColorF();
            // Each channel byte becomes a factor near 0 to 1, e.g. 128 gives about 0.502.
            ditherColor.R = outputColor.R * (1.0f / 255);
            ditherColor.G = outputColor.G * (1.0f / 255);
            ditherColor.B = outputColor.B * (1.0f / 255);
            ditherColor.A = outputColor.A * (1.0f / 255);
            // Color.R
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Keyframe 0's color is scaled by the mask, blended with the context color by
            // ColorInheritance, then jittered. Example: color 1.0, mask 0.5, inheritance 0.25,
            // context 0.8 gives 0.5*0.75 + 0.8*0.25 = 0.575. The mask is kept so NextKeyFrame can
            // scale later targets the same way.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorMaskR = ditherColor.R;
            particle->ColorR *= ditherColor.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * rnd;
            // Color.G
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorMaskG = ditherColor.G;
            particle->ColorG *= ditherColor.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * rnd;
            // Color.B
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorMaskB = ditherColor.B;
            particle->ColorB *= ditherColor.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * rnd;
            // Color.A
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorMaskA = ditherColor.A;
            particle->ColorA *= ditherColor.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * rnd;
            // Size
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Only the X size is kept; RenderSizeX mirrors it here and in StepParticle.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * rnd;
            particle->RenderSizeX = particle->SizeX;
            // Rotate
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * rnd;
            // Frame
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * rnd;
            // Frame Speed
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // NextKeyFrame, called right after this by both emit paths, draws again and assigns
            // FrameSpeed anew.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
        }

        /// <summary>
        /// frameTime is in milliseconds. oneFrameTimeReal is its reciprocal in seconds and turns
        /// leftover accumulator seconds into the delta fraction InitParticle uses. For example, 16
        /// ms gives 0.016 s and 62.5.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, Single frameTime)
        {
            Single oneFrameTime = frameTime * 0.001f; // sec
            Single oneFrameTimeReal = 1.0f / oneFrameTime; // sec
            // Pinning the buffer keeps the particle pointers valid for the whole update, emission
            // included.
            fixed (Byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle14139464*)particlesData;
                var description = layer.Emitter;

                // ParticlesCount is re-read on every pass because removals shrink it inside the
                // loop.
                for (Int32 i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], description.KeyFrames, oneFrameTime))
                    {
                        StepParticle(description, &particles[i], oneFrameTime);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, description, &particles[i]))
                        {
                            // Removal copies the last live record into this slot, so order is not
                            // kept. The moved record has not been processed this frame yet, and
                            // the i-- below visits it. If this was the last slot, the shrunken
                            // count ends the loop.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= oneFrameTime;
                        }
                        // A particle that advanced keyframes is run through ProcessLifeTime again
                        // after the frame time is taken back, so it is added once; a segment shorter than that
                        // time can advance again within the same frame.
                        i--;
                    }
                }

                // Emit Particles for Individual
                var emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so the emit loops never write past the buffer.
                var particleLimit = (UInt32)description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (Int32 i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Pending burst counts are drained only while there is room; the rest stays in
                    // EmitParticleCount for later frames. Burst particles start at the current
                    // position, with delta 0, and are not stepped this frame.
                    while (emitterContext.EmitParticleCount > 0 &&
                           layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, description, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Emit Particles for Infinite
                Single emissionRate = description.EmissionRate;
                // EmissionRate acts as an interval in seconds: the accumulator gains frame seconds
                // and spends one interval per particle.
                if (emissionRate > 0.0f)
                {
                    for (Int32 i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // ElapsedTime
                        Single elapsedTime = (emitterContext.ElapsedTime += oneFrameTime);
                        // Duration - Test
                        if (description.Duration == -1.0f || elapsedTime <= description.Duration)
                        {
                            // StartEmitTime - Test
                            Single startEmitTime = description.StartEmitTimePercent * emitterContext.LifeTime;
                            // EndEmitTime - Test
                            Single endEmitTime = description.EndEmitTimePercent * emitterContext.LifeTime;
                            // EmitParticle
                            if (emitterContext.ElapsedTime >= startEmitTime &&
                                emitterContext.ElapsedTime < endEmitTime)
                            {
                                // Example: rate 0.005, frame 0.016, stored 0.002 gives 0.018.
                                // Three particles are emitted with leftovers 0.013, 0.008 and
                                // 0.003 and deltas 0.8125, 0.5 and 0.1875. Earlier ones start
                                // nearer PrevPosition and are stepped by their longer leftover,
                                // which spreads them along the emitter's path.
                                Single emitCount = emitterContext.EmitCount + oneFrameTime;
                                while (emitCount >= emissionRate &&
                                       layer.ParticlesCount < particleLimit)
                                {
                                    emitCount -= emissionRate;
                                    InitParticle(random, description, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * oneFrameTimeReal);
                                    NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
                                    // A particle whose leftover time already passes its first
                                    // keyframe is not counted, so the next emission writes over
                                    // the same slot.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], description.KeyFrames, emitCount))
                                    {
                                        StepParticle(description, &particles[layer.ParticlesCount], emitCount);
                                        layer.ParticlesCount++;
                                    }
                                }
                                // This branch runs only when the particle limit stopped the loop.
                                // The modulo drops whole unspent intervals, e.g. 0.018 % 0.005 =
                                // 0.003, so there is no backlog to burst out later.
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
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe being approached, and its start is a fraction of the
        /// particle's life. Example: LifeTime 2 and StartTimePercent 0.5 put the boundary at 1
        /// second, and the method returns false from then on.
        /// </summary>
        protected unsafe Boolean ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, Single timeInSeconds)
		{
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds. Color, size and rotation use the linear
        /// deltas set by NextKeyFrame, and Frame uses FrameSpeed. Motion sums the forces into the
        /// velocity before moving the position.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle14139464* particle, Single timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D forces = Vector2D.Zero;
            Vector2D vector;

            // Vortex Field
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D radialVector = default;
                Vector2D.Normalize(in particle->Position, out radialVector);
                // (Y, -X) is the radial direction turned a quarter turn: radial (1,0) gives
                // tangential (0,-1).
                Vector2D tangentialVector = new Vector2D(radialVector.Y, -radialVector.X);
                radialVector.X *= particle->RadialAccel;
                radialVector.Y *= particle->RadialAccel;
                tangentialVector.X *= particle->TangentialAccel;
                tangentialVector.Y *= particle->TangentialAccel;
                forces.X = radialVector.X + tangentialVector.X;
                forces.Y = radialVector.Y + tangentialVector.Y;
            }

            // Gravity
            forces.X += description.Gravity.X;
            forces.Y += description.Gravity.Y;

            // Magnetic Field
            vector.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            vector.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in forces, in vector, out forces);

            // AirResistance
            vector.X = -particle->Direction.X * description.AirResistance;
            vector.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in forces, in vector, out forces);

            // Direction
            particle->Direction.X += forces.X * timeInSeconds;
            particle->Direction.Y += forces.Y * timeInSeconds;

            // Viscosity
            var viscosity = Power(description.Viscosity, (Int32)(timeInSeconds * 1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            // Position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            // RenderPosition
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Example: elapsed 1, LifeTime 2 and BlendAlphaMultiplier 0.5 pass 0.25 to Mix.
            Single alpha = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, alpha, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe. It sets per-second deltas that bring each
        /// flagged value to the new keyframe's target, variance included, exactly at that
        /// keyframe's start time. It returns false when the particle should be removed.
        /// </summary>
        protected unsafe Boolean NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle14139464* particle)
        {
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive life; it restarts
                // the particle's own clock at keyframe 0.
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    // フレームアニメ終了、削除対象
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyFrame0 = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which values change during the coming
            // segment.
            var updateFlags = keyFrame0.UpdateFlags;

            particle->KeyFrameIndex++;
            Single rnd;

            ref KeyFrame2 keyFrame1 = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // This is the reciprocal of the seconds left until the new keyframe begins. Example:
            // LifeTime 2, start 0.5 and elapsed 0.4 give 1/0.6 ≈ 1.667, so a red value going from
            // 0.2 to a target of 0.8 changes by 1.0 per second and lands at 0.8 at 1 second.
            var rdnTimePeriod = 1.0f / (keyFrame1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Color.R
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                // The target is scaled by the mask taken at spawn, so the mask tints every
                // keyframe, not only the first.
                var colorR = keyFrame1.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (colorR + keyFrame1.ColorVariance.R * rnd - particle->ColorR) * rdnTimePeriod;
            }
            else
            {
                // A zero delta holds this channel at its current value until the next keyframe.
                particle->DeltaColorR = (0.0f);
            }

            // Color.G
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                var colorG = keyFrame1.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (colorG + keyFrame1.ColorVariance.G * rnd - particle->ColorG) * rdnTimePeriod;
            }
            else
            {
                particle->DeltaColorG = (0.0f);
            }

            // Color.B
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                var colorB = keyFrame1.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (colorB + keyFrame1.ColorVariance.B * rnd - particle->ColorB) * rdnTimePeriod;
            }
            else
            {
                particle->DeltaColorB = (0.0f);
            }

            // Color.A
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                var colorA = keyFrame1.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (colorA + keyFrame1.ColorVariance.A * rnd - particle->ColorA) * rdnTimePeriod;
            }
            else
            {
                particle->DeltaColorA = (0.0f);
            }

            // Size
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                // Only the X size animates; there is no Y delta.
                particle->DeltaSizeX = (keyFrame1.Size.X + keyFrame1.SizeVariance.X * rnd - particle->SizeX) * rdnTimePeriod;
            }
            else
            {
                particle->DeltaSizeX = (0.0f);
            }

            // Rotate
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (keyFrame1.Rotate + keyFrame1.RotateVariance * rnd - particle->Rotate) * rdnTimePeriod;
            }
            else
            {
                particle->DeltaRotate = (0.0f);
            }

            // FrameSpeed
            rnd = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed is solved so Frame reaches the keyframe's
                // value on time. Otherwise the emitter's base speed and variance are drawn again.
                particle->FrameSpeed = (keyFrame1.Frame + keyFrame1.FrameVariance * rnd - particle->Frame) * rdnTimePeriod;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
            }

            return true;
        }
    }
}
