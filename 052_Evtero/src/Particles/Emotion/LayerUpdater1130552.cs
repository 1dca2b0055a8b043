/*
 * Ages and spawns the particles of one layer each frame, for a particle that tracks red, blue and
 * width. Update first steps every live particle with ProcessLifeTime and StepParticle. When a
 * particle reaches its target keyframe, NextKeyFrame either retargets it or ends it so Update can
 * drop it. Update then turns each emitter context's accumulated time into new particles through
 * InitParticle. All random values come from the shared XorshiftRandom in a fixed order, so
 * reordering the draws changes the results for a given seed.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1130552 : LayerUpdater
    {
        /// <summary>
        /// Update reads ParticlesData as Particle1130504 slots of this many bytes.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1130504);
        /// <summary>
        /// delta here is the leftover emission time as a fraction of the frame, and it places the
        /// particle back along the emitter's path.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1130504* particle, float delta)
        {
            Vector2D velocity;
            ref var emitter = ref layer.Emitter;
            // r = 1 - 2u maps a draw u to [-1, 1]; e.g. LifeTime 2, variance 0.5 and u 0.25 give r
            // 0.5 and a life of 2.25.
            var r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            var delta2 = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0.25 puts the
            // particle a quarter of the way back toward PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
            Vector2D.Multiply(in delta2, delta, out delta2);
            Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);
            // The vector from Emit is an offset, not a speed: jitter and the emitter position
            // relative to origin are added, then the 2x2 transform (A x + B y, C x + D y) maps it
            // into Position, which is kept relative to EmitPosition.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out velocity);
            delta2.X = random.NextFloat();
            velocity.X += (delta2.X * 2 - 1.0f) * emitter.PositionVariance.X;
            velocity.X += emitter.EmitterPosition.X - origin.X;
            delta2.Y = random.NextFloat();
            velocity.Y += (delta2.Y * 2 - 1.0f) * emitter.PositionVariance.Y;
            velocity.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * velocity.X + transform.B * velocity.Y;
            particle->Position.Y = transform.C * velocity.X + transform.D * velocity.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            // Angle is in degrees and the heading goes through the same transform, so e.g. angle
            // 0, Speed 100 and an identity transform give Direction (100, 0) per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            var speed = emitter.Speed + emitter.SpeedVariance * r;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            // Start values come from keyframe 0 plus variance, so KeyFrames must not be empty.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001, so 16 becomes 0.016; deltaR converts leftover emission
            // time into a fraction of the frame.
            var delta = frameTime * 0.001f;
            var deltaR = 1.0f / delta;
            layer.ElapsedTime += delta;
            // Slots below ParticlesCount are live; the slots above it are free for emission.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle1130504*)particlesData;
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still before its target keyframe and is just
                    // advanced.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], delta);
                    }
                    else
                    {
                        // No next keyframe: the last live particle is moved into slot i and the
                        // count drops, so particle order is not kept.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            --layer.ParticlesCount;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes delta back because revisiting the slot adds it again.
                            particles[i].ElapsedTime -= delta;
                        }
                        // Revisits slot i, which holds either the moved particle, not yet aged
                        // this frame, or the same particle with a new target, so one frame can
                        // pass several keyframes.
                        --i;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // Capped at Capacity so emission stops before the buffer's slots run out.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }

                ref var emitter = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds between particles; zero or less turns emission off.
                var emissionRate = emitter.EmissionRate;
                if (emissionRate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];
                        var timeInSeconds = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (timeInSeconds < 0) continue;
                        // Duration -1 means no end.
                        if (emitter.Duration == -1 || timeInSeconds <= emitter.Duration)
                        {
                            // e.g. Start 0.2 and End 0.5 with a context LifeTime of 10 emit only
                            // between 2 and 5 seconds.
                            if (emitter.StartEmitTimePercent != 0 || emitter.EndEmitTimePercent != 1)
                            {
                                var a = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                                var b = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < a || emitterContext.ElapsedTime > b)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries leftover time; e.g. rate 0.005, EmitCount 0.002
                            // and delta 0.016 give 0.018, making three particles with leftovers
                            // 0.013, 0.008 and 0.003, and 0.003 is kept.
                            var currentTime = emitterContext.EmitCount + delta;
                            while (currentTime >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                currentTime -= emissionRate;
                                // Built in the first free slot; a rejected particle is overwritten
                                // by the next one.
                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, currentTime * deltaR);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, currentTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Stepping by the leftover time moves a particle that was due
                                    // earlier in the frame further.
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], currentTime);
                                    ++layer.ParticlesCount;
                                }
                            }
                            // True only when the limit stopped the loop; the modulo drops the
                            // backlog rather than bursting it out later.
                            if (currentTime >= emissionRate)
                            {
                                currentTime %= emissionRate;
                            }
                            emitterContext.EmitCount = currentTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The target is StartTimePercent of the particle's own LifeTime; e.g. 0.5 of a 2 second
        /// life is 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1130504* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }
        /// <summary>
        /// radialAccel stays zero here, so Direction never changes and Position moves in a straight
        /// line while red, blue and width change linearly.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1130504* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            Vector2D radialAccel = Vector2D.Zero;
            particle->Direction.X += radialAccel.X * timeInSeconds;
            particle->Direction.Y += radialAccel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Retargets the particle at the next keyframe and sets per-second deltas so each flagged
        /// value reaches that keyframe, with fresh variance, when it starts. At the last keyframe
        /// it returns false unless Loopback is on with two or more keyframes and a positive life,
        /// which restarts at keyframe 0 and time 0.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1130504* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            // Flags come from the keyframe being left; a value whose flag is clear holds steady.
            ref var currentFrame = ref keyframes[particle->KeyFrameIndex];
            var flags = currentFrame.UpdateFlags;
            ++particle->KeyFrameIndex;
            ref var nextFrame = ref keyframes[particle->KeyFrameIndex];
            float r;
            // One over the remaining time; e.g. next StartTimePercent 0.5, LifeTime 2 and
            // ElapsedTime 0.4 leave 0.6 seconds, so red going from 0.2 to 0.8 gets DeltaColorR
            // 1.0.
            var timeToNextKeyFrame = 1 / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
                var c = nextFrame.Color.R;
                particle->DeltaColorR = (c + nextFrame.ColorVariance.R * r - particle->ColorR) * timeToNextKeyFrame;
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
                var c = nextFrame.Color.B;
                particle->DeltaColorB = (c + nextFrame.ColorVariance.B * r - particle->ColorB) * timeToNextKeyFrame;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
                particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * r - particle->SizeX) * timeToNextKeyFrame;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            return true;
        }

    }
}
