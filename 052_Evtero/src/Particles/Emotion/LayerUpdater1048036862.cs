/*
 * Advances one layer of 2D particles each frame and spawns new particles from the layer's emitter
 * contexts. Update converts the frame time from milliseconds to seconds and walks the particle
 * buffer in place. Each live particle is either stepped by StepParticle, moved to its next
 * keyframe segment by NextKeyFrame, or removed; a removed particle leaves behind an emitter on the
 * death layer. Update then emits pending bursts and rate-based particles, capped by the particle
 * limit and the layer capacity. A new particle needs InitParticle for its start state and then
 * NextKeyFrame for the per-second deltas that StepParticle applies.
 */
using Evtero;
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1048036862 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets the layer's ParticlesData bytes as an array of this struct, so this
        /// value is the byte stride of one particle in that buffer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Fills a fresh particle from keyframe 0 and the emitter's values plus random variance.
        /// Delta is the fraction of the frame since the particle's emission time, and it places the
        /// emit point that far back toward the emitter's previous position. For example, with
        /// Position (10,0), PrevPosition (0,0) and delta 0.25, moving is (-2.5,0) and EmitPosition
        /// is (7.5,0).
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            var emitter = layer.Emitter;
            // For NextFloat values between 0 and 1, this maps to a factor between 1 and -1, which
            // spreads a value symmetrically: LifeTime 2 with variance 0.5 gives 1.5 to 2.5.
            var rand = (1.0f - (random.NextFloat() * 2));
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;
            Vector2D position;
            var positionVariance = Vector2D.Zero;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D moving;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out moving);

            Vector2D.Multiply(in moving, delta, out moving);

            Vector2D.Add(in emitterContext.Position, in moving, out particle->EmitPosition);

            // The emitter function supplies the shape offset, and jitter and the emitter's offset
            // from origin are added to it before the transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            positionVariance.X = random.NextFloat();
            position.X += (positionVariance.X * 2 - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            positionVariance.Y = random.NextFloat();
            position.Y += (positionVariance.Y * 2 - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied. Position stays relative to
            // EmitPosition, and RenderPosition below is their sum.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            rand = (1.0f - (random.NextFloat() * 2));

            // The angle is in degrees. The unit direction goes through the same transform as the
            // position, so the shape's rotation or scale also turns or stretches the launch
            // direction.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out var cos, out var sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            rand = (1.0f - (random.NextFloat() * 2));

            var speed = emitter.Speed + emitter.SpeedVariance * rand;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rand = (1.0f - (random.NextFloat() * 2));

            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;

            rand = (1.0f - (random.NextFloat() * 2));

            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;

            // Inherited emitter velocity is added after the speed scaling, so the particle's own
            // speed does not scale it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            rand = (1.0f - (random.NextFloat() * 2));

            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The keyframe color is blended with the emitter context's color by ColorInheritance
            // before variance is added. For example, keyframe R 1, context R 0 and inheritance
            // 0.25 give 0.75 plus variance.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand;

            rand = (1.0f - (random.NextFloat() * 2));

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rand;

            rand = (1.0f - (random.NextFloat() * 2));

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand;

            rand = (1.0f - (random.NextFloat() * 2));

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rand;

            rand = (1.0f - (random.NextFloat() * 2));

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
            // The render size is copied now so it is valid before the first StepParticle, for
            // example if the particle dies at once.
            particle->RenderSizeX = particle->SizeX;

            rand = (1.0f - (random.NextFloat() * 2));

            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rand;
            particle->RenderSizeY = particle->SizeY;

            rand = (1.0f - (random.NextFloat() * 2));

            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rand;

            rand = (1.0f - (random.NextFloat() * 2));

            // NextKeyFrame replaces this FrameSpeed when the segment has the Frame flag.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rand;

            rand = (1.0f - (random.NextFloat() * 2));

            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; everything below works in seconds.
            var timeInSeconds = frameTime * 0.001f;
            var frameTimeInverse = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning the byte array keeps the particle pointers valid for the whole update,
            // including the swap-removal and the emission writes.
            fixed (byte* particlesPointer = layer.ParticlesData)
            {
                var particles = (Particle7848008*)particlesPointer;
                var physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                var deathLayer = layer.DeathLayer;

                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                // Gravity and wind are scaled once per frame into the shared context that every
                // StepParticle call below reads.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // ParticlesCount is reread each pass because removals shrink it during the loop.
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle is still inside its current keyframe segment after
                    // adding this frame's time.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, timeInSeconds);
                    }
                    else if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                    {
                        // The particle finished its last keyframe. Its final render state becomes
                        // the starting state of a new emitter on the death layer.
                        ref var emitterContext = ref deathLayer.AddEmitter();

                        emitterContext.Position = particles[i].RenderPosition;
                        emitterContext.PrevPosition = emitterContext.Position;
                        emitterContext.Direction = particles[i].Direction;
                        emitterContext.Color.R = particles[i].ColorR;
                        emitterContext.Color.G = particles[i].ColorG;
                        emitterContext.Color.B = particles[i].ColorB;
                        emitterContext.Color.A = particles[i].ColorA;
                        emitterContext.Size.X = particles[i].RenderSizeX;
                        emitterContext.Size.Y = particles[i].RenderSizeY;
                        // The burst size comes from the death layer's settings. In an Update like
                        // this one, such a count is spent by the burst loop before rate emission.
                        emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext.EmitCount = 0f;
                        emitterContext.LifeTime = particles[i].LifeTime;
                        // A failed roll sets float.MinValue. Adding frame seconds to that never
                        // brings it back to zero, so the context stays negative.
                        emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        layer.ParticlesCount--;

                        // Swap-removal: the last particle fills the hole, so particle order is not
                        // preserved. When i is already the last index, the particle is copied onto
                        // itself and the loop then ends.
                        particles[i] = particles[layer.ParticlesCount];

                        // Revisits index i so the swapped-in particle is processed this frame.
                        i--;
                    }
                    else
                    {
                        // A keyframe transition happened without death. The same particle is
                        // checked again against its new segment. The frame time is taken back
                        // first, so ProcessLifeTime adds it only once this frame.
                        particles[i].ElapsedTime -= timeInSeconds;
                        i--;
                    }
                }

                // Prepare runs once before any Emit call this frame.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitters = layer.EmitterContexts;
                // A negative limit becomes a very large unsigned value, so the capacity check
                // below clamps it to Capacity.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Burst particles are placed at delta 0, which is the current emitter position.
                // Whatever the limit blocks stays in EmitParticleCount for a later frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitters[i];

                    while ((emitterContext.EmitParticleCount > 0) && (layer.ParticlesCount < particleLimit))
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0f);
                        // Only the deltas are wanted here; a false result for a single-keyframe
                        // layer is ignored.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is seconds per particle: EmitCount gathers seconds, and each
                // particle costs emitRate. With rate 0.1, a 0.25 s frame and EmitCount 0,
                // particles come out with 0.15 and 0.05 s left, and 0.05 carries over.
                var emitRate = emitterEnvironment.EmissionRate;

                if (emitRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitters[i];
                        // Elapsed time advances even on frames where the checks below skip
                        // emission.
                        var elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 means the context emits without a time limit.
                        if ((emitterEnvironment.Duration != -1) && (elapsedTime > emitterEnvironment.Duration))
                        {
                            continue;
                        }

                        // The emission window is a fraction of the context's LifeTime. The check
                        // is skipped for the default full window 0 to 1. A skipped context keeps
                        // its old EmitCount, so no backlog builds up outside the window.
                        if ((emitterEnvironment.StartEmitTimePercent != 0) || (emitterEnvironment.EndEmitTimePercent != 1))
                        {
                            var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if ((emitterContext.ElapsedTime < startEmitTime) || (emitterContext.ElapsedTime > endEmitTime))
                            {
                                continue;
                            }
                        }

                        var emitCount = emitterContext.EmitCount + timeInSeconds;

                        while ((emitCount >= emitRate) && (layer.ParticlesCount < particleLimit))
                        {
                            emitCount -= emitRate;

                            // The leftover time over the frame time gives the interpolation
                            // fraction: 0.15 / 0.25 = 0.6 places the emit point 60% of the way
                            // back toward PrevPosition.
                            InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * frameTimeInverse);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The new particle is advanced by the time it has existed within this
                            // frame. If that time passes a keyframe, the particle moves on to its
                            // next keyframe as a live particle does, and it is not counted only
                            // when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            // A particle that is not kept is not counted. The next InitParticle
                            // reuses its slot.
                            if (kept)
                            {
                                // The particle is stepped only for the emitCount seconds it has
                                // existed within this frame.
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, emitCount);

                                layer.ParticlesCount++;
                            }
                        }

                        // This is reached only when the particle limit stopped emission. Dropping
                        // whole intervals keeps the backlog below one interval: 0.35 with rate 0.1
                        // leaves 0.05.
                        if (emitCount >= emitRate)
                        {
                            emitCount %= emitRate;
                        }

                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe that ends the current segment. With LifeTime 2 and
        /// that keyframe at 0.5, the particle stays in the segment until ElapsedTime reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);

            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Properties move linearly by their per-second deltas. Motion updates velocity first and
        /// then moves by the new velocity. Acceleration sums radial and tangential terms, gravity,
        /// a pull toward MagneticPoint that grows with distance, and drag opposite to velocity.
        /// Wind moves the particle without changing its velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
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

            var acceleration = Vector2D.Zero;

            // A particle sitting at its emit point has no radial direction, so radial and
            // tangential acceleration are skipped rather than normalizing a zero vector.
            if ((particle->Position.X != 0) || (particle->Position.Y != 0))
            {
                Vector2D.Normalize(in particle->Position, out var direction);

                // This is the normalized offset turned by a quarter turn, so tangential
                // acceleration pushes sideways around the emit point.
                Vector2D tangentDirection = new Vector2D(direction.Y, -direction.X);

                direction.X *= particle->RadialAccel;
                direction.Y *= particle->RadialAccel;

                tangentDirection.X *= particle->TangentialAccel;
                tangentDirection.Y *= particle->TangentialAccel;

                acceleration.X = direction.X + tangentDirection.X;
                acceleration.Y = direction.Y + tangentDirection.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // The offset runs from the particle's absolute position (EmitPosition + Position) to
            // the magnetic point, scaled by MagneticForce.
            Vector2D.Subtract(in physicsEnvironment.MagneticPoint, in particle->EmitPosition, out var magneticForce);
            Vector2D.Subtract(in magneticForce, in particle->Position, out magneticForce);
            Vector2D.Multiply(in magneticForce, physicsEnvironment.MagneticForce, out magneticForce);

            Vector2D.Add(in acceleration, in magneticForce, out acceleration);

            Vector2D.Multiply(in particle->Direction, -physicsEnvironment.AirResistance, out var resistanceForce);

            Vector2D.Add(in acceleration, in resistanceForce, out acceleration);

            Vector2D.Multiply(in acceleration, timeInSeconds, out var dirOffset);
            Vector2D.Add(in particle->Direction, in dirOffset, out particle->Direction);
            Vector2D.Multiply(in particle->Direction, timeInSeconds, out var moveOffset);
            Vector2D.Add(in particle->Position, in moveOffset, out particle->Position);
            Vector2D.Multiply(in context->Wind, timeInSeconds, out moveOffset);
            Vector2D.Add(in particle->Position, in moveOffset, out particle->Position);

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with the fraction of lifetime passed. Only RenderPosition is
            // blended, so the blend never feeds back into the physics position.
            var mixAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, mixAlpha, out particle->RenderPosition);
        }

        /// <summary>
        /// Starts the next keyframe segment. The flags of the keyframe being left choose which
        /// properties change. Each delta is the distance to the next keyframe's value plus
        /// variance, divided by the seconds left in the segment, so the target is reached as the
        /// segment ends. Returns false only when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // With Loopback, the particle restarts from keyframe 0 with ElapsedTime reset. It
            // interpolates from its current values, not from keyframe 0's values. A particle with
            // no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // The length check also keeps the index in range: with a single keyframe, the
                // reset-and-increment below would read past the end.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            var flags = keyframe.UpdateFlags;

            // After the increment, the index names the segment's end keyframe, which
            // ProcessLifeTime reads for the end time.
            particle->KeyFrameIndex++;

            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // Reciprocal of the seconds left in the segment. For example, next start 0.5 with
            // LifeTime 2 and ElapsedTime 0.2 gives 1/(1.0-0.2) = 1.25, so ColorA going from 1 to 0
            // gets a delta of -1.25 per second.
            var temp = 1 / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float rand;
            float value;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rand = (1.0f - (random.NextFloat() * 2));
                value = nextKeyFrame.Color.R;

                particle->DeltaColorR = (value + nextKeyFrame.ColorVariance.R * rand - particle->ColorR) * temp;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rand = (1.0f - (random.NextFloat() * 2));
                value = nextKeyFrame.Color.G;

                particle->DeltaColorG = (value + nextKeyFrame.ColorVariance.G * rand - particle->ColorG) * temp;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rand = (1.0f - (random.NextFloat() * 2));
                value = nextKeyFrame.Color.B;

                particle->DeltaColorB = (value + nextKeyFrame.ColorVariance.B * rand - particle->ColorB) * temp;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rand = (1.0f - (random.NextFloat() * 2));
                value = nextKeyFrame.Color.A;

                particle->DeltaColorA = (value + nextKeyFrame.ColorVariance.A * rand - particle->ColorA) * temp;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rand = (1.0f - (random.NextFloat() * 2));
                value = nextKeyFrame.Size.X;

                particle->DeltaSizeX = (value + nextKeyFrame.SizeVariance.X * rand - particle->SizeX) * temp;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                rand = (1.0f - (random.NextFloat() * 2));
                value = nextKeyFrame.Size.Y;

                particle->DeltaSizeY = (value + nextKeyFrame.SizeVariance.Y * rand - particle->SizeY) * temp;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rand = (1.0f - (random.NextFloat() * 2));
                value = nextKeyFrame.Rotate;

                particle->DeltaRotate = (value + nextKeyFrame.RotateVariance * rand - particle->Rotate) * temp;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This random value is drawn whether or not the Frame flag is set. It feeds either the
            // frame variance or the emitter's FrameSpeed variance.
            rand = (1.0f - (random.NextFloat() * 2));

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                value = nextKeyFrame.Frame;

                particle->FrameSpeed = (value + nextKeyFrame.FrameVariance * rand - particle->Frame) * temp;
            }
            else
            {
                // Without the Frame flag, the frame keeps advancing at a fresh emitter-based speed
                // instead of heading to a target frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }

            return true;
        }
    }
}
