/*
 * Advances one particle layer by a frame. Live particles are aged, moved and removed, then new
 * ones are emitted, all kept as Particle1212424 structs inside the layer's byte buffer. ColorG,
 * ColorA and SizeX each move toward the next keyframe by a per-second delta, and motion is a
 * constant velocity. ProcessLifeTime decides whether a particle is still inside its keyframe
 * segment, NextKeyFrame opens the next segment or ends the particle, and StepParticle integrates
 * one step. New particles go through InitParticle, NextKeyFrame and a partial first step in that
 * order, so their deltas exist before they move.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1212472 : LayerUpdater
    {
        /// <summary>
        /// Update views ParticlesData as an array of this struct and writes up to Capacity entries,
        /// so the buffer must hold at least Capacity particles of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1212424);

        /// <summary>
        /// Builds a particle from the emitter's base values plus random variance and from keyframe
        /// 0, leaving the Delta fields to the NextKeyFrame call Update makes next. delta is the
        /// share of the frame the particle has already lived (leftover seconds over frame seconds)
        /// and only places EmitPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle1212424* particle, float delta)
        {
            var position = new Vector2D(0f, 0f);
            Vector2D emitterPosition;
            ref var emitter = ref layer.Emitter;

            // v = 1 - 2r turns a random fraction r into a symmetric factor: r = 0 gives 1, r = 0.5
            // gives 0 and r = 1 gives -1, so a value can move by up to its variance either way.
            var v = 1f - random.NextFloat() * 2f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;
            particle->KeyFrameIndex = 0;

            particle->ElapsedTime = 0;

            Vector2D delta2;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10, 0),
            // PrevPosition (0, 0) and delta 0.8 it is (2, 0), so particles emitted earlier in the
            // frame sit nearer where the emitter was, and a moving emitter leaves an even trail.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
            Vector2D.Multiply(in delta2, delta, out delta2);
            Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitterPosition);

            position.X = random.NextFloat();
            emitterPosition.X += (position.X * 2f - 1f) * emitter.PositionVariance.X;

            emitterPosition.X += emitter.EmitterPosition.X - origin.X;

            position.Y = random.NextFloat();
            emitterPosition.Y += (position.Y * 2f - 1f) * emitter.PositionVariance.Y;

            emitterPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the matrix is applied, with no translation; Position stays an
            // offset from EmitPosition and RenderPosition is their sum.
            particle->Position.X = transform.A * emitterPosition.X + transform.B * emitterPosition.Y;
            particle->Position.Y = transform.C * emitterPosition.X + transform.D * emitterPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            v = 1f - random.NextFloat() * 2f;

            // Angle is in degrees; the unit vector goes through the same matrix and is then scaled
            // by speed, giving a velocity in units per second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v), out float x, out float y);

            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            v = 1f - random.NextFloat() * 2f;

            var speed = emitter.Speed + emitter.SpeedVariance * v;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Each draw takes the generator's next value, so adding or reordering draws changes
            // every later property made from the same seed.
            v = 1f - random.NextFloat() * 2f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * v;

            v = 1f - random.NextFloat() * 2f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * v;

            v = 1f - random.NextFloat() * 2f;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var timeInSeconds = frameTime * 0.001f;
            var invTimeInSeconds = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed (byte* ptrParticles = layer.ParticlesData)
            {
                var particles = (Particle1212424*)ptrParticles;
                // TransformPhysicsParameters writes nothing for this layer, so the context only
                // carries the layer's elapsed time.
                var pPhysicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                
                pPhysicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, pPhysicsEnvironmentContext);
                
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, pPhysicsEnvironmentContext, &particles[i], timeInSeconds);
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
                            // The loop revisits this particle and ProcessLifeTime adds the frame
                            // time again; taking it off here keeps ElapsedTime advanced once.
                            // After a loopback reset it ends the frame at 0.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Slot i is visited again: it holds either the same particle in its new
                        // segment or the one moved in from the end, which has not been updated
                        // this frame. If slot i was the last, the lower count ends the loop.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitters = layer.EmitterContexts;
                var particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particlesLimit > layer.Capacity)
                    particlesLimit = layer.Capacity;

                ref var enviroment = ref layer.EmitterEnvironment;
                // EmissionRate works as seconds between particles, since one particle comes out
                // each time the accumulator passes it; zero or less turns emission off.
                var frequency = enviroment.EmissionRate;

                if (frequency > 0f)
                {
                    for (var emitter = 0; emitter < layer.EmittersCount; emitter++)
                    {
                        ref var emitterContext = ref emitters[emitter];

                        var duration = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (duration < 0)
                            continue;

                        if (enviroment.Duration != -1f && duration > enviroment.Duration)
                            continue;

                        // The window is a share of the context's LifeTime: 0.2 and 0.8 of 5 s
                        // allow emission from 1 s to 4 s. Outside it EmitCount is left alone, so
                        // no time builds up.
                        if (enviroment.StartEmitTimePercent != 0 || enviroment.EndEmitTimePercent != 1)
                        {
                            var startEmitTime = enviroment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = enviroment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // Example: 0.01 carried, a 0.05 frame and EmissionRate 0.02 give 0.06, so
                        // three particles come out with 0.04, 0.02 and 0 seconds left, the age
                        // each has already reached.
                        var emitTimeInSeconds = emitterContext.EmitCount + timeInSeconds;

                        while (emitTimeInSeconds >= frequency && layer.ParticlesCount < particlesLimit)
                        {
                            emitTimeInSeconds -= frequency;

                            InitParticle(random, layer, ref emitterContext, origin, transform,
                                &particles[layer.ParticlesCount], emitTimeInSeconds * invTimeInSeconds);

                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitTimeInSeconds);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(
                                    layer.PhysicsEnvironment, pPhysicsEnvironmentContext,
                                    &particles[layer.ParticlesCount], emitTimeInSeconds
                                );

                                layer.ParticlesCount++;
                            }
                        }

                        // True only when the particle limit stopped the loop: 0.07 left with
                        // EmissionRate 0.02 becomes 0.01, so a backlog does not burst out once
                        // room frees up.
                        if (emitTimeInSeconds >= frequency)
                            emitTimeInSeconds %= frequency;

                        emitterContext.EmitCount = emitTimeInSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe the particle is heading toward. With LifeTime 2 and
        /// that keyframe's StartTimePercent 0.5, this returns true until ElapsedTime reaches 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1212424* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle1212424* particle, float timeInSeconds)
        {
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            var position = Vector2D.Zero;

            particle->Direction.X += position.X * timeInSeconds;
            particle->Direction.Y += position.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Returns false when the particle sits at the last keyframe and may not loop, which Update
        /// treats as its end. Otherwise each delta is the gap to the next keyframe's value, with
        /// its own variance, over the seconds left until that keyframe starts.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1212424* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var keyframe = ref keyframes[particle->KeyFrameIndex];

            var flags = keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];

            // Example: LifeTime 2, next StartTimePercent 0.5 and ElapsedTime 0.2 leave 0.8 s, so
            // invLifeTime is 1.25; SizeX going from 10 to 20 gets DeltaSizeX 12.5 per second and
            // reaches 20 at 1 s.
            var invLifeTime = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // The flags come from the keyframe being left. A random value is drawn only when the
            // flag is set, so flag changes shift the random sequence; without the flag the delta
            // is 0 and the value holds.
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                var v = 1f - random.NextFloat() * 2f;
                var v2 = nextKeyframe.Color.G;

                particle->DeltaColorG = (v2 + nextKeyframe.ColorVariance.G * v - particle->ColorG) * invLifeTime;
            }
            else
                particle->DeltaColorG = 0f;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                var v = 1f - random.NextFloat() * 2f;
                var v2 = nextKeyframe.Color.A;

                particle->DeltaColorA = (v2 + nextKeyframe.ColorVariance.A * v - particle->ColorA) * invLifeTime;
            }
            else
                particle->DeltaColorA = 0f;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var v = 1f - random.NextFloat() * 2f;

                particle->DeltaSizeX =
                    (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * v - particle->SizeX) * invLifeTime;
            }
            else
                particle->DeltaSizeX = 0f;

            return true;
        }
    }
}
