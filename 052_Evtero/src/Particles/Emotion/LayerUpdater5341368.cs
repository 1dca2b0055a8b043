/*
 * Advances one particle layer per frame. Each particle carries position, velocity, green and blue
 * colour, size and an animation frame with its own frame speed. Update first ages, moves or
 * removes the live particles, which sit densely in a pinned byte buffer; then each emitter context
 * spawns new particles at a fixed period until the particle limit. ProcessLifeTime detects when a
 * particle reaches its current keyframe, and NextKeyFrame advances, loops or ends it, setting the
 * per-second rates and frame speed for the next keyframe. StepParticle applies those rates and
 * integrates gravity, so NextKeyFrame must follow InitParticle before a new particle is stepped.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5341368 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets ParticlesData as an array of this
        /// struct and writes up to Capacity records into it.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5341192);

        /// <summary>
        /// Initializes a newly claimed slot. delta interpolates the spawn point between the
        /// context's current and previous positions, so particles born earlier in the frame start
        /// nearer the old position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5341192* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // The variance factor is 1 minus twice the random float: LifeTime 2, variance 0.5 and
            // a draw of 0.25 give a factor of 0.5 and a life of 2.25 seconds.
            var value = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            var deltaPos = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta, where 0 is the current
            // position and 1 the previous one.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPos);
            Vector2D.Multiply(in deltaPos, delta, out deltaPos);
            Vector2D.Add(in emitterContext.Position, in deltaPos, out particle->EmitPosition);

            //-------------
            Vector2D rotatedPosition;
            // The emitter function supplies a shape offset; jitter, emitter placement relative to
            // origin and the transform follow.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out rotatedPosition);

            var rnd = random.NextFloat();
            // X jitter is drawn before Y, and the order of all draws decides which random value
            // feeds each field.
            rotatedPosition.X += (rnd * 2.0f - 1.0f) * emitter.PositionVariance.X;
            rotatedPosition.X += emitter.EmitterPosition.X - origin.X;
            rnd = random.NextFloat();
            rotatedPosition.Y += (rnd * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            rotatedPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is the offset from EmitPosition after the 2x2 transform (A B / C D), and
            // StepParticle advances this offset.
            particle->Position.X = transform.A * rotatedPosition.X + transform.B * rotatedPosition.Y;
            particle->Position.Y = transform.C * rotatedPosition.X + transform.D * rotatedPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            value = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees, and the unit direction goes through the same transform as the
            // position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * value), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            value = 1.0f - random.NextFloat() * 2.0f;
            // Speed scales the direction into a velocity: Speed 100, variance 20 and a draw of
            // 0.75 give a factor of -0.5 and a speed of 90.
            var speed = emitter.Speed + emitter.SpeedVariance * value;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            value = 1.0f - random.NextFloat() * 2.0f;
            // Colour and size start from keyframe 0 plus variance, so KeyFrames needs at least one
            // entry.
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            // The animation frame starts at keyframe 0's frame with its own variance.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            // When Update calls NextKeyFrame right after this and it advances, the FrameSpeed set
            // here is replaced, because NextKeyFrame sets FrameSpeed on both branches.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds and is converted to seconds; invElapsedTime turns
            // leftover emission time into the delta fraction.
            float elapsedTime = frameTime * 0.001f;
            float invElapsedTime = 1.0f / elapsedTime;
            layer.ElapsedTime += elapsedTime;

            // The buffer stays pinned while particles are reached through raw pointers.
            fixed (byte* data = layer.ParticlesData)
            {
                var pParticles = (Particle5341192*)data;

                // One stack context, holding this frame's scaled gravity, serves every
                // StepParticle call.
                var pEnvContext = stackalloc PhysicsEnvironmentContext[1];
                pEnvContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, pEnvContext);

                // Update current particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle still before its current keyframe just moves; otherwise it
                    // advances a keyframe or is removed.
                    if (ProcessLifeTime(&pParticles[i], layer.KeyFrames, elapsedTime) == true)
                    {
                        StepParticle(layer.PhysicsEnvironment, pEnvContext, &pParticles[i], elapsedTime);
                    }
                    else
                    {
                        if (NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[i]) == false)
                        {
                            // Swap-remove: the last live particle fills this slot, so the live
                            // range stays contiguous and order changes.
                            layer.ParticlesCount--;
                            pParticles[i] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back this frame's ageing so that, after the i-- below, the
                            // same particle is aged again against its new keyframe; each keyframe
                            // passed in one frame is handled in turn.
                            pParticles[i].ElapsedTime -= elapsedTime;
                        }
                        // Revisits slot i, which now holds the advanced particle or the one moved
                        // in from the end.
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
                // With a rate of zero or less nothing is emitted and EmitCount is left unchanged.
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
                        // A Duration of -1 leaves the context without a time limit.
                        if (envirment.Duration != -1.0f && elapsedTime2 > envirment.Duration)
                        {
                            continue;
                        }
                        //---Check emit time
                        if (envirment.StartEmitTimePercent != 0.0f || envirment.EndEmitTimePercent != 1.0f)
                        {
                            // The window is given as fractions of the context's life time; the
                            // default of 0 to 1 skips the test. With LifeTime 4 and 0.25 to 0.5,
                            // only elapsed times from 1 to 2 seconds emit.
                            var startEmitTime = envirment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = envirment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }
                        //--------------
                        var count = emitterContext.EmitCount + elapsedTime;
                        // count accumulates seconds and the rate is a period. With rate 0.1, a
                        // carried 0.05 and a 0.2 s frame, count is 0.25: two particles are emitted
                        // with leftovers 0.15 and 0.05, and 0.05 is carried over.
                        while (count >= rate && layer.ParticlesCount < maxParticles)
                        {
                            count -= rate;
                            
                            // The leftover is how long ago in this frame the birth happened: 0.15
                            // of 0.2 s gives delta 0.75, three quarters of the way toward
                            // PrevPosition.
                            var delta = count * invElapsedTime;
                            InitParticle(random, layer, ref emitterContext, origin, transform, &pParticles[layer.ParticlesCount], delta);
                            // Moves the new particle from keyframe 0 to 1, setting its channel
                            // rates and frame speed; an ended particle is handled by the loop
                            // below rather than by this result.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, count);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept == true)
                            {
                                // Ages the particle by its leftover time before counting it; a
                                // particle that is not kept leaves the slot for the next emission
                                // to overwrite.
                                StepParticle(layer.PhysicsEnvironment, pEnvContext, &pParticles[layer.ParticlesCount], count);
                                layer.ParticlesCount++;
                            }
                        }

                        // If the particle limit stopped emission early, the backlog beyond one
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
        /// Adds the time and returns true while the particle is before its current keyframe's
        /// start, at StartTimePercent of its life time.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5341192* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity is scaled by the layer scale once per frame rather than for each particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Colour and size move by their linear rates. Gravity then updates the velocity, and the
        /// updated velocity moves the position (semi-implicit Euler).
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5341192* particle, float timeInSeconds)
        {
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            // The frame advances continuously: FrameSpeed 12 over 0.05 s adds 0.6 frames.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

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

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5341192* particle)
        {
            // At the last keyframe the particle ends unless Loopback is set, there are at least
            // two keyframes and its life time is positive. Looping restarts at keyframe 0 with
            // zero elapsed time.
            if (particle->KeyFrameIndex >= (keyframes.Length - 1))
            {
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // Flags come from the keyframe being left and choose which channels interpolate toward
            // the next one.
            var flags = keyframes[particle->KeyFrameIndex].UpdateFlags;
            particle->KeyFrameIndex++;

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            // invTime is the reciprocal of the time left to the target keyframe's start. With
            // SizeX 10, a target of 30, a start of 0.5 of a 2 s life and 0.2 s elapsed, invTime is
            // 1.25 and DeltaSizeX is 25 per second, reaching 30 after 0.8 s.
            var invTime = 1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            //---ColorG
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                // Each enabled channel draws its own random value in the order G, B, size, frame,
                // so the flags decide which draws each field receives.
                var rnd = 1.0f - random.NextFloat() * 2.0f;
                var colorG = keyframe.Color.G;
                particle->DeltaColorG = (colorG + keyframe.ColorVariance.G * rnd - particle->ColorG) * invTime;
            }
            else
            {
                // A cleared flag holds the channel constant until the next keyframe.
                particle->DeltaColorG = 0.0f;
            }
            //---ColorB
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                var rnd = 1.0f - random.NextFloat() * 2.0f;
                var colorB = keyframe.Color.B;
                particle->DeltaColorB = (colorB + keyframe.ColorVariance.B * rnd - particle->ColorB) * invTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            //---SizeX
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var rnd = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * rnd - particle->SizeX) * invTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }
            //---Frame
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the flag set, FrameSpeed is chosen so the frame lands on the target frame
                // when the keyframe starts: from frame 2 to 10 in 0.8 s gives 10 frames per
                // second.
                var rnd = 1.0f - random.NextFloat() * 2.0f;
                particle->FrameSpeed = (keyframe.Frame + keyframe.FrameVariance * rnd - particle->Frame) * invTime;
            }
            else
            {
                // Without the flag, the frame keeps playing at a fresh emitter speed instead of
                // stopping; a random value is drawn on this branch too.
                var rnd = 1.0f - random.NextFloat() * 2.0f;
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
            }
            return true;
        }
    }
}
