/*
 * Advances one particle layer per frame. It ages, moves and removes the live particles packed in
 * the layer's byte buffer, then spawns new ones from pending bursts and from a steady emission
 * rate. Update drives the work: it pins the buffer and scales gravity and wind once into a stack
 * context. For each live particle it calls ProcessLifeTime to age it and StepParticle to integrate
 * it, or NextKeyFrame when it crosses a keyframe boundary. InitParticle seeds a new particle from
 * the emitter, its context and keyframe 0, and NextKeyFrame then sets the per-second rates that
 * carry colour, size and frame to the next keyframe. Every random value comes from one shared
 * XorshiftRandom, so the order of the draws decides the results for a given seed.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion {
    /// <summary>
    /// Handles layers whose particles use the Particle7585864 layout. ParticleSize reports that
    /// struct's size, and Update reads the layer's ParticlesData bytes directly as an array of it.
    /// </summary>
    public class LayerUpdater1047774700 : LayerUpdater {
        // * Particle         |===================================================================

        public unsafe override int ParticleSize { get => sizeof(Particle7585864); }
        /// <summary>
        /// Sets a new particle's starting state; delta is the share of the frame still ahead of
        /// this emission, 0 for bursts. Each random pair uses t = 1 - 2r to spread a base value by
        /// up to plus or minus its variance: with LifeTime 2, LifeTimeVariance 0.5 and r = 0.25, t
        /// is 0.5 and the lifetime is 2.25.
        /// </summary>
        protected unsafe void InitParticle (XorshiftRandom random, Layer layer,
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D v1 = default;
            ref Emitter emitter = ref layer.Emitter;

            float t = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            Vector2D emitStep = new Vector2D();
            // EmitPosition slides from the current emitter position toward the previous one by
            // delta, so particles spawned earlier in a frame sit nearer where the emitter was.
            // Delta 0 gives the current position and 1 gives the previous one.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitStep);
            Vector2D.Multiply(in emitStep, delta, out emitStep);
            Vector2D.Add(in emitterContext.Position, in emitStep, out (*particle).EmitPosition);

            // The emitter function supplies a shape offset, then each axis gets a uniform jitter
            // of up to plus or minus PositionVariance, plus the emitter's offset from origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var position);
            v1.X = random.NextFloat();
            position.X += (v1.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            v1.Y = random.NextFloat();
            position.Y += (v1.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * position.X + transform.B * position.Y;
            (*particle).Position.Y = transform.C * position.X + transform.D * position.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // The stored Position is this offset after the transform's 2x2 part, and
            // RenderPosition adds it to EmitPosition. Here the untransformed offset is reused:
            // shifting it by DirectionOrigin makes particles fly along the line from the point at
            // minus DirectionOrigin through their spawn offset.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            // A zero vector keeps a zero direction instead of normalizing a zero-length vector, so
            // such a particle starts with no speed of its own.
            if (position.X != 0.0f || position.Y != 0.0f) {
                Vector2D.Normalize(in position, out position);
            }
            (*particle).Direction.X = transform.A * position.X + transform.B * position.Y;
            (*particle).Direction.Y = transform.C * position.X + transform.D * position.Y;

            // The unit direction is scaled by the randomized speed; the accelerations below are
            // drawn next, then a SpeedInheritance share of the emitter's own motion is added
            // untransformed.
            t = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * t;

            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            t = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Each colour channel blends keyframe 0 with the emitter context by ColorInheritance
            // before variance is added: with Color.R 1, context R 0 and inheritance 0.25, the base
            // is 0.75.
            t = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * t;

            // Size uses the same blend with SizeInheritance. RenderSize is copied so a particle
            // that is not stepped this frame still renders at its start size.
            t = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * t;
            (*particle).RenderSizeX = (*particle).SizeX;

            t = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * t;
            (*particle).RenderSizeY = (*particle).SizeY;

            // The starting frame takes variance from keyframe 0.
            t = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are processed first, so the slots they free
        /// are reused by this frame's emissions.
        /// </summary>
        public override unsafe void Update (Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
            float timeInSeconds = frameTime * 0.001f;
            // This converts leftover seconds into a share of the frame, which becomes
            // InitParticle's delta for rate emissions.
            float frameTimeMultiplier = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // Pinning keeps the pointer valid while the loops below read and write particles
            // through it.
            fixed (byte* particlesPtr = layer.ParticlesData) {
                Particle7585864* particles = (Particle7585864*)particlesPtr;

                // Gravity and wind are scaled once here and shared by every StepParticle call this
                // frame.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                // Removal is swap-with-last, so particle order is not kept.
                for (int i = 0; i < layer.ParticlesCount; ++i) {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds)) {
                        StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }
                    else {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i])) {
                            // Free slot
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This undoes the age ProcessLifeTime just added, because the revisit
                            // below adds timeInSeconds again and the particle must age only once
                            // per frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // The slot is processed again: it now holds either the moved-in last
                        // particle, which has not been visited yet, or this particle in its new
                        // keyframe span.
                        i = i - 1;
                    }
                }

                // Prepare runs once per frame before any Emit call below.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // Clamping to Capacity keeps every write to particles[ParticlesCount] inside the
                // buffer.
                uint maxParticleCount = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticleCount > layer.Capacity) {
                    maxParticleCount = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; ++i) {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Burst requests left unmet when the limit is reached stay in
                    // EmitParticleCount for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticleCount) {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        // This sets the rates toward keyframe 1. Burst particles are neither aged
                        // nor stepped until the next frame.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                if (emissionRate > 0) {
                    for (int i = 0; i < layer.EmittersCount; ++i) {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // The context's ElapsedTime advances before any check, so its clock keeps
                        // running even when emission is skipped.
                        float t = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (t < 0) {
                            continue;
                        }
                        // A Duration of -1 means the context emits without a time limit.
                        if (environment.Duration != -1.0f && t > environment.Duration) {
                            continue;
                        }

                        // With the default window of 0 to 1 this test is skipped. Otherwise
                        // emission happens only between those fractions of the context's LifeTime:
                        // with LifeTime 4 and a window of 0.25 to 0.5, only from 1s to 2s.
                        if (
                            (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f) &&
                            (emitterContext.ElapsedTime < (environment.StartEmitTimePercent * emitterContext.LifeTime) ||
                             emitterContext.ElapsedTime > (environment.EndEmitTimePercent * emitterContext.LifeTime))) {
                            continue;
                        }

                        // EmitCount carries leftover seconds between frames. With 0.002 carried, a
                        // 0.016 frame and rate 0.005, timeStep is 0.018 and three particles spawn,
                        // leaving 0.003.
                        float timeStep = emitterContext.EmitCount + timeInSeconds;
                        while (timeStep >= emissionRate && layer.ParticlesCount < maxParticleCount) {
                            timeStep -= emissionRate;

                            // In that example the three particles get timeSteps 0.013, 0.008 and
                            // 0.003, so their deltas are 0.8125, 0.5 and 0.1875. Each one is aged
                            // and stepped by exactly the time since its own emission.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], timeStep * frameTimeMultiplier);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // A particle that would already be past a span moves on to its next
                            // keyframe as a live particle does, and it is not counted only when
                            // NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, timeStep);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept) {
                                StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], timeStep);
                                layer.ParticlesCount++;
                            }
                        }
                        // The loop stopped at the particle limit, so whole intervals are dropped
                        // instead of piling up: 0.012 with rate 0.005 becomes 0.002.
                        if (timeStep >= emissionRate) {
                            timeStep %= emissionRate;
                        }

                        emitterContext.EmitCount = timeStep;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still inside its current span, which ends at
        /// the target keyframe's StartTimePercent times LifeTime. With LifeTime 2 and
        /// StartTimePercent 0.5, the span ends at 1.0s.
        /// </summary>
        protected unsafe bool ProcessLifeTime (Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Runs once per Update; StepParticle reads only these scaled copies, never the raw gravity
        /// and wind.
        /// </summary>
        protected unsafe void TransformPhysicsParameters (in PhysicsEnvironment environment,
            in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Colour and size change linearly at the rates NextKeyFrame set, so they reach their
        /// targets when the span ends. Forces then give the velocity change, and the velocity and
        /// then the position are updated.
        /// </summary>
        protected unsafe void StepParticle (in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle7585864* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            Vector2D v = Vector2D.Zero;
            Vector2D v1 = default, v2;
            float t;

            // Radial and tangential accelerations act along the particle's offset from its emit
            // point and perpendicular to it. At the emit point no direction exists, so both are
            // skipped.
            if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f) {
                Vector2D.Normalize(in (*particle).Position, out v1);
                // (y, -x) is the offset turned a quarter turn, which gives the tangential axis.
                Vector2D v3 = new Vector2D(v1.Y, -v1.X);

                v1.X *= (*particle).RadialAccel;
                v1.Y *= (*particle).RadialAccel;
                v3.X *= (*particle).TangentialAccel;
                v3.Y *= (*particle).TangentialAccel;

                v.X = v1.X + v3.X;
                v.Y = v1.Y + v3.Y;
            }

            v.X += context->Gravity.X;
            v.Y += context->Gravity.Y;

            // The pull toward MagneticPoint grows in proportion to the particle's distance from
            // it.
            v1.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            v1.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in v, in v1, out v);

            // Air resistance opposes the current velocity in proportion to it. Velocity is updated
            // before position, so the position step uses the new velocity. Wind moves the position
            // directly, so it never builds up in Direction.
            v2.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            v2.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in v, in v2, out v);

            (*particle).Direction.X += v.X * timeInSeconds;
            (*particle).Direction.Y += v.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += context->Wind.X * timeInSeconds;
            (*particle).Position.Y += context->Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // ElapsedTime counts from the start of the particle's life and is reset only on
            // loopback. With age 1 of LifeTime 2 and multiplier 1, the render position sits
            // halfway toward BlendPosition.
            t = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, t, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe span and returns false when it should be
        /// removed. KeyFrameIndex then points at the target keyframe, whose StartTimePercent ends
        /// the span.
        /// </summary>
        protected unsafe bool NextKeyFrame (XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle) {
            // When the last keyframe is reached with Loopback on, the particle restarts at
            // keyframe 0 with its age reset. Colour and size continue from their current values. A
            // particle with no lifetime ends even with Loopback.
            if ((*particle).KeyFrameIndex >= (keyframes.Length - 1)) {
                // With fewer than two keyframes there is no next keyframe to advance to.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f) {
                    return false;
                }
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyFrame1 = ref keyframes[(*particle).KeyFrameIndex];
            // The flags of the keyframe being left decide which properties animate during this
            // span; cleared properties hold their current value.
            ParticlesFlags flags = keyFrame1.UpdateFlags;
            (*particle).KeyFrameIndex++;

            ref KeyFrame2 keyFrame2 = ref keyframes[(*particle).KeyFrameIndex];
            // dlt is one over the time left until the target keyframe. With ColorR 0.2, target 1,
            // span end 1.0s and age 0.6s, dlt is 2.5 and DeltaColorR is 2.0 per second.
            float dlt = 1.0f / (keyFrame2.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            float v, t;

            if ((flags & ParticlesFlags.ColorR) != 0) {
                t = 1.0f - random.NextFloat() * 2.0f;
                v = keyFrame2.Color.R;
                (*particle).DeltaColorR = (v + keyFrame2.ColorVariance.R * t - (*particle).ColorR) * dlt;
            }
            else {
                (*particle).DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0) {
                t = 1.0f - random.NextFloat() * 2.0f;
                v = keyFrame2.Color.G;
                (*particle).DeltaColorG = (v + keyFrame2.ColorVariance.G * t - (*particle).ColorG) * dlt;
            }
            else {
                (*particle).DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0) {
                t = 1.0f - random.NextFloat() * 2.0f;
                v = keyFrame2.Color.B;
                (*particle).DeltaColorB = (v + keyFrame2.ColorVariance.B * t - (*particle).ColorB) * dlt;
            }
            else {
                (*particle).DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0) {
                t = 1.0f - random.NextFloat() * 2.0f;
                v = keyFrame2.Color.A;
                (*particle).DeltaColorA = (v + keyFrame2.ColorVariance.A * t - (*particle).ColorA) * dlt;
            }
            else {
                (*particle).DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0) {
                t = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeX = (keyFrame2.Size.X + keyFrame2.SizeVariance.X * t - (*particle).SizeX) * dlt;
            }
            else {
                (*particle).DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0) {
                t = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeY = (keyFrame2.Size.Y + keyFrame2.SizeVariance.Y * t - (*particle).SizeY) * dlt;
            }
            else {
                (*particle).DeltaSizeY = 0.0f;
            }

            // This value is drawn whether or not the flag is set, so the number of draws per call
            // stays fixed. Without the flag, FrameSpeed is redrawn from the emitter rather than
            // aimed at a target frame.
            t = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0) {
                (*particle).FrameSpeed = (keyFrame2.Frame + keyFrame2.FrameVariance * t - (*particle).Frame) * dlt;
            }
            else {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
            }

            return true;
        }

        // | Particle         *
    }
}
