/*
 * Simulates a particle layer whose particles carry red, blue and alpha channels, a horizontal
 * size, a rotation and an animation frame. They also accelerate radially and tangentially around
 * their emit point. Update ages the live particles, advancing or swap-removing those that reach
 * their target keyframe. It then emits new ones for each emitter context from a carried time
 * accumulator. InitParticle draws each property from emitter or keyframe-0 values with random
 * variance, and NextKeyFrame turns the distance to the next keyframe into per-second rates.
 * StepParticle integrates those rates together with the acceleration, working on records read in
 * place from the layer's byte buffer.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater5718136 : LayerUpdater
    {
        public override int ParticleSize => sizeof(Particle5718088);

        /// <summary>
        /// Builds one particle for an emission that happened delta of a frame before the frame
        /// ends. Each varied property is base plus variance times r = 1 - 2*NextFloat. Every draw
        /// takes the next random value in a fixed order, so inserting or moving a draw changes all
        /// later properties for the same seed.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5718088* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            var randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randBase;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            {
                var emitterDistance = new Vector2D();
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterDistance);
                Vector2D.Multiply(emitterDistance, delta, out emitterDistance);
                // The emit point lies between the emitter's current and previous positions. A
                // delta of 0 gives Position, 1 gives PrevPosition, and 0.5 the midpoint.
                Vector2D.Add(in emitterContext.Position, emitterDistance, out particle->EmitPosition);
            }



            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D sourcePosition);
            var radius = random.NextFloat();
            sourcePosition.X += (radius * 2.0f - 1.0f) * emitter.PositionVariance.X;
            sourcePosition.X += emitter.EmitterPosition.X - origin.X;

            radius = random.NextFloat();
            sourcePosition.Y += (radius * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            sourcePosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // The offset passes only through the matrix's linear part. Emitter movement lives
            // separately in EmitPosition, and RenderPosition adds the two.
            particle->Position.X = transform.A * sourcePosition.X + transform.B * sourcePosition.Y;
            particle->Position.Y = transform.C * sourcePosition.X + transform.D * sourcePosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            // The launch angle in degrees plus variance becomes a unit vector. It goes through the
            // same matrix and is then scaled by speed, giving a velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randBase), out var x, out var y);

            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            var speed = emitter.Speed + emitter.SpeedVariance * randBase;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            // Accelerations are fixed per particle at birth. StepParticle applies RadialAccel away
            // from the emit point and TangentialAccel at right angles to that.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randBase;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randBase;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randBase;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randBase;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randBase;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randBase;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            // Rotate and Frame start from keyframe 0. FrameSpeed comes from the emitter, and
            // NextKeyFrame may replace it at each keyframe change.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randBase;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randBase;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randBase;
        }

        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // 20 ms becomes 0.02 s, and deltaTimeInv 50 turns leftover emission time into a
            // fraction of the frame.
            var deltaTime = frameTime * 0.001f;
            var deltaTimeInv = 1.0f / deltaTime;

            layer.ElapsedTime += deltaTime;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle5718088*)particlesData;

                PhysicsEnvironmentContext context;
                context.ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, &context);



                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, &context, &particles[i], deltaTime);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Swap-remove: the last particle is copied into slot i, so order is
                            // not kept. i-- then reprocesses slot i, whether it now holds the
                            // moved particle or the same one on its new keyframe. The moved
                            // particle gets this frame's time added, and a particle that just advanced
                            // has its frame time taken back first, so it is added once.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= deltaTime;
                        }

                        i--;
                    }
                }



                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // New particles are written straight into the buffer at index ParticlesCount, so
                // the cap is the smaller of ParticleLimit and Capacity.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref var environment = ref layer.EmitterEnvironment;
                var emissionTime = environment.EmissionRate;
                if (emissionTime > 0.0f)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        // The context clock runs even when the checks below skip it. A skip leaves
                        // EmitCount unchanged, so time outside the window or before the start
                        // never adds particles later.
                        var elapsedTime = emitterContext.ElapsedTime += deltaTime;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        if (environment.Duration != -1.0f && elapsedTime > environment.Duration)
                        {
                            continue;
                        }

                        if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                        {
                            var startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // Interval 0.01 s, carry 0.004 and a 0.02 s frame give 0.024. Two
                        // particles are emitted, with leftovers 0.014 and 0.004, and the final
                        // 0.004 is stored.
                        var adjustedEmitCount = emitterContext.EmitCount + deltaTime;

                        while (adjustedEmitCount >= emissionTime && layer.ParticlesCount < particleLimit)
                        {
                            adjustedEmitCount -= emissionTime;

                            {
                                // Leftover time as a share of the frame: 0.7 and 0.2 in that
                                // example. It places the emit point along the emitter's path, and
                                // the same leftover time is used to age and step the particle.
                                var deltaTimePercentage = adjustedEmitCount * deltaTimeInv;

                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], deltaTimePercentage);
                            }

                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // Ages the new particle by its leftover time. When that crosses its
                            // target keyframe, it advances and is rechecked with no extra time
                            // until it sits before a keyframe or NextKeyFrame fails.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, adjustedEmitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, &context, &particles[layer.ParticlesCount], adjustedEmitCount);

                                // The particle is committed only if it hasn't already passed its
                                // last keyframe. Otherwise the slot is reused on the next loop
                                // pass.
                                layer.ParticlesCount++;
                            }
                        }

                        if (adjustedEmitCount >= emissionTime)
                        {
                            // True only when the particle limit cut emission short. The modulo
                            // keeps less than one interval, so reaching the limit never queues a
                            // burst; for example, 0.027 with interval 0.01 becomes 0.007.
                            adjustedEmitCount %= emissionTime;
                        }

                        emitterContext.EmitCount = adjustedEmitCount;
                    }
                }
            }
        }

        protected bool ProcessLifeTime(Particle5718088* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            // The target's start is StartTimePercent of this particle's own lifetime, so a varied
            // lifetime stretches or shrinks its whole keyframe schedule.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// StepParticle in this class uses per-particle accelerations rather than context data, so
        /// nothing is scaled here.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5718088* particle, float timeInSeconds)
        {
            // Values change linearly at the rates set by NextKeyFrame and reach the keyframe
            // targets when its start time arrives.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // Frame advances by FrameSpeed, which is either an emitter speed or a rate toward a
            // keyframe frame value.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            var radial = Vector2D.Zero;
            Vector2D normalPosition;
            // Position is the offset from the emit point, so its normal points away from it. A
            // particle exactly at its emit point gets no acceleration, because the zero vector
            // isn't normalized. Example: offset (3, 4) gives normal (0.6, 0.8) and tangent (0.8,
            // -0.6). RadialAccel 10 and TangentialAccel 5 then give acceleration (6 + 4, 8 - 3) =
            // (10, 5).
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out normalPosition);
                var tangential = new Vector2D(normalPosition.Y, -normalPosition.X);

                normalPosition.X *= particle->RadialAccel;
                normalPosition.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                radial.X = normalPosition.X + tangential.X;
                radial.Y = normalPosition.Y + tangential.Y;
            }

            // Velocity changes before position, so this step's movement already uses the new
            // velocity.
            particle->Direction.X += radial.X * timeInSeconds;
            particle->Direction.Y += radial.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5718088* particle)
        {
            // At the last keyframe, a particle either dies or, with Loopback, restarts at keyframe
            // 0 with its elapsed time reset to zero. A particle with no lifetime dies even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref var last = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties move toward the next
            // one. With a flag clear, the rate is zero and the value holds.
            var flags = last.UpdateFlags;

            particle->KeyFrameIndex++;
            ref var current = ref keyframes[particle->KeyFrameIndex];

            // Reciprocal of the seconds until the target starts. With a lifetime of 4 s, a
            // StartTimePercent of 0.25 and an elapsed 0.5, it is 1/0.5 = 2. Rotate going from 0 to
            // 90 then gets DeltaRotate 180 per second and reaches 90 at 1 s.
            var deltaTime = 1.0f / (current.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            var rand = 0.0f;

            /* Color */
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                var target = current.Color.R;
                target += current.ColorVariance.R * rand;
                particle->DeltaColorR = (target - particle->ColorR) * deltaTime;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                var target = current.Color.B;
                target += current.ColorVariance.B * rand;
                particle->DeltaColorB = (target - particle->ColorB) * deltaTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                var target = current.Color.A;
                target += current.ColorVariance.A * rand;
                particle->DeltaColorA = (target - particle->ColorA) * deltaTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            /* Size */
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                var target = current.Size.X;
                target += current.SizeVariance.X * rand;
                particle->DeltaSizeX = (target - particle->SizeX) * deltaTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            /* Rotate */
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                var target = current.Rotate;
                target += current.RotateVariance * rand;
                particle->DeltaRotate = (target - particle->Rotate) * deltaTime;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            /* Frame */
            rand = 1.0f - random.NextFloat() * 2.0f;
            // The random value drawn just above is used up whether or not this flag is set, unlike
            // the draws for the other properties. With the flag, FrameSpeed becomes the rate that
            // reaches the target frame at the keyframe. Without it, a fresh emitter speed is
            // drawn, so every keyframe change without the flag rerolls the animation speed.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                var target = current.Frame;
                target += current.FrameVariance * rand;
                particle->FrameSpeed = (target - particle->Frame) * deltaTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }

            return true;
        }
    }
}
