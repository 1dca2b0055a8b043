/*
 * Advances one particle layer per frame. Each particle carries a position, a velocity and a single
 * size channel; existing particles are aged, moved under scaled gravity and retired, and then each
 * emitter context spawns new ones into the same pinned byte buffer. Update drives the frame.
 * ProcessLifeTime tests whether a particle is still before its current keyframe's start time,
 * NextKeyFrame moves it on (or loops or ends it) and sets the size rate needed to reach the next
 * keyframe, and StepParticle integrates size and motion. Live particles fill the first
 * ParticlesCount slots with no gaps, and InitParticle must run before NextKeyFrame for a new
 * particle.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1048728 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets ParticlesData as an array of this
        /// struct and writes up to Capacity records into it.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1048584);

        /// <summary>
        /// Fills a newly claimed slot. The delta fraction places the spawn point between the
        /// context's current and previous positions, so a particle born earlier in the frame starts
        /// nearer where the emitter used to be.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1048584* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // The variance factor is 1 minus twice the random float: with LifeTime 2, variance 0.5
            // and a draw of 0.25, the factor is 0.5 and the life is 2.25 seconds.
            var value = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            var deltaPos = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 is the
            // current position and 1 the previous one.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPos);
            Vector2D.Multiply(in deltaPos, delta, out deltaPos);
            Vector2D.Add(in emitterContext.Position, in deltaPos, out particle->EmitPosition);

            //-------------
            Vector2D rotatedPosition;
            // The emitter function supplies a shape offset; jitter, emitter placement relative to
            // origin and the transform are applied on top of it.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out rotatedPosition);

            var rnd = random.NextFloat();
            // Jitter is drawn for X first and then Y, and each spans its own axis's variance; this
            // draw order decides which random value each field receives.
            rotatedPosition.X += (rnd * 2.0f - 1.0f) * emitter.PositionVariance.X;
            rotatedPosition.X += emitter.EmitterPosition.X - origin.X;
            rnd = random.NextFloat();
            rotatedPosition.Y += (rnd * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            rotatedPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is an offset from EmitPosition after the 2x2 transform (A B / C D) rotates
            // and scales it; StepParticle keeps adding to this offset, not to the emit point.
            particle->Position.X = transform.A * rotatedPosition.X + transform.B * rotatedPosition.Y;
            particle->Position.Y = transform.C * rotatedPosition.X + transform.D * rotatedPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            value = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees, and the direction passes through the same transform as the
            // position. No speed factor is applied, so the starting velocity is the transformed
            // unit vector, and gravity adds to it in StepParticle.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * value), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            value = 1.0f - random.NextFloat() * 2.0f;
            // Size starts from keyframe 0, so KeyFrames must hold at least one entry.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds and is turned into seconds; invElapsedTime later
            // converts leftover emission time into InitParticle's delta fraction.
            float elapsedTime = frameTime * 0.001f;
            float invElapsedTime = 1.0f / elapsedTime;
            layer.ElapsedTime += elapsedTime;

            // Pinning stops the buffer from moving while particles are reached through raw
            // pointers.
            fixed (byte* data = layer.ParticlesData)
            {
                var pParticles = (Particle1048584*)data;

                // One stack context is shared by every StepParticle call this frame and holds the
                // gravity scaled for this layer.
                var pEnvContext = stackalloc PhysicsEnvironmentContext[1];
                pEnvContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, pEnvContext);

                // Update current particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // While a particle is still before its current keyframe it only moves;
                    // otherwise it changes keyframe or is removed.
                    if (ProcessLifeTime(&pParticles[i], layer.KeyFrames, elapsedTime) == true)
                    {
                        StepParticle(layer.PhysicsEnvironment, pEnvContext, &pParticles[i], elapsedTime);
                    }
                    else
                    {
                        if (NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[i]) == false)
                        {
                            // Swap-remove: the last live particle fills this slot so the array
                            // stays dense, and particle order is not kept.
                            layer.ParticlesCount--;
                            pParticles[i] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's ageing so that, after the i-- below, the same
                            // particle is aged again against its new keyframe. Several keyframes
                            // falling inside one frame are passed in turn.
                            pParticles[i].ElapsedTime -= elapsedTime;
                        }
                        // Revisits slot i, which now holds either the same particle at its new
                        // keyframe or the one swapped in from the end.
                        i--;
                    }
                }

                //----------------
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                //----------------
                var emitterContexts = layer.EmitterContexts;
                // The effective limit is the smaller of the configured limit and the buffer
                // capacity.
                var maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticles > layer.Capacity)
                {
                    maxParticles = layer.Capacity;
                }
                ref var envirment = ref layer.EmitterEnvironment;
                var rate = envirment.EmissionRate;
                // A rate of zero or less turns off emission, and every EmitCount is left as it
                // was.
                if (rate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        //---Check duration
                        var elapsedTime2 = emitterContext.ElapsedTime += elapsedTime;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime2 < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 lets the context run with no time limit.
                        if (envirment.Duration != -1.0f && elapsedTime2 > envirment.Duration)
                        {
                            continue;
                        }
                        //---Check emit time
                        if (envirment.StartEmitTimePercent != 0.0f || envirment.EndEmitTimePercent != 1.0f)
                        {
                            // Emission is allowed only inside a window given as fractions of the
                            // context's life time, and the default window of 0 to 1 skips this
                            // test. For LifeTime 4 and a window of 0.25 to 0.5, only elapsed times
                            // from 1 to 2 seconds emit.
                            var startEmitTime = envirment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = envirment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }
                        //--------------
                        var count = emitterContext.EmitCount + elapsedTime;
                        // count accumulates seconds and the rate is spent as a period. With rate
                        // 0.1, a carried 0.05 and a 0.2 s frame, count is 0.25: this yields two
                        // particles with leftovers 0.15 and 0.05, and 0.05 is carried over.
                        while (count >= rate && layer.ParticlesCount < maxParticles)
                        {
                            count -= rate;

                            // The leftover is how long ago within this frame the particle was
                            // born: 0.15 of a 0.2 s frame gives delta 0.75, three quarters of the
                            // way back toward PrevPosition.
                            var delta = count * invElapsedTime;
                            InitParticle(random, layer, ref emitterContext, origin, transform, &pParticles[layer.ParticlesCount], delta);
                            // Moves the new particle from keyframe 0 to 1 and sets its size rate;
                            // the return value is not checked here because the loop below deals
                            // with an ended particle.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, count);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept == true)
                            {
                                // Ages the particle by its leftover time. A particle that is not
                                // kept leaves its slot unclaimed, and the next emission overwrites
                                // it.
                                StepParticle(layer.PhysicsEnvironment, pEnvContext, &pParticles[layer.ParticlesCount], count);
                                layer.ParticlesCount++;
                            }
                        }

                        // When the particle limit stops the loop early, any backlog beyond one
                        // period is dropped: count 0.35 with rate 0.1 becomes 0.05.
                        if (count >= rate)
                        {
                            count %= rate;
                        }
                        emitterContext.EmitCount = count;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and reports whether the particle is still before its current keyframe's
        /// start, at StartTimePercent of its own life time; false means that keyframe has been
        /// reached.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1048584* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity is multiplied by the layer scale once per frame rather than once per particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Semi-implicit Euler: gravity updates the velocity first, and the new velocity then moves
        /// the position. Size follows its linear rate toward the target keyframe.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1048584* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            var acceleration = Vector2D.Zero;
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1048584* particle)
        {
            // At the last keyframe the particle ends unless looping is on, there are at least two
            // keyframes and its life time is positive. Looping restarts at keyframe 0 with zero
            // elapsed time.
            if (particle->KeyFrameIndex >= (keyframes.Length - 1))
            {
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // Flags come from the keyframe being left and decide which channels interpolate toward
            // the next one.
            var flags = keyframes[particle->KeyFrameIndex].UpdateFlags;
            particle->KeyFrameIndex++;

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            // invTime is the reciprocal of the time left until the target keyframe starts. With
            // SizeX 10, a target of 30, a start of 0.5 of a 2 s life (1 s) and 0.2 s elapsed,
            // invTime is 1.25 and DeltaSizeX is 25 per second, which reaches 30 after 0.8 s.
            var invTime = 1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            //---SizeX
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var rnd = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * rnd - particle->SizeX) * invTime;
            }
            else
            {
                // Without the flag, size stays constant until the next keyframe.
                particle->DeltaSizeX = 0.0f;
            }
            return true;
        }
    }
}
