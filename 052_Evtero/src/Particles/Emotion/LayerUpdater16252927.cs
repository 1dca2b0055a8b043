/*
 * Runs the per-frame simulation for a layer of Particle16236616 records: it moves and ages
 * existing particles, spawns new ones, and mirrors births and deaths into the linked birth and
 * death layers. Update pins the layer's byte array and treats its first ParticlesCount records as
 * the live set. StepParticle integrates motion and linear channel changes, and NextKeyFrame sets
 * up the next keyframe segment when one ends. InitParticle fills a fresh slot just before
 * NextKeyFrame is called on it. Besides colour, size and frame, these particles carry a Rotate
 * value that is drawn at spawn and interpolated between keyframes.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater16252927 : LayerUpdater
    {
        /// <summary>
        /// Update indexes ParticlesData with this record size.
        /// </summary>
        public override unsafe int ParticleSize { get => sizeof(Particle16236616); }

        /// <summary>
        /// Seeds a particle from the emitter and keyframe 0. EmitPosition takes the context's point
        /// and Position holds the offset from it, so Update sums the two wherever it needs the
        /// particle's full point.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref Vector2D position, ref Vector2D origin,
            ref Matrix2D transform, Particle16236616* particle)
        {
            particle->KeyFrameIndex = 0;
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            Emitter description = layer.Emitter;

            float x = random.NextFloat();
            // The offset is a random point in the PositionVariance box around EmitterPosition,
            // minus origin, multiplied by the transform rows (A, B) and (C, D). Variance 8 with x
            // 0.25 gives -4 before the transform.
            float x2 = (description.PositionVariance.X * (x * 2 - 1) + description.EmitterPosition.X) - origin.X;
            float y2 = random.NextFloat();
            // The raw draws x and y2 survive for the colour-mask lookup, while y is overwritten by
            // each following draw.
            float y = (description.PositionVariance.Y * (y2 * 2 - 1) + description.EmitterPosition.Y) - origin.Y;
            particle->Position.X = transform.A * x2 + transform.B * y;
            particle->Position.Y = transform.C * x2 + transform.D * y;

            y = 1 - random.NextFloat() * 2;
            float sin;
            float cos;
            // Angle and AngleVariance are in degrees. The unit direction goes through the
            // transform so it turns with the position, and the drawn speed then scales it.
            MathHelper.CosSin(MathHelper.ToRadians(description.Angle + description.AngleVariance * y), out cos, out sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            y = 1 - random.NextFloat() * 2;
            float speed = description.Speed + description.SpeedVariance * y;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Each 1 - r * 2 draw maps r from 0..1 to 1..-1, giving a value within plus or minus
            // the variance of the base.
            y = 1 - random.NextFloat() * 2;
            particle->RadialAccel = description.RadialAccel + description.RadialAccelVariance * y;

            y = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = description.TangentialAccel + description.TangentialAccelVariance * y;

            // Lifetime uses the raw draw, so its variance only extends the base for draws in 0..1.
            particle->LifeTime = description.KeyFrames[0].LifeTime +
                description.KeyFrames[0].LifeTimeVariance * random.NextFloat();

            // This looks up a mask pixel in the row-major uint array. For a 4 by 4 mask with x 0.9
            // and y2 0.4, the column is (int)2.7 = 2, the row is (int)1.2 = 1, and the index is 2
            // + 4 = 6.
            int colorMaskX = (int)(x * (layer.ColorMaskWidth - 1));
            int colorMaskY = (int)(y2 * (layer.ColorMaskHeight - 1));
            uint* colorMaskPointer = (uint*)layer.ColorMask;
            colorMaskPointer += colorMaskX + colorMaskY * layer.ColorMaskWidth;
            ColorF colorMask = new ColorF(new Color(*colorMaskPointer));

            y = 1 - random.NextFloat() * 2;
            // Kept per channel so later keyframe colours are masked the same way.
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
            // Rotate is drawn from keyframe 0 like size; its per-second change is set later by
            // NextKeyFrame under the Rotate flag.
            particle->Rotate = description.KeyFrames[0].Rotate + description.KeyFrames[0].RotateVariance * y;

            y = 1 - random.NextFloat() * 2;
            particle->Frame = description.KeyFrames[0].Frame + description.KeyFrames[0].FrameVariance * y;

            y = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = description.FrameSpeed + description.FrameSpeedVariance * y;
        }

        /// <summary>
        /// Aging runs before spawning, so slots freed by dying particles are open to this frame's
        /// spawns.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, Vector2D origin, Matrix2D transform, float frameTime)
        {
            // 0.001 scales frameTime into the seconds the simulation uses, so 33 becomes 0.033.
            float timeInSeconds = frameTime * 0.001f;

            fixed (byte* layerParticlesDataPointer = layer.ParticlesData)
            {
                Particle16236616* particlesPointer = (Particle16236616*)layerParticlesDataPointer;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                Emitter description = layer.Emitter;

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Because of the short-circuit, a new segment is requested only after the
                    // current one's lifetime runs out; false from both removes the particle.
                    if (!StepParticle(description, &particlesPointer[i], timeInSeconds) &&
                        !NextKeyFrame(random, layer, &particlesPointer[i]))
                    {
                        // The birth-layer emitter at this index goes away, and the death layer
                        // gains one at the particle's final point.
                        birthLayer.RemoveEmitter(i);
                        deathLayer.AddEmitter(particlesPointer[i].EmitPosition + particlesPointer[i].Position);
                        layer.ParticlesCount--;
                        // The last live particle fills the hole, and i is decremented so it is
                        // still updated this frame. With 5 particles and index 1 dying, particle 4
                        // moves to slot 1 and the count becomes 4.
                        particlesPointer[i] = particlesPointer[layer.ParticlesCount];
                        i--;
                        continue;
                    }
                    else
                    {
                        // The birth-layer context at the particle's index follows the particle to
                        // its new point.
                        birthLayer.EmitterContexts[i].Position = particlesPointer[i].EmitPosition + particlesPointer[i].Position;
                    }
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // Casting to uint makes a negative ParticleLimit very large, so the Capacity clamp
                // then decides.
                uint particleLimit = (uint)description.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                for (int emitter = 0; emitter < layer.EmittersCount; emitter++)
                {
                    // Pending burst particles spawn until the cap is reached; the rest wait in
                    // EmitParticleCount for a later frame.
                    while (emitterContexts[emitter].EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContexts[emitter].Position, ref origin,
                            ref transform, &particlesPointer[layer.ParticlesCount]);

                        // The return value is ignored, so with one keyframe the particle keeps
                        // InitParticle's lifetime and is removed once that runs out.
                        NextKeyFrame(random, layer, &particlesPointer[layer.ParticlesCount]);

                        // One birth-layer emitter is added per burst spawn, just before the count
                        // grows.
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
                        // ElapsedTime advances even for contexts that Duration has already
                        // stopped.
                        float elapsedTime = emitterContexts[i].ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;
                        // A Duration of -1 means emission never stops; otherwise the context stops
                        // once its elapsed time passes Duration seconds.
                        if (description.Duration != -1 && elapsedTime > description.Duration)
                            continue;

                        // Spawns are paced EmissionRate seconds apart. With rate 0.1, a carry of
                        // 0.05 and a 0.3 s frame, the total of 0.35 yields three spawns with 0.25,
                        // 0.15 and 0.05 s left, and 0.05 is carried.
                        float emitCount = emitterContexts[i].EmitCount + timeInSeconds;
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            InitParticle(random, layer, ref emitterContexts[i].Position, ref origin,
                                ref transform, &particlesPointer[layer.ParticlesCount]);

                            NextKeyFrame(random, layer, &particlesPointer[layer.ParticlesCount]);

                            // Stepping by the leftover places each spawn where it would be had it
                            // been born partway through the frame. A particle whose first segment
                            // is shorter than that leftover is not counted, and its slot is
                            // reused.
                            if (StepParticle(description, &particlesPointer[layer.ParticlesCount], emitCount))
                            {
                                birthLayer.AddEmitter(particlesPointer[layer.ParticlesCount].EmitPosition +
                                    particlesPointer[layer.ParticlesCount].Position);
                                layer.ParticlesCount++;
                            }
                        }

                        // Only a loop stopped by the cap can leave emitCount at or above the rate.
                        // The modulo discards whole intervals, so 0.42 at rate 0.1 becomes about
                        // 0.02.
                        if (emitCount >= emissionRate)
                            emitCount %= emissionRate;

                        emitterContexts[i].EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds and reports whether its segment lifetime is
        /// still non-negative. On false, the position, velocity and channels are left as they were.
        /// </summary>
        protected unsafe bool StepParticle(Emitter description, Particle16236616* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            if (particle->LifeTime < 0)
                return false;

            Vector2D accelDistance = Vector2D.Zero;
            // Radial acceleration pushes along the normalised offset from the emit point and
            // tangential acceleration along its perpendicular. A zero offset has no direction, so
            // only gravity and magnetism apply then.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D radialAccelVector);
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
            // Magnetism adds MagneticForce times the vector from Position to MagneticPoint, so the
            // pull scales with distance.
            temp = description.MagneticPoint.X - particle->Position.X;
            temp2 = description.MagneticPoint.Y - particle->Position.Y;
            if (temp != 0 || temp2 != 0)
            {
                accelDistance.X += temp * description.MagneticForce;
                accelDistance.Y += temp2 * description.MagneticForce;
            }

            // Velocity is updated before position, so this step's acceleration already moves the
            // particle.
            particle->Direction.X += accelDistance.X * timeInSeconds;
            particle->Direction.Y += accelDistance.Y * timeInSeconds;

            // Viscosity is raised to the step length in whole milliseconds. A step of 0.0159 s
            // truncates to 15, so 0.98 gives 0.98^15, about 0.74.
            temp = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= temp;
            particle->Direction.Y *= temp;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // An edge crossing reflects the position about the edge line, damps the velocity by
            // that edge's bounce factor, and reverses the component across the edge. With
            // RightEdge 50, an X of 53 becomes 47.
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

            // The Y tests treat BottomEdge as the upper numeric bound and TopEdge as the lower
            // one.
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

            // Each channel moves at its current segment's rate, and Rotate changes by DeltaRotate
            // per second.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            return true;
        }

        /// <summary>
        /// Moves a particle into its next keyframe segment. The lifetime and the set of changing
        /// channels come from the keyframe it is leaving, and the target values from the one after
        /// it. On the last keyframe it wraps to keyframe 0 only with Loopback and at least two
        /// keyframes; otherwise it returns false without touching the particle.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle16236616* particle)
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
            // The deltas are rates that land each flagged channel on its target as the segment's
            // lifetime reaches zero; a size going from 20 to 40 over 0.5 s changes by 40 per
            // second.
            lifeTimeDelta = 1 / particle->LifeTime;
            // After this increment, the second fixed block reads the target keyframe.
            particle->KeyFrameIndex++;

            fixed (KeyFrame* keyFramePointer = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                float x;

                if ((updateFlags & ParticlesFlags.ColorR) != 0)
                {
                    x = 1 - random.NextFloat() * 2;
                    // The target colour is masked with the channel stored at spawn before the
                    // remaining distance is taken.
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
                    // The size draws use NextDouble narrowed to float; the other draws use
                    // NextFloat.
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

                // Rotation follows the same pattern, and unflagged segments hold Rotate still.
                if ((updateFlags & ParticlesFlags.Rotate) != 0)
                {
                    x = 1 - random.NextFloat() * 2;
                    particle->DeltaRotate = (keyFramePointer->Rotate + keyFramePointer->RotateVariance * x -
                        particle->Rotate) * lifeTimeDelta;
                }
                else
                    particle->DeltaRotate = 0;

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
