/*
 * Advances and emits particles for one layer, storing them as packed Particle1556552 records
 * inside the layer's byte buffer. Update first ages each live particle. ProcessLifeTime checks it
 * against its target keyframe, StepParticle integrates color, size, rotation and motion, and
 * NextKeyFrame either retargets the particle or ends it, in which case the last record is swapped
 * into its slot. Then each emitter context accumulates time and releases particles at a fixed
 * interval; each one is built by InitParticle, retargeted, aged by the time since it was due, and
 * stepped. TransformPhysicsParameters must run before any StepParticle call because it fills the
 * gravity that all steps read from the shared context.
 */
using System;
using System.Runtime.InteropServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Sequential layout with 4-byte packing lets Update reinterpret the layer's raw byte buffer as
    /// an array of these records, and ParticleSize reports their sizeof. Adding, removing or
    /// reordering fields changes the record size for every particle in the buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Particle1556552
    {
        /// <summary>
        /// Total life in seconds. Keyframe start times are fractions of it, so StartTimePercent 0.5
        /// with LifeTime 2 puts that keyframe at an age of 1 second.
        /// </summary>
        public float LifeTime;
        /// <summary>
        /// Index of the keyframe the particle is heading toward, not the one it has left.
        /// NextKeyFrame advances it, and ProcessLifeTime compares the age against its start time.
        /// </summary>
        public int KeyFrameIndex;
        /// <summary>
        /// Age in seconds since emission, or since the last loop back to keyframe 0.
        /// </summary>
        public float ElapsedTime;
        /// <summary>
        /// Anchor taken from the emitter context at emission. Position is an offset from it, and
        /// RenderPosition is their sum.
        /// </summary>
        public Vector2D EmitPosition;
        /// <summary>
        /// Offset from EmitPosition; its direction also drives the radial and tangential
        /// acceleration in StepParticle.
        /// </summary>
        public Vector2D Position;
        /// <summary>
        /// Velocity in units per second: the transformed launch direction times speed, changed on
        /// each step by acceleration.
        /// </summary>
        public Vector2D Direction;
        public Vector2D DirectionOffset;
        public float ColorR;
        public float ColorG;
        public float ColorB;
        public float ColorA;
        public float SizeX;
        public float RenderSizeX;
        public float Rotate;
        /// <summary>
        /// Acceleration along the outward direction from EmitPosition; a negative value pulls
        /// toward the anchor.
        /// </summary>
        public float RadialAccel;
        /// <summary>
        /// Acceleration perpendicular to that direction, along (y, -x) of the normalized offset.
        /// </summary>
        public float TangentialAccel;
        public Vector2D RenderPosition;

        /// <summary>
        /// Per-second rates set by NextKeyFrame so each value reaches its target when the particle
        /// reaches the next keyframe. A rate is zero when the leaving keyframe's flags exclude that
        /// value.
        /// </summary>
        public float DeltaColorR;
        public float DeltaColorG;
        public float DeltaColorB;
        public float DeltaColorA;
        public float DeltaSizeX;
        public float DeltaRotate;
    }

    public unsafe class LayerUpdater1556728 : LayerUpdater
    {
        public override int ParticleSize { get { return sizeof(Particle1556552); } }

        /// <summary>
        /// Fills a fresh record from the emitter and keyframe 0 settings. delta is the fraction of
        /// the frame between the particle's due time and the frame end; it places the anchor
        /// between the context's previous and current positions. Each value takes its own random
        /// draw, so the order of these steps fixes which draw goes to which value, and changing it
        /// alters the output for a given seed.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1556552* particle, float delta)
        {
            Vector2D tempVector2D, newPosition;
            ref Emitter emitter = ref layer.Emitter;

            float tempRandom;

            // LifeTime
            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            // tempRandom = 1 - 2 * NextFloat, so a draw of 0.25 gives 0.5. With LifeTime 2 and
            // LifeTimeVariance 0.5, that is a life of 2.25 seconds. The same mapping spreads every
            // later value around its base.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * tempRandom;

            // KeyFrame
            particle->KeyFrameIndex = 0;
            // Starts at index 0 with age 0. The caller's NextKeyFrame call then moves the particle
            // to keyframe 1 and sets its deltas.
            particle->ElapsedTime = 0.0F;

            // Position
            Vector2D sourcePositionDiff = Vector2D.Zero;

            // Interpolates the anchor back toward the previous frame position. With Position
            // (10,0), PrevPosition (0,0) and delta 0.25, the anchor is (7.5,0), so particles
            // released earlier in the frame trail behind a moving emitter.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out sourcePositionDiff);
            Vector2D.Multiply(in sourcePositionDiff, delta, out sourcePositionDiff);
            Vector2D.Add(in emitterContext.Position, in sourcePositionDiff, out particle->EmitPosition);

            // Position
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out newPosition);

            // The emitter function's shape sample gets a uniform jitter of up to PositionVariance
            // each way, since x * 2 - 1 maps 0..1 to -1..1. The emitter's position relative to
            // origin is added before transforming.
            tempVector2D.X = random.NextFloat();

            newPosition.X += (tempVector2D.X * 2.0F - 1.0F) * emitter.PositionVariance.X;
            newPosition.X += emitter.EmitterPosition.X - origin.X;

            tempVector2D.Y = random.NextFloat();

            newPosition.Y += (tempVector2D.Y * 2.0F - 1.0F) * emitter.PositionVariance.Y;
            newPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies only the 2x2 part of transform, so the offset is rotated and scaled but not
            // translated. The placement in the world comes from EmitPosition when RenderPosition
            // is formed.
            particle->Position.X = transform.A * newPosition.X + transform.B * newPosition.Y;
            particle->Position.Y = transform.C * newPosition.X + transform.D * newPosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction
            tempRandom = 1.0F - random.NextFloat() * 2.0F;

            float cos, sin;

            // Angle is in degrees. The unit vector for the chosen angle goes through the same 2x2
            // transform as the offset.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * tempRandom), out cos, out sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            // Speed
            tempRandom = 1.0F - random.NextFloat() * 2.0F;

            // Because the direction was transformed first, a scaling transform also scales the
            // launch velocity.
            float speed = emitter.Speed + emitter.SpeedVariance * tempRandom;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // RadialAccel
            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * tempRandom;

            // TangentialAccel
            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * tempRandom;

            // Color
            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            // The starting color is keyframe 0's color plus its variance, with a separate draw per
            // channel so the channels vary independently.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * tempRandom;

            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * tempRandom;

            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * tempRandom;

            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * tempRandom;

            // Size
            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            // Only an X size exists for this particle type; RenderSizeX mirrors it after each
            // step.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * tempRandom;

            // Rotate
            tempRandom = 1.0F - random.NextFloat() * 2.0F;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * tempRandom;
        }

        /// <summary>
        /// frameTime is in milliseconds and becomes seconds here. Live particles are handled before
        /// emission, so new particles are not aged twice in the same frame. timeReciprocal turns an
        /// emitter's leftover time into the fraction of the frame that InitParticle needs.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float timeReciprocal = 1.0F / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pins the byte buffer so it can be addressed as an array of Particle1556552 while the
            // frame runs.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle1556552* particles = (Particle1556552*)particlesPtr;

                // A single context on the stack holds the frame's scaled gravity and the layer age
                // for every StepParticle call.
                PhysicsEnvironmentContext* physicsEnvironmentCtxPtr = stackalloc PhysicsEnvironmentContext[1];

                physicsEnvironmentCtxPtr->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentCtxPtr);

                // ParticlesCount can shrink inside the loop, and i-- makes the same slot run again
                // after any change.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle's age is below the start of its target keyframe; the
                    // particle then moves with the full frame time.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentCtxPtr, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // Removal swaps the last record into slot i, so order is not kept, and i--
                        // then processes the moved record, which has not been updated this frame.
                        // When i is the last slot, the copy is onto itself and the loop ends.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            layer.ParticlesCount -= 1;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // After a retarget, the age is rolled back by the frame time. The
                            // repeat ProcessLifeTime call adds it again with no net change, checks
                            // the new keyframe, and steps the particle once. A looped particle has
                            // age 0 and goes through the same rollback.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        i--;
                    }
                }

                // Lets the emitter function set up before this frame's Emit calls.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // A negative ParticleLimit cast to uint becomes a very large number, so the clamp
                // to Capacity bounds that case too.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;

                // Used as seconds between emissions, not as a per-second count: each emitted
                // particle spends emissionRate from the accumulated time. A value of zero or less
                // turns emission off.
                float emissionRate = emitterEnv.EmissionRate;

                if (emissionRate > 0.0F)
                {
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[j];

                        float elapsedTime = emitterContext.ElapsedTime = emitterContext.ElapsedTime + timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Duration -1 means the context emits with no time limit; otherwise it
                        // stops after Duration seconds of its own age.
                        if (emitterEnv.Duration == -1.0F || elapsedTime <= emitterEnv.Duration)
                        {
                            // The window is checked only when it differs from the full 0 to 1
                            // range. With LifeTime 4, StartEmitTimePercent 0.25 and
                            // EndEmitTimePercent 0.5, emission runs only between ages 1 and 2. A
                            // skipped frame leaves EmitCount untouched, so no backlog builds up
                            // outside the window.
                            if (emitterEnv.StartEmitTimePercent != 0.0F || emitterEnv.EndEmitTimePercent != 1.0F)
                            {
                                float start = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                                float end = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                                {
                                    continue;
                                }
                            }

                            // Example: emissionRate 0.1, a stored EmitCount of 0.05 and a 0.25
                            // second frame give 0.3. Three particles are released with leftovers
                            // near 0.2, 0.1 and 0, and about 0 is stored.
                            float emitCount = emitterContext.EmitCount + timeInSeconds;

                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;

                                // The leftover after subtraction is how long ago this particle was
                                // due. The first particle in a burst is therefore the oldest, and
                                // its anchor lies nearest the previous position.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * timeReciprocal);

                                // Moves the new particle to keyframe 1 and sets its deltas before
                                // it is aged.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // Ages the particle by its own leftover time. If that time passes a
                                // keyframe, the particle moves on to its next keyframe as a live
                                // particle does, and it is not counted only when NextKeyFrame ends
                                // it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A rejected record stays past ParticlesCount, so the next
                                // iteration writes over the same slot.
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentCtxPtr, &particles[layer.ParticlesCount], emitCount);

                                    layer.ParticlesCount++;
                                }
                            }

                            // True only when the particle limit stopped the loop. The remainder
                            // drops the backlog so a burst does not follow when slots free up.
                            if (emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the age and tells whether the particle is still before its target keyframe.
        /// The target's start is StartTimePercent times LifeTime, so with 0.5 and 2 the check fails
        /// once the age reaches 1 second.
        /// </summary>
        protected bool ProcessLifeTime(Particle1556552* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales the layer gravity by the passed scale into the shared context. This runs once per
        /// frame, before any particle is stepped.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D scaleValue = scale;
            Vector2D gravity = environment.Gravity;

            Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds with explicit Euler steps. Values change by
        /// their deltas, velocity gains acceleration, and then position advances with the updated
        /// velocity. Callers pass the leftover time for new particles and the full frame time for
        /// live ones.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1556552* particle, float timeInSeconds)
        {
            // Color
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            // Rotate
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D tempGravity = Vector2D.Zero;

            // RadialAccel
            Vector2D positionDiff = default;

            // Skipped at the anchor itself, where the offset has no direction to normalize; there
            // the particle feels only gravity.
            if (particle->Position.X != 0.0F || particle->Position.Y != 0.0F)
            {
                // For an offset (3,4), the unit vector is (0.6,0.8) and the tangent is (0.8,-0.6).
                // A positive RadialAccel pushes outward, and TangentialAccel turns the particle
                // about the anchor.
                Vector2D.Normalize(in particle->Position, out positionDiff);
                Vector2D tangentialAccel = new Vector2D(positionDiff.Y, -positionDiff.X);

                positionDiff.X *= particle->RadialAccel;
                positionDiff.Y *= particle->RadialAccel;
                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;

                tempGravity.X = positionDiff.X + tangentialAccel.X;
                tempGravity.Y = positionDiff.Y + tangentialAccel.Y;
            }

            tempGravity.X += context->Gravity.X;
            tempGravity.Y += context->Gravity.Y;

            // Direction
            particle->Direction.X += tempGravity.X * timeInSeconds;
            particle->Direction.Y += tempGravity.Y * timeInSeconds;

            // Position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // RenderPosition
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Advances the particle to its next keyframe and returns false when it should be removed.
        /// The leaving keyframe's UpdateFlags choose which values change. Each chosen value gets a
        /// rate that takes it from its current value to the target plus variance in the time left
        /// before the target keyframe starts. Values carry over from the previous segment, even
        /// after a loop. One random draw is used per set flag, so the flags also decide how many
        /// draws are consumed.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1556552* particle)
        {
            // From the last keyframe, a looping particle returns to keyframe 0 with its age reset.
            // A non-looping one expires. A particle with no lifetime expires even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // Flags come from the keyframe being left, not the one being entered.
            ref KeyFrame2 geometry = ref keyframes[particle->KeyFrameIndex];

            ParticlesFlags flags = geometry.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // Seconds left until the target keyframe. With LifeTime 2, StartTimePercent 0.5 and
            // age 0.2, this is 0.8, so reciprocal is 1.25.
            float reciprocal = 1.0F / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float tempRandom;

            // ColorR
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                float objectiveValue = keyframe.Color.R;

                // Example: ColorR 1 heading for 0 with no variance gives (0 - 1) * 1.25 = -1.25
                // per second, reaching 0 at age 1.
                particle->DeltaColorR = (objectiveValue + keyframe.ColorVariance.R * tempRandom - particle->ColorR) * reciprocal;
            }
            else
            {
                // With the flag cleared the rate is 0, so the channel holds its value through this
                // segment.
                particle->DeltaColorR = 0.0F;
            }

            // ColorG
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                float objectiveValue = keyframe.Color.G;

                particle->DeltaColorG = (objectiveValue + keyframe.ColorVariance.G * tempRandom - particle->ColorG) * reciprocal;
            }
            else
            {
                particle->DeltaColorG = 0.0F;
            }

            // ColorB
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                float objectiveValue = keyframe.Color.B;

                particle->DeltaColorB = (objectiveValue + keyframe.ColorVariance.B * tempRandom - particle->ColorB) * reciprocal;
            }
            else
            {
                particle->DeltaColorB = 0.0F;
            }

            // ColorA
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                float objectiveValue = keyframe.Color.A;

                particle->DeltaColorA = (objectiveValue + keyframe.ColorVariance.A * tempRandom - particle->ColorA) * reciprocal;
            }
            else
            {
                particle->DeltaColorA = 0.0F;
            }

            // SizeX
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                float objectiveValue = keyframe.Size.X;

                particle->DeltaSizeX = (objectiveValue + keyframe.SizeVariance.X * tempRandom - particle->SizeX) * reciprocal;
            }
            else
            {
                particle->DeltaSizeX = 0.0F;
            }

            // Rotate
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                tempRandom = 1.0F - random.NextFloat() * 2.0F;

                particle->DeltaRotate = (keyframe.Rotate + keyframe.RotateVariance * tempRandom - particle->Rotate) * reciprocal;
            }
            else
            {
                particle->DeltaRotate = 0.0F;
            }

            return true;
        }
    }
}
