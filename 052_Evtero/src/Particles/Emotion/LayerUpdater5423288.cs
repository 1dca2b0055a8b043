/*
 * Ages and spawns one layer's particles each frame, for a particle with red, green, alpha, width
 * and an animation frame that falls under gravity. Update combines the environment's gravity with
 * scale once into a stack context, then ages live particles through ProcessLifeTime and
 * StepParticle. NextKeyFrame retargets or ends the particles that reach a keyframe. Update then
 * emits new particles per emitter context through InitParticle. FrameSpeed is shared: InitParticle
 * and NextKeyFrame set it, and StepParticle adds FrameSpeed times the step to Frame.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5423288 : LayerUpdater
    {
        /// <summary>
        /// Update reads ParticlesData as Particle5423112 slots of this many bytes.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5423112);
        /// <summary>
        /// Builds a new particle with a fixed order of random draws; delta is the share of the
        /// frame since it was due.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5423112* particle, float delta)
        {
            Vector2D velocity;
            ref var emitter = ref layer.Emitter;
            var r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            var delta2 = new Vector2D();
            // EmitPosition lies between the current and previous emitter positions; delta 0.5
            // gives their midpoint.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
            Vector2D.Multiply(in delta2, delta, out delta2);
            Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);
            // Emit's vector, plus jitter and the emitter offset from origin, is transformed into
            // the starting offset from EmitPosition.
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
            // The transformed unit heading is scaled by Speed plus variance to give Direction per
            // second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            var speed = emitter.Speed + emitter.SpeedVariance * r;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            // Frame starts from keyframe 0 with variance and FrameSpeed from the emitter;
            // NextKeyFrame may replace FrameSpeed right after.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * r;
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // e.g. frameTime 16 gives delta 0.016 and deltaR 62.5.
            var delta = frameTime * 0.001f;
            var deltaR = 1.0f / delta;
            layer.ElapsedTime += delta;
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle5423112*)particlesData;
                // Built once per call on the stack and shared by every StepParticle in this frame.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                // Gravity is combined with scale here once rather than per particle.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // False means the target keyframe's start time was reached this frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], delta);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The last live particle replaces slot i, so particle order is not
                            // kept.
                            --layer.ParticlesCount;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels this frame's delta, which the revisit adds again.
                            particles[i].ElapsedTime -= delta;
                        }
                        // Reprocesses slot i with its new content or its new target.
                        --i;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // Emission never fills more than Capacity slots.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }

                ref var emitter = ref layer.EmitterEnvironment;
                var emissionRate = emitter.EmissionRate;
                // EmissionRate is the time between particles; zero or less stops emission.
                if (emissionRate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];
                        var timeInSeconds = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (timeInSeconds < 0) continue;
                        // Duration -1 lets a context emit for as long as it runs.
                        if (emitter.Duration == -1 || timeInSeconds <= emitter.Duration)
                        {
                            // e.g. Start 0 and End 0.25 with a context LifeTime of 8 emit only in
                            // the first 2 seconds.
                            if (emitter.StartEmitTimePercent != 0 || emitter.EndEmitTimePercent != 1)
                            {
                                var a = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                                var b = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < a || emitterContext.ElapsedTime > b)
                                {
                                    continue;
                                }
                            }

                            // Carrying leftover time keeps the rate independent of frame length;
                            // rate 0.01 over frames of 0.016 makes one or two particles per frame.
                            var currentTime = emitterContext.EmitCount + delta;
                            while (currentTime >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                currentTime -= emissionRate;
                                // Leftover time as a share of the frame places the particle along
                                // the emitter's path.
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
                                    // The leftover time also advances gravity, frame and color for
                                    // the new particle.
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], currentTime);
                                    ++layer.ParticlesCount;
                                }
                            }
                            // True only when the limit stopped emission; the excess is cut to
                            // below one EmissionRate.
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
        /// Adds time and returns true while the particle is before its target keyframe's start,
        /// which is StartTimePercent of its LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5423112* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Combines scale with Gravity into the context once per frame for StepParticle to read.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }
        /// <summary>
        /// Color, width and Frame change linearly; gravity is added to Direction before Position
        /// moves, so e.g. gravity (0, 10) over 0.1 s adds (0, 1) to Direction, and Position then
        /// moves by the new Direction times 0.1.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5423112* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D radialAccel = Vector2D.Zero;
            radialAccel.X += context->Gravity.X;
            radialAccel.Y += context->Gravity.Y;
            particle->Direction.X += radialAccel.X * timeInSeconds;
            particle->Direction.Y += radialAccel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Retargets the next keyframe and sets per-second deltas for flagged values; returns false
        /// at the last keyframe unless Loopback holds with at least two keyframes and a positive
        /// life, which restarts the particle at keyframe 0.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5423112* particle)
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
            ref var currentFrame = ref keyframes[particle->KeyFrameIndex];
            // Flags of the keyframe being left pick which values change toward the next one.
            var flags = currentFrame.UpdateFlags;
            ++particle->KeyFrameIndex;
            ref var nextFrame = ref keyframes[particle->KeyFrameIndex];
            float r;
            // One over the time left until the next keyframe's start; e.g. 0.25 of a 4 second life
            // at ElapsedTime 0.5 leaves 0.5 s, giving 2.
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
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
                var c = nextFrame.Color.G;
                particle->DeltaColorG = (c + nextFrame.ColorVariance.G * r - particle->ColorG) * timeToNextKeyFrame;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
                var c = nextFrame.Color.A;
                particle->DeltaColorA = (c + nextFrame.ColorVariance.A * r - particle->ColorA) * timeToNextKeyFrame;
            }
            else
            {
                particle->DeltaColorA = 0;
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
            // Drawn whether or not the Frame flag is set, so the number of draws stays the same
            // either way.
            r = 1.0f - random.NextFloat() * 2; // [-1.0f; 1.0f]
            // With the flag, FrameSpeed becomes the per-second change needed to reach the next
            // Frame plus variance; e.g. Frame 0 to 8 over 2 seconds gives 4. Without it,
            // FrameSpeed is re-rolled from the emitter, so the frame keeps running.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * r - particle->Frame) * timeToNextKeyFrame;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
            }

            return true;
        }

    }
}
