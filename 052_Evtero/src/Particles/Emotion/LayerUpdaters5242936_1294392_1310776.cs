/*
 * Advances particle layers each frame for three particle layouts, each updater reading the layer's
 * byte buffer as its own fixed-size particle struct. Update first ages every live particle against
 * the start time of the keyframe it is heading for. A particle still short of that time takes a
 * linear step; one past it moves on to the next keyframe or is removed by swapping in the last
 * particle. Update then runs every emitter context whose time window is open, turning stored
 * seconds into new particles, one per EmissionRate seconds, up to the particle limit. InitParticle
 * rolls starting values, NextKeyFrame turns the next keyframe's targets into per-second deltas,
 * StepParticle applies deltas and velocity, and the classes differ only in what they animate: size
 * and frame, RGBA color and size, or size and rotation.
 */
using Evtero.Utils;
using System.Drawing;
using System.Numerics;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Animates SizeX and Frame: InitParticle seeds both from the first keyframe and NextKeyFrame
    /// retargets them at each keyframe boundary.
    /// </summary>
    public class LayerUpdater5242936 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle5242888; Update reads ParticlesData through a pointer to this
        /// struct.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5242888);

        /// <summary>
        /// Fills a new particle in the slot passed in. delta is the share of this frame still to
        /// run when the particle was born, and sets its place between the context's Position and
        /// PrevPosition. Every variance term uses randomValue = 1 - 2 * NextFloat, so a NextFloat
        /// of 0.25 gives +0.5 and 0.75 gives -0.5. The draws happen in a fixed order, so reordering
        /// them changes which value each field gets from a given random state.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5242888* particle, float delta)
        {
            Vector2D tmpVector2D = default;
            ref Emitter emitter = ref layer.Emitter;

            // Example: LifeTime 2 and LifeTimeVariance 0.5 with randomValue 0.5 give 2.25 seconds.
            // KeyFrameIndex and ElapsedTime start at zero, so the caller's NextKeyFrame call
            // targets keyframe 1.
            float randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D emitPosition = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0.75 the
            // particle starts three quarters of the way back toward PrevPosition, which spreads a
            // burst along the path instead of stacking it at one point.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPosition);
            Vector2D.Multiply(in emitPosition, delta, out emitPosition);
            Vector2D.Add(in emitterContext.Position, in emitPosition, out particle->EmitPosition);

            // Emit writes the starting offset from the layer's emitter function and its
            // parameters; Update calls Prepare on those parameters before any emission.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);

            // Jitter is (r * 2 - 1) * PositionVariance, so r = 0.75 adds half the variance and r =
            // 0.25 subtracts half; the emitter's position is then added relative to origin.
            tmpVector2D.X = random.NextFloat();
            position.X += (tmpVector2D.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            tmpVector2D.Y = random.NextFloat();
            position.Y += (tmpVector2D.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only A, B, C and D of the transform are applied, as a 2x2 matrix on the offset. The
            // translation lives in EmitPosition, which stays fixed for the particle's life, so
            // later moves of the context do not drag particles already emitted.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // StepParticle rebuilds RenderPosition the same way; it is set here as well so the
            // particle has a place before its first step.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Angle and AngleVariance are in degrees. An angle of 90 gives (cos, sin) = (0, 1)
            // before the same 2x2 transform turns it into the particle's heading.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomValue), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Direction becomes a velocity in units per second: the transformed heading scaled by
            // a speed rolled from Speed and SpeedVariance.
            float direction = emitter.Speed + emitter.SpeedVariance * randomValue;
            particle->Direction.X *= direction;
            particle->Direction.Y *= direction;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Size and frame come from keyframe 0, so KeyFrames needs at least one entry;
            // NextKeyFrame then sets their per-second change toward keyframe 1.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // This is only the starting rate. The NextKeyFrame call right after emission replaces
            // it: re-rolled from the emitter, or, when the Frame flag is set, the rate that
            // reaches the next keyframe's frame.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
        }

        /// <summary>
        /// Runs one frame for the layer in two passes over the same pinned buffer: first every live
        /// particle, then emission from every context. Live particles sit packed in slots 0 to
        /// ParticlesCount - 1. Removal swaps the last one in and emission appends at
        /// ParticlesCount, so that range never has gaps.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001 into the seconds that particle times use; a frameTime
            // of 16 gives 0.016. emitTimeMultiplier turns a leftover time into a fraction of this
            // frame for InitParticle.
            float updateTime = frameTime * 0.001f;
            float emitTimeMultiplier = 1.0f / updateTime;

            layer.ElapsedTime += updateTime;

            // Pins the byte array for the whole update so it can be read as particle structs;
            // particles are moved between slots by plain struct assignment.
            fixed (byte* particleData = layer.ParticlesData)
            {
                Particle5242888* particles = (Particle5242888*)particleData;
                // One context on the stack for this call, holding the layer's total elapsed time
                // and handed to every StepParticle call below.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Each particle is aged by updateTime first. While still short of its current
                // keyframe's start it takes a normal step; otherwise it moves on to the next
                // keyframe or is removed.
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    if (ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, updateTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[particleIndex], updateTime);
                    }
                    else
                    {
                        // Removal swaps the last live particle into this slot, and the index is
                        // stepped back so that particle, not yet updated this frame, is handled in
                        // the same slot. When the removed particle was the last one, it copies
                        // onto itself and the loop ends on the smaller count.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
                        {
                            layer.ParticlesCount--;
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The keyframe advanced, so the time just added is taken back and the
                            // repeat of this index adds it again against the new keyframe.
                            // Example: 1.004 plus 0.016 reaches 1.02, past a start of 1.0, drops
                            // back to 1.004, then returns to 1.02 on the retry. No time is counted
                            // twice, and a particle crossing several keyframes in one frame passes
                            // through each in turn.
                            particles[particleIndex].ElapsedTime -= updateTime;
                        }

                        particleIndex--;
                    }
                }

                // Prepare runs once per update, before any Emit call made through InitParticle,
                // even when no context ends up emitting.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit becomes a very large value after the uint cast and is
                // then held to layer.Capacity, so emission never counts past Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

                // EmissionRate is the number of seconds between two emissions from one context,
                // not a count per second; zero or less turns emission off for every context.
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

                        // Each context keeps its own clock, advanced before any window check, so
                        // it runs even while emission is skipped.
                        float emitterTime = (emitterContext.ElapsedTime += updateTime);
                        // A context that failed its probability roll never emits over time.
                        if (emitterTime < 0) continue;
                        // A Duration of -1 means the context emits without end; otherwise it stops
                        // once its clock passes Duration. A skipped context keeps its EmitCount as
                        // it was, so no time builds up while it is closed.
                        if (environment.Duration == -1f || emitterTime <= environment.Duration)
                        {
                            // The window is computed only when it differs from the full 0 to 1
                            // span. Example: a context LifeTime of 4 with percents 0.25 and 0.5
                            // emits only while its clock is between 1 and 2 seconds.
                            if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                            {
                                float emitTimeStart = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float emitTimeEnd = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < emitTimeStart || emitterContext.ElapsedTime > emitTimeEnd)
                                {
                                    continue;
                                }
                            }

                            // emitCount carries leftover seconds between frames. Example:
                            // EmissionRate 0.01, stored 0.005 and updateTime 0.016 give 0.021. One
                            // emission leaves 0.011, a second leaves 0.001, and 0.001 is stored
                            // for the next frame.
                            float emitCount = emitterContext.EmitCount + updateTime;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                // After the subtraction, emitCount is how long ago in this frame
                                // the particle was born. The first of a burst has the most left,
                                // so it gets the largest delta (0.011 / 0.016 is about 0.69), sits
                                // nearest PrevPosition and is aged the most below.
                                emitCount -= emissionRate;

                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * emitTimeMultiplier);

                                // Sets the per-second deltas toward keyframe 1 before any aging;
                                // whether the particle is kept rests on the ProcessLifeTime test
                                // below.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // A zero-time ProcessLifeTime only re-tests against the new
                                // keyframe. The loop ends once the particle sits inside a keyframe
                                // span or NextKeyFrame returns false.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // A kept particle takes its first step over its leftover time,
                                    // then ParticlesCount grows to include it; a dropped one stays
                                    // in the spare slot and the next emission overwrites it.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached only when the particle limit stopped the loop. Whole
                            // intervals still owed are dropped and the remainder kept, so 0.035 at
                            // a rate of 0.01 becomes 0.005 and no burst is released once room
                            // frees up.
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
        /// Adds time and reports whether the particle is still before the start of the keyframe it
        /// is heading for, at StartTimePercent * LifeTime seconds. Example: LifeTime 2 and
        /// StartTimePercent 0.5 give 1 second, so 0.99 returns true and 1.0 returns false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5242888* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Advances one particle by timeInSeconds in straight-line steps: size and frame move by
        /// their per-second rates, and the position moves by Direction.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5242888* particle, float timeInSeconds)
        {

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSizeX is kept equal to SizeX after every step.
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D force = Vector2D.Zero;

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // RenderPosition is rebuilt from the fixed EmitPosition plus the moved offset.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas so each flagged value
        /// reaches that keyframe's target, plus variance, just as ElapsedTime reaches its start
        /// time. Returns false and leaves the particle unchanged when it is on the last keyframe
        /// and cannot loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5242888* particle)
        {
            // Looping needs Loopback, at least two keyframes and a positive lifetime. Restarting
            // at index 0 with ElapsedTime 0 makes keyframe 1 the target again, and a
            // single-keyframe particle never moves past index 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags on the keyframe being left decide which values animate; the targets come
            // from the keyframe being entered.
            ParticlesFlags updateFlags = prevKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            float randomValue;
            float lifeTimeReversed;

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left until the new keyframe starts. Example: LifeTime 2,
            // StartTimePercent 0.75 and ElapsedTime 1.0 leave 0.5 s, a factor of 2, so a size
            // going from 10 to a target of 20 gets DeltaSizeX 20 per second.
            lifeTimeReversed = keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime;
            lifeTimeReversed = 1.0f / lifeTimeReversed;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;

                particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * randomValue - particle->SizeX) * lifeTimeReversed;
            }
            else
            {
                // Without the flag the size holds still through this span.
                particle->DeltaSizeX = 0f;
            }

            // This roll is drawn whether or not the Frame flag is set, so the flag does not change
            // how many values are taken from random. Without the flag the frame keeps advancing at
            // a rate re-rolled from the emitter instead of being steered to the keyframe's frame.
            randomValue = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * randomValue - particle->Frame) * lifeTimeReversed;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
            }

            return true;
        }
    }


    /// <summary>
    /// Animates RGBA color and size; the flow matches LayerUpdater5242936, with four color channels
    /// where that class has the frame.
    /// </summary>
    public class LayerUpdater1294392 : LayerUpdater
    {
        /// <summary>
        /// Byte size of Particle1294344, the layout Update reads from ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1294344);

        /// <summary>
        /// Uses the same placement and velocity rolls as LayerUpdater5242936, then one variance
        /// roll per color channel and one for size, all based on keyframe 0.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1294344* particle, float delta)
        {
            Vector2D tmpVector2D = default;
            ref Emitter emitter = ref layer.Emitter;

            float randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D emitPosition = default;
            // A delta of 0 puts the particle at the context's Position and a delta of 1 at
            // PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPosition);
            Vector2D.Multiply(in emitPosition, delta, out emitPosition);
            Vector2D.Add(in emitterContext.Position, in emitPosition, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);

            tmpVector2D.X = random.NextFloat();
            position.X += (tmpVector2D.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            // origin is subtracted before the transform, so the emitter's offset from origin is
            // turned and scaled together with the emitted offset.
            position.X += emitter.EmitterPosition.X - origin.X;

            tmpVector2D.Y = random.NextFloat();
            position.Y += (tmpVector2D.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // The heading below goes through the same 2x2 terms, so position and direction share
            // one frame of reference.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomValue), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            float direction = emitter.Speed + emitter.SpeedVariance * randomValue;
            particle->Direction.X *= direction;
            particle->Direction.Y *= direction;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Each channel starts at keyframe 0's color plus its own variance roll. With R 200,
            // ColorVariance.R 20 and randomValue -0.5 the start is 190; nothing here holds a
            // channel to a range.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;
        }

        /// <summary>
        /// Same two-pass update as LayerUpdater5242936: age and step or retire live particles, then
        /// emit from open contexts into the slots past ParticlesCount.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // The 0.001 factor keeps emitCount and every particle time in seconds.
            float updateTime = frameTime * 0.001f;
            float emitTimeMultiplier = 1.0f / updateTime;

            layer.ElapsedTime += updateTime;

            fixed (byte* particleData = layer.ParticlesData)
            {
                Particle1294344* particles = (Particle1294344*)particleData;
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // The index does not advance after a keyframe change or a removal, so one slot can
                // be visited several times in a frame until its particle is inside a keyframe span
                // or gone.
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    if (ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, updateTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[particleIndex], updateTime);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
                        {
                            layer.ParticlesCount--;
                            // Particle order is not kept: the last particle moves into the freed
                            // slot.
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking the time back here means the retry adds it again against the
                            // new keyframe's start.
                            particles[particleIndex].ElapsedTime -= updateTime;
                        }

                        particleIndex--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Removals in the first pass free room before this limit is checked during
                // emission.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

                        // The context clock advances by the same seconds as the particles.
                        float emitterTime = (emitterContext.ElapsedTime += updateTime);
                        // A context that failed its probability roll never emits over time.
                        if (emitterTime < 0) continue;
                        if (environment.Duration == -1f || emitterTime <= environment.Duration)
                        {
                            if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                            {
                                float emitTimeStart = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float emitTimeEnd = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < emitTimeStart || emitterContext.ElapsedTime > emitTimeEnd)
                                {
                                    continue;
                                }
                            }

                            // With EmissionRate 0.02 and 0.016 s per frame, emission happens on
                            // four frames in five, carried by the stored remainder.
                            float emitCount = emitterContext.EmitCount + updateTime;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;

                                // emitCount * emitTimeMultiplier is the fraction of this frame
                                // left after the particle's birth.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * emitTimeMultiplier);

                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Stepping by emitCount moves the new particle and changes its
                                    // color and size as if it had already lived that long.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // The remainder stored below is always under EmissionRate.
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
        /// Same test as in the other updaters: true while ElapsedTime is below the current
        /// keyframe's start time.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1294344* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Each color channel and the size move by their own per-second deltas, set by NextKeyFrame
        /// for the current span.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1294344* particle, float timeInSeconds)
        {

            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D force = Vector2D.Zero;

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Same advance and loop rules as LayerUpdater5242936.NextKeyFrame. Each of the four
        /// channels and the size is steered only when its flag is set on the keyframe being left,
        /// and gets a zero delta otherwise.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1294344* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = prevKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            float randomValue;
            float lifeTimeReversed;
            float value;

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // Example: a channel at 100 aiming for 50 with 0.25 s left gets a delta of -200 per
            // second.
            lifeTimeReversed = keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime;
            lifeTimeReversed = 1.0f / lifeTimeReversed;

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                // Each flagged channel draws its own roll, so how many values are taken from
                // random depends on how many flags are set.
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                value = keyFrame.Color.R;

                particle->DeltaColorR = (value + keyFrame.ColorVariance.R * randomValue - particle->ColorR) * lifeTimeReversed;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                value = keyFrame.Color.G;

                particle->DeltaColorG = (value + keyFrame.ColorVariance.G * randomValue - particle->ColorG) * lifeTimeReversed;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                value = keyFrame.Color.B;

                particle->DeltaColorB = (value + keyFrame.ColorVariance.B * randomValue - particle->ColorB) * lifeTimeReversed;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                value = keyFrame.Color.A;

                particle->DeltaColorA = (value + keyFrame.ColorVariance.A * randomValue - particle->ColorA) * lifeTimeReversed;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;

                particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * randomValue - particle->SizeX) * lifeTimeReversed;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            return true;
        }
    }


    /// <summary>
    /// Animates size and rotation, with the same emission, aging and keyframe flow as the other two
    /// updaters.
    /// </summary>
    public class LayerUpdater1310776 : LayerUpdater
    {
        /// <summary>
        /// Byte size of Particle1310728, the layout this updater reads from ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1310728);

        /// <summary>
        /// After the shared placement and velocity rolls, size and Rotate start from keyframe 0
        /// with one variance roll each.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1310728* particle, float delta)
        {
            Vector2D tmpVector2D = default;
            ref Emitter emitter = ref layer.Emitter;

            float randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D emitPosition = default;
            // Example: Position (10, 0), PrevPosition (0, 0) and delta 0.5 put EmitPosition at (5,
            // 0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPosition);
            Vector2D.Multiply(in emitPosition, delta, out emitPosition);
            Vector2D.Add(in emitterContext.Position, in emitPosition, out particle->EmitPosition);

            // Emit takes the same random generator, so its draws fall between the rolls around it.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);

            tmpVector2D.X = random.NextFloat();
            position.X += (tmpVector2D.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            tmpVector2D.Y = random.NextFloat();
            position.Y += (tmpVector2D.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees and converted by ToRadians; the transform then turns the heading
            // the same way it turned the position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomValue), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            float direction = emitter.Speed + emitter.SpeedVariance * randomValue;
            particle->Direction.X *= direction;
            particle->Direction.Y *= direction;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Rotate starts at keyframe 0's Rotate plus RotateVariance times the roll, so Rotate
            // 45, variance 10 and roll 0.5 give 50. No FrameSpeed is set in this layout.
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomValue;
        }

        /// <summary>
        /// Same flow as the other Update methods, using this class's particle type and helpers.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float updateTime = frameTime * 0.001f;
            float emitTimeMultiplier = 1.0f / updateTime;

            layer.ElapsedTime += updateTime;

            fixed (byte* particleData = layer.ParticlesData)
            {
                Particle1310728* particles = (Particle1310728*)particleData;
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // After this loop each particle in slots 0 to ParticlesCount - 1 sits inside a
                // keyframe span and has been stepped once for this frame.
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    if (ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, updateTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[particleIndex], updateTime);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
                        {
                            layer.ParticlesCount--;
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[particleIndex].ElapsedTime -= updateTime;
                        }

                        particleIndex--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

                        float emitterTime = (emitterContext.ElapsedTime += updateTime);
                        // A context that failed its probability roll never emits over time.
                        if (emitterTime < 0) continue;
                        if (environment.Duration == -1f || emitterTime <= environment.Duration)
                        {
                            // With the default percents 0 and 1 this check is skipped, and only
                            // Duration limits emission.
                            if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                            {
                                float emitTimeStart = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float emitTimeEnd = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < emitTimeStart || emitterContext.ElapsedTime > emitTimeEnd)
                                {
                                    continue;
                                }
                            }

                            float emitCount = emitterContext.EmitCount + updateTime;
                            // Both conditions are checked before each particle, so a full layer
                            // stops this context and every later context in the same frame.
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;

                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * emitTimeMultiplier);

                                // Sets the deltas toward keyframe 1 from keyframe 0's flags, as
                                // for a live particle.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // The first step uses the leftover time, so a particle born
                                    // early in the frame is already rotated, sized and moved by
                                    // that amount.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            if (emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }

                            // The stored remainder is below EmissionRate at this point.
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ElapsedTime counts from birth, or from the last loop back to keyframe 0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1310728* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// DeltaRotate is a change per second, so each step adds DeltaRotate times the step length
        /// to Rotate.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1310728* particle, float timeInSeconds)
        {

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D force = Vector2D.Zero;

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Size and rotation are each steered toward the next keyframe only when the keyframe being
        /// left flags them.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1310728* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = prevKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            float randomValue;
            float lifeTimeReversed;

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // Example: 0.2 s left gives a factor of 5, so turning from 0 to a target Rotate of 90
            // sets DeltaRotate to 450 per second.
            lifeTimeReversed = keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime;
            lifeTimeReversed = 1.0f / lifeTimeReversed;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;

                particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * randomValue - particle->SizeX) * lifeTimeReversed;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }


            // The rotation roll is drawn only when its flag is set, after any size roll.
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (keyFrame.Rotate + keyFrame.RotateVariance * randomValue - particle->Rotate) * lifeTimeReversed;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            return true;
        }
    }
}
