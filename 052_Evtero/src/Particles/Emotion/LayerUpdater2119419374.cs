/*
 * Advances one particle layer by one frame. It ages and moves the live particles through their
 * keyframes, removes the ones that finish, and seeds a death-layer emitter context from each
 * removed particle. It then spawns new particles from the layer's emitter contexts, first from
 * pending burst counts and then from a time-based emission rate. Particles are raw structs in the
 * layer's byte buffer, reached through a pinned pointer; live ones are packed in slots 0 to
 * ParticlesCount-1 and are removed by moving the last one into the freed slot. Every new particle
 * goes through InitParticle and then NextKeyFrame, because StepParticle applies the per-second
 * deltas and FrameSpeed that NextKeyFrame writes.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2119419374 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, which is the stride of the pointer indexing over
        /// ParticlesData in Update.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills every starting field of a particle from the emitter settings, the first keyframe
        /// and the emitter context. delta is the fraction of the frame to step back along the
        /// context's path: Update passes 0 for bursts and the leftover fraction for rate emission.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform,
            Particle5488712* particle, float delta)
        {
            Vector2D randomVector;

            ref var emitter = ref layer.Emitter;

            // Maps NextFloat to a symmetric factor. If NextFloat returns values in [0,1), a
            // LifeTime of 2 with a LifeTimeVariance of 0.5 yields lifetimes from just above 1.5 up
            // to 2.5.
            var random0 = 1 - random.NextFloat() * 2;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random0;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D offset = default;

            // EmitPosition = Position + (PrevPosition - Position) * delta. With a frame of 0.016 s
            // and 0.008 s left over, delta is 0.5, so the particle starts halfway back toward the
            // previous position. This spreads particles emitted in one frame along the context's
            // path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out offset);
            Vector2D.Multiply(in offset, delta, out offset);

            Vector2D.Add(in emitterContext.Position,
                in offset, out particle->EmitPosition);

            var p = new Vector2D();

            // The emitter function writes the shape-local spawn offset into p; Prepare is called
            // on it once per Update before any emission.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out p);

            randomVector.X = random.NextFloat();
            // Jitters by PositionVariance on each axis, then shifts by the emitter's position
            // relative to the layer origin.
            p.X += (randomVector.X * 2 - 1) * emitter.PositionVariance.X;
            p.X += emitter.EmitterPosition.X - origin.X;

            randomVector.Y = random.NextFloat();
            p.Y += (randomVector.Y * 2 - 1) * emitter.PositionVariance.Y;
            p.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 linear part of the transform is applied, because Position is an offset
            // from EmitPosition rather than an absolute point.
            particle->Position.X = transform.A * p.X + transform.B * p.Y;
            particle->Position.Y = transform.C * p.X + transform.D * p.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The launch direction points from -DirectionOrigin through the spawn offset. When the
            // sum is exactly zero it is left unnormalized, so the particle starts with only the
            // inherited velocity.
            p.X += emitter.DirectionOrigin.X;
            p.Y += emitter.DirectionOrigin.Y;

            if (p.X != 0 || p.Y != 0)
                Vector2D.Normalize(in p, out p);
            // The transform is applied after normalizing, so a scaling transform also scales the
            // launch speed.
            particle->Direction.X = transform.A * p.X + transform.B * p.Y;
            particle->Direction.Y = transform.C * p.X + transform.D * p.Y;

            random0 = 1 - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * random0;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            random0 = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random0;
            random0 = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random0;

            // Adds the emitter context's own velocity, scaled by SpeedInheritance; 0 ignores the
            // context's motion and 1 carries all of it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            random0 = 1 - random.NextFloat() * 2;
            // Each color channel blends keyframe 0 with the context color by ColorInheritance and
            // then adds variance. With ColorInheritance 0.25, a keyframe R of 1 and a context R of
            // 0, R is 0.75 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) +
                   emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random0;

            random0 = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) +
                   emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random0;

            random0 = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) +
                   emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random0;

            random0 = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) +
                   emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random0;

            random0 = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) +
                emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random0;
            // RenderSizeX mirrors SizeX; StepParticle keeps them equal.
            particle->RenderSizeX = particle->SizeX;

            random0 = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random0;

            random0 = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random0;
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are updated before any new ones are
        /// spawned, so newly emitted particles are not stepped twice in the same frame.
        /// </summary>
        public override unsafe void Update(Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            float seconds = frameTime * 0.001f;
            // delta converts leftover seconds into a fraction of this frame for InitParticle.
            float delta = 1 / seconds;

            // The layer's accumulated time is passed to the physics context.
            layer.ElapsedTime += seconds;
            // ParticlesData stays pinned only inside this block, so the particles pointer must not
            // escape it.
            fixed (byte* ptr = layer.ParticlesData)
            {
                var particles = (Particle5488712*)ptr;
                var deathLayer = layer.DeathLayer;

                var physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;

                // Gravity and wind are scaled by the layer scale once per frame, rather than once
                // per particle.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Ages the particle by the frame time. true means it has not yet reached the
                    // start of the keyframe it is moving toward, so it only needs stepping.
                    bool update = ProcessLifeTime(&particles[i], layer.KeyFrames, seconds);

                    if (update)
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], seconds);
                    }
                    else
                    {
                        // The particle has reached its target keyframe. NextKeyFrame either sets
                        // up the next segment (true) or ends the particle (false).
                        bool keepOrEnd = NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]);

                        if (!keepOrEnd)
                        {
                            // A finished particle becomes an emitter context in the death layer,
                            // taking its render position, velocity, color, size and lifetime.
                            ref var cemitter = ref deathLayer.AddEmitter();
                            cemitter.Position = particles[i].RenderPosition;
                            cemitter.PrevPosition = cemitter.Position;
                            cemitter.Direction = particles[i].Direction;
                            cemitter.Color.R = particles[i].ColorR;
                            cemitter.Color.G = particles[i].ColorG;
                            cemitter.Color.B = particles[i].ColorB;
                            cemitter.Color.A = particles[i].ColorA;

                            cemitter.Size.X = particles[i].RenderSizeX;

                            ref var cemitterEnv = ref deathLayer.EmitterEnvironment;
                            // The burst count is set whatever the probability roll gives, so a
                            // failed roll only suppresses rate-based emission.
                            cemitter.EmitParticleCount = cemitterEnv.InitialParticleCount;

                            cemitter.EmitCount = 0;
                            cemitter.LifeTime = particles[i].LifeTime;
                            // float.MinValue stays negative after any frame time is added, so the
                            // rate loop skips this context on every frame.
                            cemitter.ElapsedTime =
                                random.NextFloat() <= cemitterEnv.EmitProbability ?
                                    0 : float.MinValue;

                            // Swap-remove: the last live particle is moved into slot i, so
                            // particle order is not preserved.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels the time that ProcessLifeTime adds again when this slot is
                            // reprocessed, so the particle is not aged twice. After a loopback it
                            // goes from -seconds back to 0.
                            particles[i].ElapsedTime -= seconds;
                        }

                        // Reprocesses slot i, which now holds either the swapped-in last particle
                        // or the same particle on its new keyframe. When the removed particle was
                        // the last one, the count drop ends the loop.
                        --i;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var ems = layer.EmitterContexts;

                // The spawn cap is the smaller of the environment's ParticleLimit and the buffer
                // capacity.
                uint emitterMaximum = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (emitterMaximum > layer.Capacity)
                    emitterMaximum = layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitter = ref ems[i];

                    // Drains pending bursts while there is room. Whatever does not fit stays in
                    // EmitParticleCount and is retried on later frames.
                    while (emitter.EmitParticleCount > 0 &&
                        layer.ParticlesCount < emitterMaximum)
                    {
                        InitParticle(random, layer, ref emitter, origin, transform,
                            &particles[layer.ParticlesCount],
                            0);

                        // Sets the first segment's deltas toward keyframe 1. Burst particles are
                        // not stepped this frame.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames,
                            &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                ref var emitterEnv = ref layer.EmitterEnvironment;
                // EmissionRate works as seconds per particle: emitCount accumulates time and loses
                // one EmissionRate per spawn. With a rate of 0.01, a carry of 0.005 and a frame of
                // 0.016, emitCount is 0.021, so two particles spawn with 0.011 and 0.001 left.
                float emissionRate = emitterEnv.EmissionRate;

                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitter = ref ems[i];

                        float prevElapsedTime = emitter.ElapsedTime;
                        // The context's age is advanced before the window checks, so the checks
                        // below see this frame's end time.
                        float elapsedTime = emitter.ElapsedTime = prevElapsedTime + seconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means the context emits for as long as it exists.
                        if (emitterEnv.Duration == -1 ||
                            elapsedTime <= emitterEnv.Duration
                            )
                        {
                            // The window is a fraction of the context's LifeTime and is checked
                            // only when it differs from the full 0 to 1 range. With 0.2 to 0.8 and
                            // a lifetime of 5, emission runs from 1 s to 4 s.
                            if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1)
                            {
                                float startEmitTime = emitterEnv.StartEmitTimePercent * emitter.LifeTime;
                                float endEmitTime = emitterEnv.EndEmitTimePercent * emitter.LifeTime;

                                if (emitter.ElapsedTime < startEmitTime ||
                                    emitter.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // Time carried over from earlier frames plus this frame.
                            float emitCount = emitter.EmitCount + seconds;

                            while (emitCount >= emissionRate && layer.ParticlesCount < emitterMaximum)
                            {
                                // What remains after subtracting is how long ago within this frame
                                // this particle was due. Later particles get smaller values, so
                                // the earlier ones travel further.
                                emitCount -= emissionRate;

                                // delta * emitCount is the fraction of the frame to place the
                                // particle back along the context's path.
                                InitParticle(random, layer, ref emitter, origin, transform,
                                    &particles[layer.ParticlesCount],
                                    delta * emitCount);

                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames,
                                    &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // Each keyframe passed is taken with zero extra age; the loop
                                // stops when a segment is still running or the particle ends.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that ended is not counted, so its slot is reused by
                                // the next spawn, and its interval is still consumed.
                                if (kept)
                                {
                                    // Steps the particle by its leftover time, so it is already
                                    // aged when it is drawn.
                                    StepParticle(layer.PhysicsEnvironment, physicsContext,
                                        &particles[layer.ParticlesCount],
                                        emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Applies only when the cap stopped the loop. Whole intervals are
                            // dropped so no backlog builds up; 0.035 at a rate of 0.01 becomes
                            // 0.005.
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;

                            emitter.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex already points at the keyframe being approached, because NextKeyFrame
        /// increments it, so the test compares the particle's age against that keyframe's start
        /// time.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            var r = particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;

            return r;
        }

        /// <summary>
        /// Scales the environment's gravity and wind by the layer scale into the per-frame context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one time step: color, size and frame move linearly by their deltas. Velocity
        /// is updated before position, so the new velocity moves the particle in this same step.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            particle->ColorR = particle->ColorR + particle->DeltaColorR * timeInSeconds;
            particle->ColorG = particle->ColorG + particle->DeltaColorG * timeInSeconds;
            particle->ColorB = particle->ColorB + particle->DeltaColorB * timeInSeconds;
            particle->ColorA = particle->ColorA + particle->DeltaColorA * timeInSeconds;

            particle->SizeX = particle->SizeX + particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame = particle->Frame + timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero,
                magneticFieldForce,
                airResistForce;

            // Radial acceleration points along the offset from EmitPosition, and tangential
            // acceleration is that direction turned a quarter turn to (y, -x). Both are skipped
            // when the offset is zero, where no direction exists.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radialAccel = new Vector2D();
                Vector2D tangentialAccel = new Vector2D();
                

                Vector2D.Normalize(in particle->Position, out radialAccel);
                tangentialAccel.X = radialAccel.Y;
                tangentialAccel.Y = -radialAccel.X;

                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;
                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;

                acceleration.X = radialAccel.X + tangentialAccel.X;
                acceleration.Y = radialAccel.Y + tangentialAccel.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // Pulls toward MagneticPoint in proportion to the distance from the particle's
            // absolute position (EmitPosition + Position), like a spring.
            magneticFieldForce.X = (physicsEnvironment.MagneticPoint.X -
                particle->EmitPosition.X -
                particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticFieldForce.Y = (physicsEnvironment.MagneticPoint.Y -
                particle->EmitPosition.Y -
                particle->Position.Y) * physicsEnvironment.MagneticForce;


            Vector2D.Add(in acceleration, in magneticFieldForce, out acceleration);

            // Drag is proportional to the current velocity and opposes it.
            airResistForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in acceleration, in airResistForce, out acceleration);

            //set new direction to velocity
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            //set new position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            //apply wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            //update render position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blending toward BlendPosition grows with age fraction times BlendAlphaMultiplier. It
            // changes only RenderPosition, which is rebuilt from EmitPosition + Position each
            // step, so the pull never feeds back into the physics or accumulates.
            float blendRatio = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition,
                in physicsEnvironment.BlendPosition, blendRatio, out particle->RenderPosition);

            // The Bezier curve is sampled at the particle's age fraction and added to the render
            // position as an offset, StartPoint at birth.
            float bezierRatio = particle->ElapsedTime / particle->LifeTime;

            Vector2D offset = default;

            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint,
                in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2,
                in physicsEnvironment.EndPoint,
                bezierRatio, out offset);

            Vector2D.Add(in particle->RenderPosition, in offset, out particle->RenderPosition);
        }

        /// <summary>
        /// Begins a new keyframe segment: it chooses per-property target values and stores the
        /// per-second rates that reach them when the next keyframe starts. false means the particle
        /// has ended.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random,
            in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            // Reaching the last keyframe ends the particle unless Loopback is set and it has a
            // lifetime. With Loopback, it restarts at keyframe 0 with its age reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags on the keyframe being left decide which properties animate during this
            // segment.
            var currentUpdateFlags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float updateRate,
                random2,
                rcolor,
                gcolor,
                bcolor,
                acolor;

            ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];

            // Reciprocal of the time left until the next keyframe starts. With a LifeTime of 2, a
            // next start of 0.5 and an age of 0.25, 0.75 s remains; moving R from 0.2 to 0.8 gives
            // a DeltaColorR of 0.8 per second.
            updateRate = 1 / (nextKeyframe.StartTimePercent * particle->LifeTime -
                particle->ElapsedTime);

            if ((currentUpdateFlags & ParticlesFlags.ColorR) != 0)
            {
                random2 = 1 - random.NextFloat() * 2;
                rcolor = nextKeyframe.Color.R;

                particle[0].DeltaColorR =
                    (rcolor + nextKeyframe.ColorVariance.R * random2 - particle->ColorR) * updateRate;
            }
            else
            {
                // Properties without their flag hold their value for the segment.
                particle->DeltaColorR = 0;
            }

            if ((currentUpdateFlags & ParticlesFlags.ColorG) != 0)
            {
                random2 = 1 - random.NextFloat() * 2;
                gcolor = nextKeyframe.Color.G;

                particle[0].DeltaColorG =
                    (gcolor + nextKeyframe.ColorVariance.G * random2- particle->ColorG) * updateRate;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((currentUpdateFlags & ParticlesFlags.ColorB) != 0)
            {
                random2 = 1 - random.NextFloat() * 2;
                bcolor = nextKeyframe.Color.B;

                particle[0].DeltaColorB =
                    (bcolor + nextKeyframe.ColorVariance.B * random2 - particle->ColorB) * updateRate;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((currentUpdateFlags & ParticlesFlags.ColorA) != 0)
            {
                random2 = 1 - random.NextFloat() * 2;

                acolor = nextKeyframe.Color.A;
                particle[0].DeltaColorA =
                    (acolor + nextKeyframe.ColorVariance.A * random2 - particle->ColorA) * updateRate;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((currentUpdateFlags & ParticlesFlags.SizeX) != 0)
            {
                random2 = 1 - random.NextFloat() * 2;

                particle[0].DeltaSizeX =
                    (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * random2 - particle->SizeX) * updateRate;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // The random value is drawn before the flag test, so the same number of values is
            // taken from the generator either way.
            random2 = 1 - random.NextFloat() * 2;
            if ((currentUpdateFlags & ParticlesFlags.Frame) != 0)
            {
                particle[0].FrameSpeed =
                    (nextKeyframe.Frame + nextKeyframe.FrameVariance * random2 - particle->Frame) * updateRate;
            }
            else
            {
                // Without the Frame flag, the frame speed is rolled again from the emitter rather
                // than aimed at the keyframe's frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random2;
            }

            return true;
        }
    }
}
