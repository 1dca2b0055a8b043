/*
 * Advances one particle layer per frame and spawns new particles into it. Particles live as
 * unmanaged structs in the layer's byte buffer, and each is animated between keyframes through
 * per-second rates set by NextKeyFrame. Update ages and steps the live particles, then emits new
 * ones from the layer's emitter contexts: first any pending burst counts, then by emission rate.
 * Every particle owns an emitter context at the same index in the birth layer, and Update copies
 * the particle's state into it each frame. The draws from the shared XorshiftRandom come in a
 * fixed order, so reordering them changes every later particle.
 */
using System;
using System.Buffers;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2119681533 : LayerUpdater 
    {
        /// <summary>
        /// Update reinterprets layer.ParticlesData as an array of this struct, so the buffer needs
        /// room for Capacity elements of this size.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Fills a fresh particle from emitter settings, keyframe 0 and the spawning context. delta
        /// is the fraction of the frame by which the spawn lags the frame's end; it places the
        /// particle on the line between the context's current and previous positions.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle5750856* particle,
            float delta)
        {
            Vector2D random2;
            ref var emitter = ref layer.Emitter;

            // If NextFloat returns values in [0, 1], variance lies in [-1, 1], so each value below
            // is its base plus or minus up to its variance.
            var variance = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // EmitPosition = Position + (PrevPosition - Position) * delta. Example: Position
            // (10,0), PrevPosition (0,0) and delta 0.25 give EmitPosition (7.5,0).
            var velocity = emitterContext.PrevPosition - emitterContext.Position;
            velocity *= delta;

            particle->EmitPosition = velocity + emitterContext.Position;

            // The shape offset from the emitter function is jittered per axis, shifted by
            // EmitterPosition minus origin, and then transformed. It is stored as Position,
            // relative to EmitPosition.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var position);

            random2.X = random.NextFloat();
            position.X += (random2.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;


            random2.Y = random.NextFloat();
            position.Y += (random2.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the matrix is used, so it rotates and scales the offset without
            // translating it.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            variance = 1.0f - random.NextFloat() * 2.0f;

            // Angle and AngleVariance are in degrees. The unit direction passes through the same
            // matrix as the offset and is then scaled by the random start speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out float cosAngle, out float sinAngle);
            
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;

            variance = 1.0f - random.NextFloat() * 2.0f;

            float startVelocity = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= startVelocity;
            particle->Direction.Y *= startVelocity;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // Inherited motion is added after the speed scaling, so SpeedInheritance alone sets
            // how much of the parent's velocity carries over.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            // Each channel is a linear blend of keyframe 0 and the parent's value, plus its own
            // variance. Example: keyframe R 1.0, parent R 0.0 and ColorInheritance 0.25 give 0.75
            // before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            // RenderSizeX mirrors SizeX here and after each StepParticle, and it is the value
            // copied into emitter contexts.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            particle->RenderSizeX = particle->SizeX;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime is in milliseconds. The order of steps matters: live particles are stepped or
        /// retired first, then burst emission runs, then rate emission. Particles spawned by a
        /// burst are not stepped this frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var seconds = frameTime * 0.001f;
            var secondsMajor = 1.0f / seconds;
            layer.ElapsedTime += seconds;

            // The buffer stays pinned for the whole method, because every particle access goes
            // through this pointer.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle5750856*)particlesData;
                var birthLayer = layer.BirthLayer;
                // Gravity and wind are scaled once per frame into this one-element stack context,
                // which all StepParticle calls share.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // The loop treats birthLayer.EmitterContexts[i] as the context of particle i, so
                // removal and appending must keep both arrays in step.
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // While the particle's age is still short of the keyframe it is heading for,
                    // it is integrated for the whole frame.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, seconds))
                        StepParticle(layer.PhysicsEnvironment, context, particles + i, seconds);
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // Removal swaps the last particle into slot i. That particle has not
                            // been processed yet this frame, so slot i is visited again.
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the age that ProcessLifeTime just added, so that reprocessing
                            // the particle under its new keyframe adds the frame time once only.
                            // After a loopback the age goes 0, then -seconds, then back to 0.
                            particles[i].ElapsedTime -= seconds;
                        }
                        // Repeats index i after a removal or a keyframe change. If the last
                        // particle was removed, the loop ends because i equals the new count.
                        i--;
                        continue;
                    }

                    // PrevPosition keeps last frame's position, so the child layer's InitParticle
                    // can interpolate spawn points along this particle's path.
                    ref var emitter = ref birthLayer.EmitterContexts[i];
                    emitter.PrevPosition = emitter.Position;
                    emitter.Position = particles[i].RenderPosition;
                    emitter.Direction = particles[i].Direction;
                    emitter.Color.R = particles[i].ColorR;
                    emitter.Color.G = particles[i].ColorG;
                    emitter.Color.B = particles[i].ColorB;
                    emitter.Color.A = particles[i].ColorA;
                    emitter.Size.X = particles[i].RenderSizeX;
                }

                // Prepare runs once before any Emit call in this frame's two emission passes.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitters = layer.EmitterContexts;
                // The limit is clamped to Capacity so that writes stay inside the buffer. A
                // ParticleLimit of -1 casts to 4294967295 and is clamped to Capacity.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                // Pending burst counts emit at once, at each context's current position. Whatever
                // is left when the limit is reached stays in EmitParticleCount for later frames.
                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitter = ref emitters[i];
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit) 
                    {
                        // delta 0 puts the particle exactly at the context's current Position.
                        InitParticle(random, layer, ref emitter, origin, transform, particles + layer.ParticlesCount, 0.0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        // A child context is added for every particle appended, before
                        // ParticlesCount grows, which keeps the index pairing.
                        ref var emit = ref birthLayer.AddEmitter();
                        emit.Position = particles[layer.ParticlesCount].RenderPosition;
                        emit.PrevPosition = emit.Position;
                        emit.Direction = particles[layer.ParticlesCount].Direction;
                        emit.Color.R = particles[layer.ParticlesCount].ColorR;
                        emit.Color.G = particles[layer.ParticlesCount].ColorG;
                        emit.Color.B = particles[layer.ParticlesCount].ColorB;
                        emit.Color.A = particles[layer.ParticlesCount].ColorA;
                        emit.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        // The new context starts with the birth layer's own burst count, so
                        // grandchild particles appear as soon as the birth layer emits.
                        emit.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emit.EmitCount = 0.0f;
                        // The context keeps the particle's lifetime, because the start and end
                        // emit percentages are measured against it.
                        emit.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // If the probability test fails, ElapsedTime is set to float.MinValue. The
                        // time then stays at that value and the emission loop skips it, so this
                        // child emitter never emits by rate; its initial burst still fires.
                        emit.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                ref var emitterEnv = ref layer.EmitterEnvironment;
                float rate = emitterEnv.EmissionRate;
                // EmissionRate works as seconds per particle. The accumulator emits one particle
                // each time it reaches rate.
                if (rate > 0.0f)
                {
                    for (var i = 0; i < layer.EmittersCount; i++) 
                    {
                        ref var emitter = ref emitters[i];
                        var time = emitter.ElapsedTime += seconds;
                        // A context that failed its probability roll never emits over time.
                        if (time < 0) continue;
                        // A Duration of -1 means the context emits by rate for as long as it
                        // exists.
                        if (emitterEnv.Duration == -1.0f || time <= emitterEnv.Duration) 
                        {
                            float rateTime;

                            // Example: StartEmitTimePercent 0.2, EndEmitTimePercent 0.8 and
                            // LifeTime 2 allow emission only between 0.4 and 1.6 seconds. Outside
                            // that window EmitCount is left unchanged, so no backlog builds up.
                            if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1.0f) 
                            {
                                var timeStart = emitterEnv.StartEmitTimePercent * emitter.LifeTime;
                                var timeEnd = emitterEnv.EndEmitTimePercent * emitter.LifeTime;
                                if (emitter.ElapsedTime < timeStart || emitter.ElapsedTime > timeEnd)
                                    continue;
                            }

                            // Example: rate 0.01, EmitCount 0.004 and seconds 0.016 give 0.020.
                            // Two particles are emitted, with ages 0.010 and 0, and EmitCount ends
                            // at 0.
                            rateTime = emitter.EmitCount + seconds;
                            while (rateTime >= rate && layer.ParticlesCount < particleLimit) 
                            {
                                rateTime -= rate;

                                // rateTime / seconds is the fraction of the frame since the spawn.
                                // Older particles start nearer the context's previous position; in
                                // the example above the first one gets delta 0.625.
                                InitParticle(random, layer, ref emitter, origin, transform, particles + layer.ParticlesCount, rateTime * secondsMajor);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The new particle is aged by rateTime and stepped by the same
                                // amount. If that time passes a keyframe, the particle moves on to
                                // its next keyframe as a live particle does, and it is not counted
                                // only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, rateTime);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref var emit = ref birthLayer.AddEmitter();

                                    // The context's previous and current positions span the
                                    // particle's movement during its partial first step.
                                    emit.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, rateTime);

                                    emit.Position = particles[layer.ParticlesCount].RenderPosition;
                                    emit.Direction = particles[layer.ParticlesCount].Direction;
                                    emit.Color.R = particles[layer.ParticlesCount].ColorR;
                                    emit.Color.G = particles[layer.ParticlesCount].ColorG;
                                    emit.Color.B = particles[layer.ParticlesCount].ColorB;
                                    emit.Color.A = particles[layer.ParticlesCount].ColorA;
                                    emit.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    emit.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The value is rateTime - seconds, which is negative when
                                    // EmitCount was below rate. Adding the same seconds gives back
                                    // rateTime, the particle's age.
                                    emit.EmitCount = rateTime - seconds;
                                    emit.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    emit.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stops emission, whole multiples of rate are dropped.
                            // Example: leftover 0.037 with rate 0.01 becomes 0.007.
                            if (rateTime >= rate)
                                rateTime %= rate;
                            emitter.EmitCount = rateTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age. Returns true while the age is still short of the
        /// start time of keyFrames[KeyFrameIndex], the keyframe the particle is heading for.
        /// Example: LifeTime 2 and StartTimePercent 0.5 end the segment at 1.0 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds) 
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by the layer's scale, so they follow the same scaling as
        /// the rendered layer.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) 
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// One explicit step: the animated values move by their per-second deltas, then velocity is
        /// updated from the summed forces, then position. RenderPosition is rebuilt from
        /// EmitPosition + Position each time, so the blend and curve offsets never compound.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D gravity = Vector2D.Zero;

            Vector2D radial;
            Vector2D tangential;

            // Radial and tangential acceleration are measured from the spawn point. They are
            // skipped when the particle sits exactly on it, where the direction cannot be
            // normalized.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out radial);
                tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                gravity.X = radial.X + tangential.X;
                gravity.Y = radial.Y + tangential.Y;
            }

            gravity.X += context->Gravity.X;
            gravity.Y += context->Gravity.Y;

            var tmp = new Vector2D();
            // The pull toward MagneticPoint grows with distance, measured from the particle's
            // unblended position EmitPosition + Position.
            tmp.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            tmp.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(gravity, tmp, out gravity);

            var airResistance = new Vector2D();
            // The drag opposes velocity in proportion to its size.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(gravity, airResistance, out gravity);

            // Velocity is updated before position, and the new velocity moves the position.
            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts the position directly instead of adding to velocity, so its effect does
            // not build up from frame to frame.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows linearly with age. Example: ElapsedTime 1, LifeTime 4 and
            // BlendAlphaMultiplier 2 give a weight of 0.5.
            var delt = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, delt, out particle->RenderPosition);

            // The offset along the curve follows the particle's age fraction, so a looped particle
            // starts over at the curve's start.
            var t = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, t, out var dest);
            Vector2D.Add(particle->RenderPosition, dest, out particle->RenderPosition);
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle) 
        {
            // The last keyframe has no successor. With Loopback on, the particle restarts from
            // keyframe 0 with its age reset to zero. A particle with no lifetime ends even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // The outgoing keyframe's flags decide which channels animate over the next segment; a
            // channel that is not flagged stays constant.
            ref var keyFrame = ref keyframes[particle->KeyFrameIndex];
            var flags = keyFrame.UpdateFlags;

            particle->KeyFrameIndex += 1;

            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The inverse of the time left until the next keyframe. Example: ColorR 0.2, a target
            // of 1.0, LifeTime 2, StartTimePercent 0.5 and age 0.6 give 0.4 seconds left and a
            // DeltaColorR of 2.0 per second.
            var invTime = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float variance;

            // Each delta is computed from the current value, so after a loopback the particle
            // moves from where it is toward keyframe 1 without jumping back to keyframe 0.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;

                var colorv0 = nextKeyFrame.Color.R;
                particle->DeltaColorR = (colorv0 + nextKeyFrame.ColorVariance.R * variance - particle->ColorR) * invTime;
            }
            else
                particle->DeltaColorR = 0.0f;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;

                var colorv0 = nextKeyFrame.Color.G;
                particle->DeltaColorG = (colorv0 + nextKeyFrame.ColorVariance.G * variance - particle->ColorG) * invTime;
            }
            else
                particle->DeltaColorG = 0.0f;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;

                var colorv0 = nextKeyFrame.Color.B;
                particle->DeltaColorB = (colorv0 + nextKeyFrame.ColorVariance.B * variance - particle->ColorB) * invTime;
            }
            else
                particle->DeltaColorB = 0.0f;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;

                var colorv0 = nextKeyFrame.Color.A;
                particle->DeltaColorA = (colorv0 + nextKeyFrame.ColorVariance.A * variance - particle->ColorA) * invTime;
            }
            else
                particle->DeltaColorA = 0.0f;

            if ((flags & ParticlesFlags.SizeX) != 0) 
            {
                variance = 1.0f - random.NextFloat() * 2.0f;

                var v0 = nextKeyFrame.Size.X;
                particle->DeltaSizeX = (v0 + nextKeyFrame.SizeVariance.X * variance - particle->SizeX) * invTime;
            }
            else
                particle->DeltaSizeX = 0.0f;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * variance - particle->Rotate) * invTime;
            }
            else
                particle->DeltaRotate = 0.0f;

            // This draw happens whether or not Frame is flagged. Without the flag, FrameSpeed is
            // re-rolled from the emitter settings.
            variance = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance - particle->Frame) * invTime;
            }
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;

            return true;
        }
    }
}
