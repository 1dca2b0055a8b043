/*
 * Advances one layer of keyframed particles each frame, spawns new ones, and keeps a linked birth
 * layer and death layer in step with them. Particles are Particle15974472 records packed in the
 * layer's byte array, which Update pins and treats as a dense array of ParticlesCount entries.
 * Update first ages every particle with StepParticle. When a particle's keyframe segment runs out,
 * it asks NextKeyFrame for the next one, and a particle with no next segment is removed by moving
 * the last particle into its slot. It then spawns burst and rate-driven particles from each
 * emitter context, each filled by InitParticle and then NextKeyFrame.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater15990783 : LayerUpdater
    {
        /// <summary>
        /// Update indexes the pinned ParticlesData with this record size.
        /// </summary>
        public override unsafe int ParticleSize { get => sizeof(Particle15974472); }

        /// <summary>
        /// Fills a new particle from the emitter and keyframe 0, drawing fresh random values for
        /// the varied properties. position becomes EmitPosition, and the particle's place is kept
        /// in Position as an offset from it. The per-second deltas are left to NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref Vector2D position, ref Vector2D origin,
            ref Matrix2D transform, Particle15974472* particle)
        {
            particle->KeyFrameIndex = 0;
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            Emitter description = layer.Emitter;

            float x = random.NextFloat();
            // The offset is a random point in the variance box around EmitterPosition, made
            // relative to origin and then turned by the 2x2 transform. Variance 10 with x 0.75 and
            // zero positions gives 5 before the transform.
            float x2 = (description.PositionVariance.X * (x * 2 - 1) + description.EmitterPosition.X) - origin.X;
            float y2 = random.NextFloat();
            // y2 keeps its raw draw because y is overwritten below, and x and y2 later choose the
            // colour-mask pixel.
            float y = (description.PositionVariance.Y * (y2 * 2 - 1) + description.EmitterPosition.Y) - origin.Y;
            particle->Position.X = transform.A * x2 + transform.B * y;
            particle->Position.Y = transform.C * x2 + transform.D * y;

            // 1 - r * 2 maps r from 0..1 to 1..-1, so each property lands within plus or minus its
            // variance of the base value.
            y = 1 - random.NextFloat() * 2;
            float sin;
            float cos;
            // The launch angle in degrees becomes a unit vector, passes through the same transform
            // as the position, and is then scaled by the drawn speed.
            MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * y), out cos, out sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            y = 1 - random.NextFloat() * 2;
            float speed = description.Speed + description.SpeedVariance * y;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            y = 1 - random.NextFloat() * 2;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * y;

            y = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * y;

            // The raw draw is used without centring, so the variance lengthens the base lifetime
            // for draws in 0..1.
            particle->LifeTime = description.KeyFrames[0].LifeTime +
                description.KeyFrames[0].LifeTimeVariance * random.NextFloat();

            // The colour mask is sampled at the pixel matching the particle's place in the
            // variance box, using the same x and y2 draws. For a 5 by 3 mask, x 0.5 and y2 0.9
            // give column 2, row 1, element 2 + 1 * 5 = 7 of the row-major uint array.
            int colorMaskX = (int)(x * (layer.ColorMaskWidth - 1));
            int colorMaskY = (int)(y2 * (layer.ColorMaskHeight - 1));
            uint* colorMaskPointer = (uint*)layer.ColorMask;
            colorMaskPointer += colorMaskX + colorMaskY * layer.ColorMaskWidth;
            ColorF colorMask = new ColorF(new Color(*colorMaskPointer));

            y = 1 - random.NextFloat() * 2;
            // The mask channel is stored so NextKeyFrame can scale later keyframe colours by the
            // same amount.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR = description.KeyFrames[0].Color.R * colorMask.R + description.KeyFrames[0].ColorVariance.R * y;

            y = 1 - random.NextFloat() * 2;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG = description.KeyFrames[0].Color.G * colorMask.G + description.KeyFrames[0].ColorVariance.G * y;

            y = 1 - random.NextFloat() * 2;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB = description.KeyFrames[0].Color.B * colorMask.B + description.KeyFrames[0].ColorVariance.B * y;

            y = 1 - random.NextFloat() * 2;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA = description.KeyFrames[0].Color.A * colorMask.A + description.KeyFrames[0].ColorVariance.A * y;

            y = 1 - random.NextFloat() * 2;
            particle->SizeX = description.KeyFrames[0].Size.X + description.KeyFrames[0].SizeVariance.X * y;

            y = 1 - random.NextFloat() * 2;
            particle->SizeY = description.KeyFrames[0].Size.Y + description.KeyFrames[0].SizeVariance.Y * y;

            y = 1 - random.NextFloat() * 2;
            particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * y;

            y = 1 - random.NextFloat() * 2;
            // FrameSpeed is the rate StepParticle adds to Frame; NextKeyFrame may replace it.
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * y;
        }

        /// <summary>
        /// Aging runs before spawning, so slots freed this frame can be refilled by this frame's
        /// spawns.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, Vector2D origin, Matrix2D transform, float frameTime)
        {
            // The 0.001 factor turns frameTime into the seconds used below, so 16 becomes 0.016.
            float timeInSeconds = frameTime * 0.001f;

            fixed (byte* layerParticlesDataPointer = layer.ParticlesData)
            {
                Particle15974472* particlesPointer = (Particle15974472*)layerParticlesDataPointer;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                Emitter description = layer.Emitter;

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // NextKeyFrame is asked only when StepParticle reports the segment's lifetime
                    // used up; the particle dies only if that also fails.
                    if (!StepParticle(description, &particlesPointer[i], timeInSeconds) &&
                        !NextKeyFrame(random, layer, &particlesPointer[i]))
                    {
                        // The birth-layer emitter at this index is removed, and the death layer
                        // gains one at the particle's last point, emit point plus offset.
                        birthLayer.RemoveEmitter(i);
                        deathLayer.AddEmitter(particlesPointer[i].EmitPosition + particlesPointer[i].Position);
                        layer.ParticlesCount--;
                        // Swap-with-last removal keeps the array dense, and i steps back so the
                        // moved particle is still updated in this pass.
                        particlesPointer[i] = particlesPointer[layer.ParticlesCount];
                        i--;
                        continue;
                    }
                    else
                    {
                        // The birth-layer context at the same index follows the surviving particle
                        // to its new point.
                        birthLayer.EmitterContexts[i].Position = particlesPointer[i].EmitPosition + particlesPointer[i].Position;
                    }
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The cap is the smaller of ParticleLimit and Capacity; a negative ParticleLimit
                // becomes a huge uint and so falls back to Capacity.
                uint particleLimit = (uint)description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                for (int emitter = 0; emitter < layer.EmittersCount; emitter++)
                {
                    // Burst counts spawn at once up to the cap. Whatever the cap leaves stays in
                    // EmitParticleCount and spawns on later frames as slots free up.
                    while (emitterContexts[emitter].EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContexts[emitter].Position, ref origin,
                            ref transform, &particlesPointer[layer.ParticlesCount]);

                        // This sets the first segment's lifetime and its deltas toward keyframe 1;
                        // the result is not checked here.
                        NextKeyFrame(random, layer, &particlesPointer[layer.ParticlesCount]);

                        // Each burst spawn gets a birth-layer emitter at its starting point just
                        // before the count grows.
                        birthLayer.AddEmitter(particlesPointer[layer.ParticlesCount].EmitPosition +
                            particlesPointer[layer.ParticlesCount].Position);
                        layer.ParticlesCount++;

                        emitterContexts[emitter].EmitParticleCount--;
                    }
                }

                float emissionRate = description.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        float elapsedTime = emitterContexts[i].ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;
                        if (description.Duration != -1 && elapsedTime > description.Duration)
                            continue;

                        // EmitCount accumulates seconds, and EmissionRate is the interval between
                        // spawns. With rate 0.05, a carry of 0.02 and a 0.1 s frame, the total of
                        // 0.12 yields two particles and leaves 0.02.
                        float emitCount = emitterContexts[i].EmitCount + timeInSeconds;
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            InitParticle(random, layer, ref emitterContexts[i].Position, ref origin,
                                ref transform, &particlesPointer[layer.ParticlesCount]);

                            NextKeyFrame(random, layer, &particlesPointer[layer.ParticlesCount]);

                            // Each spawn is stepped by the time left after its spawn moment, 0.07
                            // s and then 0.02 s in that example. If that outlasts its first
                            // segment, the slot is not counted and the next spawn overwrites it.
                            if (StepParticle(description, &particlesPointer[layer.ParticlesCount], emitCount))
                            {
                                birthLayer.AddEmitter(particlesPointer[layer.ParticlesCount].EmitPosition +
                                    particlesPointer[layer.ParticlesCount].Position);
                                layer.ParticlesCount++;
                            }
                        }

                        // Only a loop stopped by the cap can end at or above the rate. The modulo
                        // drops whole intervals so the backlog does not burst out later, turning
                        // 0.23 at rate 0.05 into 0.03.
                        if (emitCount >= emissionRate)
                            emitCount %= emissionRate;

                        emitterContexts[i].EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Advances one particle by timeInSeconds with Euler steps. It returns false, changing
        /// nothing else, once the remaining segment lifetime drops below zero; a lifetime of
        /// exactly zero is still alive.
        /// </summary>
        protected unsafe bool StepParticle(Emitter description, Particle15974472* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            if (particle->LifeTime < 0)
                return false;

            Vector2D accelDistance = Vector2D.Zero;
            // Radial acceleration acts along the offset from the emit point and tangential
            // acceleration at right angles to it. A zero offset has no direction to normalise, so
            // both are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D radialAccelVector);
                // (y, -x) is the offset direction turned a quarter turn, so (1, 0) gives (0, -1).
                Vector2D tangentialAccelVector = new Vector2D(radialAccelVector.Y, -radialAccelVector.X);
                radialAccelVector.X *= particle->RadialAccel;
                radialAccelVector.Y *= particle->RadialAccel;
                tangentialAccelVector.X *= particle->TangentialAccel;
                tangentialAccelVector.Y *= particle->TangentialAccel;
                accelDistance.X = radialAccelVector.X + tangentialAccelVector.X;
                accelDistance.Y = radialAccelVector.Y + tangentialAccelVector.Y;
            }

            accelDistance.X += description.Gravity.X;
            accelDistance.Y += description.Gravity.Y;

            float temp;
            float temp2;
            // The magnetic pull grows linearly with distance to MagneticPoint, measured in the
            // same emit-relative coordinates as Position.
            temp = description.MagneticPoint.X - particle->Position.X;
            temp2 = description.MagneticPoint.Y - particle->Position.Y;
            if (temp != 0 || temp2 != 0)
            {
                accelDistance.X += temp * description.MagneticForce;
                accelDistance.Y += temp2 * description.MagneticForce;
            }

            particle->Direction.X += accelDistance.X * timeInSeconds;
            particle->Direction.Y += accelDistance.Y * timeInSeconds;

            // Damping is Viscosity raised to the step in whole milliseconds; with 0.99 and 0.016 s
            // the velocity is multiplied by 0.99^16, about 0.85.
            temp = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= temp;
            particle->Direction.Y *= temp;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Crossing an edge mirrors the position back across it and scales both velocity
            // components by that edge's bounce factor, then flips the crossing axis. With LeftEdge
            // -100, an X of -110 becomes -90.
            if (particle->Position.X < description.LeftEdge)
            {
                particle->Position.X = description.LeftEdge * 2 - particle->Position.X;
                Vector2D.Multiply(in particle->Direction, description.LeftEdgeBounce, out particle->Direction);
                particle->Direction.X = -particle->Direction.X;
            }

            if (particle->Position.X > description.RightEdge)
            {
                particle->Position.X = description.RightEdge * 2 - particle->Position.X;
                Vector2D.Multiply(in particle->Direction, description.RightEdgeBounce, out particle->Direction);
                particle->Direction.X = -particle->Direction.X;
            }

            // Bottom is tested as the larger Y bound and top as the smaller one.
            if (particle->Position.Y > description.BottomEdge)
            {
                particle->Position.Y = description.BottomEdge * 2 - particle->Position.Y;
                Vector2D.Multiply(in particle->Direction, description.BottomEdgeBounce, out particle->Direction);
                particle->Direction.Y = -particle->Direction.Y;
            }

            if (particle->Position.Y < description.TopEdge)
            {
                particle->Position.Y = description.TopEdge * 2 - particle->Position.Y;
                Vector2D.Multiply(in particle->Direction, description.TopEdgeBounce, out particle->Direction);
                particle->Direction.Y = -particle->Direction.Y;
            }

            // Colour, size and frame move linearly at the rates set for the current segment.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            return true;
        }

        /// <summary>
        /// Starts the particle's next keyframe segment. The lifetime and the set of changing
        /// channels come from the current keyframe, and the targets from the next one. On the last
        /// keyframe it loops only when Loopback is set and there are at least two keyframes;
        /// otherwise it returns false and leaves the particle untouched.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle15974472* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                    particle->KeyFrameIndex = 0;
                else
                    return false;
            }

            float lifeTimeDelta;
            ParticlesFlags updateFlags;
            fixed (KeyFrame* keyFramePointer = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                updateFlags = keyFramePointer->UpdateFlags;
                particle->LifeTime = keyFramePointer->LifeTime +
                    keyFramePointer->LifeTimeVariance * random.NextFloat();
            }
            // Each delta is (target - current) / lifetime, so the channel reaches its target as
            // the segment ends; alpha going from 1 to 0 over 2 s gives -0.5 per second.
            lifeTimeDelta = 1 / particle->LifeTime;
            // The index is advanced here, so the second fixed block reads the target keyframe.
            particle->KeyFrameIndex++;

            fixed (KeyFrame* keyFramePointer = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                float x;

                if ((updateFlags & ParticlesFlags.ColorR) != 0)
                {
                    x = 1 - random.NextFloat() * 2;
                    // Colour targets are scaled by the mask sampled at spawn, so a masked particle
                    // keeps its tint across keyframes.
                    float colorR = keyFramePointer->Color.R * particle->ColorMaskR;
                    particle->DeltaColorR = (colorR + keyFramePointer->ColorVariance.R * x -
                        particle->ColorR) * lifeTimeDelta;
                }
                else
                    particle->DeltaColorR = 0;

                if ((updateFlags & ParticlesFlags.ColorG) != 0)
                {
                    x = 1 - random.NextFloat() * 2;
                    float colorG = keyFramePointer->Color.G * particle->ColorMaskG;
                    particle->DeltaColorG = (colorG + keyFramePointer->ColorVariance.G * x -
                        particle->ColorG) * lifeTimeDelta;
                }
                else
                    particle->DeltaColorG = 0;

                if ((updateFlags & ParticlesFlags.ColorB) != 0)
                {
                    x = 1 - random.NextFloat() * 2;
                    float colorB = keyFramePointer->Color.B * particle->ColorMaskB;
                    particle->DeltaColorB = (colorB + keyFramePointer->ColorVariance.B * x -
                        particle->ColorB) * lifeTimeDelta;
                }
                else
                    particle->DeltaColorB = 0;

                if ((updateFlags & ParticlesFlags.ColorA) != 0)
                {
                    x = 1 - random.NextFloat() * 2;
                    float colorA = keyFramePointer->Color.A * particle->ColorMaskA;
                    particle->DeltaColorA = (colorA + keyFramePointer->ColorVariance.A * x -
                        particle->ColorA) * lifeTimeDelta;
                }
                else
                    particle->DeltaColorA = 0;

                if ((updateFlags & ParticlesFlags.SizeX) != 0)
                {
                    x = 1 - (float)random.NextDouble() * 2;
                    particle->DeltaSizeX = (keyFramePointer->Size.X + keyFramePointer->SizeVariance.X * x - particle->SizeX) *
                        lifeTimeDelta;
                }
                else
                    particle->DeltaSizeX = 0;

                if ((updateFlags & ParticlesFlags.SizeY) != 0)
                {
                    x = 1 - (float)random.NextDouble() * 2;
                    particle->DeltaSizeY = (keyFramePointer->Size.Y + keyFramePointer->SizeVariance.Y * x - particle->SizeY) *
                        lifeTimeDelta;
                }
                else
                    particle->DeltaSizeY = 0;

                if ((updateFlags & ParticlesFlags.Frame) != 0)
                {
                    x = 1 - random.NextFloat() * 2;
                    particle->FrameSpeed = ((keyFramePointer->Frame + keyFramePointer->FrameVariance * x - particle->Frame) * lifeTimeDelta);
                }
                else
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
            }

            return true;
        }
    }
}
