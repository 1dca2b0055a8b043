/*
 * Advances one particle layer per frame. Each particle carries position, velocity, per-particle
 * radial and tangential acceleration, red, blue and alpha colour, size and rotation. Update first
 * ages and moves the live particles, which sit densely in a pinned byte buffer, and removes the
 * finished ones; then each emitter context spawns new particles at a fixed period. ProcessLifeTime
 * decides when a particle reaches its current keyframe, and NextKeyFrame then advances, loops or
 * ends it, setting per-second rates so each flagged channel lands on the next keyframe's value on
 * time. StepParticle applies those rates and integrates motion, so NextKeyFrame must run before a
 * new particle is stepped.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1523960 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets ParticlesData as an array of this
        /// struct and writes up to Capacity records into it.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1523784);

        /// <summary>
        /// Initializes a newly claimed slot. delta places the spawn point between the context's
        /// current and previous positions, so particles born earlier in the frame start nearer the
        /// emitter's old position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1523784* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;

            // The variance factor is 1 minus twice the random float: LifeTime 2, variance 0.5 and
            // a draw of 0.25 give a factor of 0.5 and a life of 2.25 seconds.
            var value = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            var deltaPos = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta; delta 0 is the current
            // position and 1 the previous one.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPos);
            Vector2D.Multiply(in deltaPos, delta, out deltaPos);
            Vector2D.Add(in emitterContext.Position, in deltaPos, out particle->EmitPosition);

            //-------------
            Vector2D rotatedPosition;
            // The emitter function supplies a shape offset, and jitter, emitter placement relative
            // to origin and the transform are added on top.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out rotatedPosition);

            var rnd = random.NextFloat();
            // X jitter is drawn before Y; together with the later draws, this order fixes which
            // random value feeds each field.
            rotatedPosition.X += (rnd * 2.0f - 1.0f) * emitter.PositionVariance.X;
            rotatedPosition.X += emitter.EmitterPosition.X - origin.X;
            rnd = random.NextFloat();
            rotatedPosition.Y += (rnd * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            rotatedPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is the offset from EmitPosition after the 2x2 transform (A B / C D); the
            // radial and tangential terms in StepParticle are measured from this offset.
            particle->Position.X = transform.A * rotatedPosition.X + transform.B * rotatedPosition.Y;
            particle->Position.Y = transform.C * rotatedPosition.X + transform.D * rotatedPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            value = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees, and the unit direction passes through the same transform as the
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

            //-------------
            value = 1.0f - random.NextFloat() * 2.0f;
            // Radial and tangential acceleration are fixed per particle at birth; StepParticle
            // applies them along and across the particle's offset from its emit point.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            // The colour channels, size and rotation start from keyframe 0 plus variance, so
            // KeyFrames needs at least one entry.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            // Rotation starts at the keyframe value with its own variance, and NextKeyFrame may
            // then give it a rate.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds and is converted to seconds; invElapsedTime turns
            // leftover emission time into the delta fraction.
            float elapsedTime = frameTime * 0.001f;
            float invElapsedTime = 1.0f / elapsedTime;
            layer.ElapsedTime += elapsedTime;

            // The buffer stays pinned while particles are accessed through raw pointers.
            fixed (byte* data = layer.ParticlesData)
            {
                var pParticles = (Particle1523784*)data;

                // One stack context, holding this frame's scaled gravity, is shared by every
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
                            // range stays contiguous but order changes.
                            layer.ParticlesCount--;
                            pParticles[i] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back this frame's ageing so that, after the i-- below, the
                            // same particle is aged again against its new keyframe; this repeats
                            // for each keyframe passed in one frame.
                            pParticles[i].ElapsedTime -= elapsedTime;
                        }
                        // Revisits slot i, which now holds either the advanced particle or the one
                        // moved in from the end.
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
                // With a rate of zero or less nothing is emitted, and no context's EmitCount
                // changes.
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
                        // A Duration of -1 means no time limit for the context.
                        if (envirment.Duration != -1.0f && elapsedTime2 > envirment.Duration)
                        {
                            continue;
                        }
                        //---Check emit time
                        if (envirment.StartEmitTimePercent != 0.0f || envirment.EndEmitTimePercent != 1.0f)
                        {
                            // The window is given as fractions of the context's life time; the
                            // default of 0 to 1 skips the test. With LifeTime 4 and 0.25 to 0.5,
                            // emission happens only between 1 and 2 seconds.
                            var startEmitTime = envirment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = envirment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }
                        //--------------
                        var count = emitterContext.EmitCount + elapsedTime;
                        // count is an accumulator in seconds and the rate is a period. With rate
                        // 0.1, a carried 0.05 and a 0.2 s frame, count is 0.25: two particles are
                        // emitted with leftovers 0.15 and 0.05, and 0.05 is carried forward.
                        while (count >= rate && layer.ParticlesCount < maxParticles)
                        {
                            count -= rate;

                            // The leftover says how far back in the frame the birth was: 0.15 of
                            // 0.2 s gives delta 0.75, placing the spawn three quarters of the way
                            // toward PrevPosition.
                            var delta = count * invElapsedTime;
                            InitParticle(random, layer, ref emitterContext, origin, transform, &pParticles[layer.ParticlesCount], delta);
                            // Moves the new particle from keyframe 0 to 1 and sets its colour,
                            // size and rotation rates; an ended particle is caught by the loop
                            // below instead of by checking this result.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, count);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept == true)
                            {
                                // Ages the particle by its leftover time before it is counted; a
                                // particle that is not kept leaves its slot free for the next
                                // emission.
                                StepParticle(layer.PhysicsEnvironment, pEnvContext, &pParticles[layer.ParticlesCount], count);
                                layer.ParticlesCount++;
                            }
                        }

                        // If the particle limit cut emission short, the backlog beyond one period
                        // is dropped: count 0.35 with rate 0.1 becomes 0.05.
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
        protected unsafe bool ProcessLifeTime(Particle1523784* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity is scaled by the layer scale once per frame rather than once per particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Each channel moves by its linear rate. Acceleration then updates the velocity, and the
        /// updated velocity moves the position (semi-implicit Euler).
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1523784* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            var acceleration = Vector2D.Zero;
            // The radial and tangential terms need a direction from the emit point, so a particle
            // exactly on it gets only gravity and no zero-length vector is normalized.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                var normalizedPos = new Vector2D();
                Vector2D.Normalize(in particle->Position, out normalizedPos);
                // Example: Position (3, 4) normalizes to (0.6, 0.8), whose perpendicular is (0.8,
                // -0.6). RadialAccel 10 and TangentialAccel 5 give (6 + 4, 8 - 3) = (10, 5) before
                // gravity, and positive radial acceleration points away from the emit point.
                var tngAccel = new Vector2D(normalizedPos.Y, -normalizedPos.X);
                normalizedPos.X *= particle->RadialAccel;
                normalizedPos.Y *= particle->RadialAccel;
                tngAccel.X *= particle->TangentialAccel;
                tngAccel.Y *= particle->TangentialAccel;
                acceleration.X = normalizedPos.X + tngAccel.X;
                acceleration.Y = normalizedPos.Y + tngAccel.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            // The velocity is updated before the position, so this step's acceleration already
            // affects this step's movement.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1523784* particle)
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

            // Flags come from the keyframe being left and select which channels interpolate toward
            // the next one.
            var flags = keyframes[particle->KeyFrameIndex].UpdateFlags;
            particle->KeyFrameIndex++;

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];
            // invTime is the reciprocal of the time left to the target keyframe's start. With
            // ColorA 1, a target of 0, a start of 0.5 of a 2 s life and 0.2 s elapsed, invTime is
            // 1.25 and DeltaColorA is -1.25 per second, reaching 0 after 0.8 s.
            var invTime = 1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            //---ColorR
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                // Each enabled channel draws its own random value, in the order R, B, A, size,
                // rotation, so the set of flags changes how many random values are consumed.
                var rnd = 1.0f - random.NextFloat() * 2.0f;
                var colorR = keyframe.Color.R;
                particle->DeltaColorR = (colorR + keyframe.ColorVariance.R * rnd - particle->ColorR) * invTime;
            }
            else
            {
                // A cleared flag keeps the channel constant until the next keyframe.
                particle->DeltaColorR = 0.0f;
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
            //---ColorA
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                var rnd = 1.0f - random.NextFloat() * 2.0f;
                var colorA = keyframe.Color.A;
                particle->DeltaColorA = (colorA + keyframe.ColorVariance.A * rnd - particle->ColorA) * invTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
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
            //---Rotate
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                var rnd = 1.0f - random.NextFloat() * 2.0f;
                // Rotation uses the same rule: the target plus variance, minus the current angle,
                // divided by the time left.
                particle->DeltaRotate = (keyframe.Rotate + keyframe.RotateVariance * rnd - particle->Rotate) * invTime;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }
            return true;
        }
    }
}
