/*
 * Simulates one particle layer whose particles carry green and blue color channels, a horizontal
 * size and a velocity pulled by scaled gravity. Update first ages every live particle, stepping it
 * while it is still before its target keyframe and otherwise advancing it with NextKeyFrame or
 * swap-removing it. It then emits new particles for each emitter context from a carried time
 * accumulator, building each one with InitParticle. NextKeyFrame turns the gap to the next
 * keyframe into per-second rates that StepParticle applies, so it has to run after every keyframe
 * change and before the next step.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1147064 : LayerUpdater
    {
        public override int ParticleSize => sizeof(Particle1146888);

        /// <summary>
        /// Builds one particle for an emission that happened delta of a frame before the frame
        /// ends. Each varied value is base plus variance times r = 1 - 2*NextFloat. The draws
        /// happen in a fixed order, so moving or adding one shifts every later property for the
        /// same seed. KeyFrameIndex starts at 0, and the caller must call NextKeyFrame right after
        /// to set the rates.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1146888* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            var randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randBase;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            {
                var emitterDistance = new Vector2D();
                // Places the emit point on the emitter's last movement: Position plus
                // (PrevPosition - Position) times delta. With Position (10, 0), PrevPosition (0,
                // 0) and delta 0.25 the particle starts at (7.5, 0). Particles emitted earlier in
                // a frame therefore sit nearer where the emitter was, spreading them along a
                // moving emitter's path.
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterDistance);
                Vector2D.Multiply(emitterDistance, delta, out emitterDistance);
                Vector2D.Add(in emitterContext.Position, emitterDistance, out particle->EmitPosition);
            }



            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D sourcePosition);
            var radius = random.NextFloat();
            sourcePosition.X += (radius * 2.0f - 1.0f) * emitter.PositionVariance.X;
            sourcePosition.X += emitter.EmitterPosition.X - origin.X;

            radius = random.NextFloat();
            sourcePosition.Y += (radius * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            sourcePosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 linear part of transform is applied, with no translation. Position
            // stays an offset from EmitPosition, and RenderPosition, their sum, is the point
            // drawn.
            particle->Position.X = transform.A * sourcePosition.X + transform.B * sourcePosition.Y;
            particle->Position.Y = transform.C * sourcePosition.X + transform.D * sourcePosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            // Angle and AngleVariance are in degrees. The unit vector goes through transform
            // before it is scaled by speed, so any scaling in transform also scales the launch
            // velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randBase), out var x, out var y);

            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            var speed = emitter.Speed + emitter.SpeedVariance * randBase;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randBase;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randBase;

            randBase = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randBase;
        }

        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds. 16 ms gives deltaTime 0.016 s and deltaTimeInv 62.5,
            // which later turns leftover emission time into a fraction of the frame.
            var deltaTime = frameTime * 0.001f;
            var deltaTimeInv = 1.0f / deltaTime;

            layer.ElapsedTime += deltaTime;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle1146888*)particlesData;

                PhysicsEnvironmentContext context;
                context.ElapsedTime = layer.ElapsedTime;

                // Fills the scaled gravity once, before any particle is stepped, because
                // StepParticle reads it from the context for every particle.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, &context);



                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the full frame time and reports whether the particle is
                    // still before its target keyframe's start; only then is it moved.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, &context, &particles[i], deltaTime);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Advanced to a new keyframe, so the frame time is taken back, because
                            // the i-- makes ProcessLifeTime run on this slot again and add it once
                            // more. Example: a lifetime of 1 s, a target at 0.5 s and an elapsed
                            // 0.49 + 0.016 = 0.506 fails the check. The particle advances, drops
                            // back to 0.49, and is rechecked against the following keyframe.
                            particles[i].ElapsedTime -= deltaTime;
                        }

                        // Revisits slot i, which now holds either the moved last particle or the
                        // same particle with a new target. A particle can therefore pass several
                        // keyframes in one frame.
                        i--;
                    }
                }



                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // Emission stops at the smaller of the environment limit and the buffer capacity,
                // since each new particle is written at index ParticlesCount.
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

                        // The context clock advances even when a check below skips it, but
                        // EmitCount is left untouched. Time spent outside the allowed window never
                        // turns into a burst later.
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

                        // The window is a fraction of the context's own LifeTime and is tested
                        // only when it is narrower than 0..1. For example, 0.2 and 0.8 on a 5 s
                        // context emit only between 1 s and 4 s.
                        if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                        {
                            var startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // EmissionRate is used as seconds between emissions. With an interval of
                        // 0.005, a carry of 0.002 and a 0.016 s frame, the total is 0.018. Three
                        // particles are emitted, leaving 0.013, 0.008 and 0.003.
                        var adjustedEmitCount = emitterContext.EmitCount + deltaTime;

                        while (adjustedEmitCount >= emissionTime && layer.ParticlesCount < particleLimit)
                        {
                            adjustedEmitCount -= emissionTime;

                            {
                                // Leftover time as a share of the frame. For 0.013, 0.008 and
                                // 0.003 in a 0.016 s frame it is about 0.81, 0.5 and 0.19.
                                var deltaTimePercentage = adjustedEmitCount * deltaTimeInv;

                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], deltaTimePercentage);
                            }

                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // Ages the new particle by its leftover time. If that alone crosses
                            // its target keyframe, the particle advances and is rechecked with no
                            // extra time until it sits before a keyframe or NextKeyFrame fails.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, adjustedEmitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, &context, &particles[layer.ParticlesCount], adjustedEmitCount);

                                layer.ParticlesCount++;
                            }
                        }

                        // True only when the particle limit ended the loop early. The modulo keeps
                        // less than one interval of carry, so a backlog is never emitted later;
                        // for example, 0.013 with interval 0.005 becomes 0.003.
                        if (adjustedEmitCount >= emissionTime)
                        {
                            adjustedEmitCount %= emissionTime;
                        }

                        emitterContext.EmitCount = adjustedEmitCount;
                    }
                }
            }
        }

        /// <summary>
        /// The target keyframe starts at StartTimePercent of this particle's own lifetime. For
        /// example, 0.5 of a 2 s lifetime is 1 s, so varied lifetimes stretch each particle's
        /// schedule.
        /// </summary>
        protected bool ProcessLifeTime(Particle1146888* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity is scaled by the layer scale, so a half-size layer falls at half the
            // acceleration.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
        }

        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1146888* particle, float timeInSeconds)
        {
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;


            var radial = Vector2D.Zero;
            // Velocity is updated before position (semi-implicit Euler). With gravity (0, 100) and
            // a 0.01 s step, Direction.Y grows by 1 before the position uses it.
            radial.X += context->Gravity.X;
            radial.Y += context->Gravity.Y;

            particle->Direction.X += radial.X * timeInSeconds;
            particle->Direction.Y += radial.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle's target to the next keyframe and sets rates that reach the new
        /// targets exactly when that keyframe's start time arrives.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1146888* particle)
        {
            // Past the last keyframe, the particle is removed unless Loopback sends it back to
            // keyframe 0 with elapsed time reset. A particle with no lifetime ends even with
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
            var flags = last.UpdateFlags;

            particle->KeyFrameIndex++;
            ref var current = ref keyframes[particle->KeyFrameIndex];

            // Reciprocal of the seconds until the new target starts. With a lifetime of 2 s, a
            // StartTimePercent of 0.5 and an elapsed 0.2, it is 1/0.8 = 1.25. SizeX going from 10
            // to 30 then gets DeltaSizeX 25 per second. The flags of the keyframe being left
            // choose which channels change.
            var deltaTime = 1.0f / (current.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            var rand = 0.0f;

            /* Color */
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                var target = current.Color.G;
                target += current.ColorVariance.G * rand;
                particle->DeltaColorG = (target - particle->ColorG) * deltaTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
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

            return true;
        }
    }
}
