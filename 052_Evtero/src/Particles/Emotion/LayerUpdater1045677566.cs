/*
 * Advances one layer of Particle5488712 particles held in the layer's raw byte buffer and emits
 * new ones, once per call to Update. Update first ages each live particle: ProcessLifeTime tells
 * whether it is still heading for its current key frame, StepParticle integrates color, size,
 * frame and motion, and NextKeyFrame either retargets the per-second deltas to the next key frame
 * or reports death. A dead particle becomes an emitter context in the death layer and is
 * swap-removed. Each emitter context then emits its pending initial burst and, if the emission
 * rate is positive, timed particles spread across the frame, set up by InitParticle and
 * NextKeyFrame. All emission stops at the smaller of the layer's particle limit and capacity.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Each helper takes its particle as a pointer into the pinned buffer and changes it in place,
    /// so no particle data is returned by value.
    /// </summary>
    public class LayerUpdater1045677566 : LayerUpdater
    {
        /// <summary>
        /// Byte size of the struct that Update reads layer.ParticlesData as; the buffer must hold
        /// at least Capacity particles of this size for the pointer writes in Update to stay inside
        /// it.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get => sizeof(Particles.Emotion.Particle5488712);
        }

        /// <summary>
        /// Fills a new particle from the layer's emitter settings, key frame 0 and the emitting
        /// context; delta is the fraction of the frame, from 0 at the context's Position toward 1
        /// at PrevPosition, at which the particle is born. The per-second deltas are left unset, so
        /// every caller follows this with NextKeyFrame.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particles.Emotion.Particle5488712* particle,
            float delta)
        {
            // position serves only as scratch for the two jitter draws below.
            Vector2D position, emitPosition;
            ref Emitter emitter = ref layer.Emitter;
            float valueVariance;
            Vector2D stepPosition = default;
            float cosAngle, sinAngle;

            //Set initial values
            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * valueVariance;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            //Calculate emitter position in interpolated frame
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out stepPosition);
            Vector2D.Multiply(in stepPosition, delta, out stepPosition);
            Vector2D.Add(in emitterContext.Position, in stepPosition, out particle->EmitPosition);

            //Initialize position with emitter function
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);
            position.X = random.NextFloat();
            emitPosition.X += (position.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;
            position.Y = random.NextFloat();
            emitPosition.Y += (position.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is the offset from EmitPosition after the 2x2 transform (A B on the first
            // row, C D on the second); RenderPosition is their sum, rebuilt the same way in
            // StepParticle.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Initialize direction with angle
            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * valueVariance), out cosAngle, out sinAngle);
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;

            //Initialize direction with magnitude
            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            float magnitude = emitter.Speed + emitter.SpeedVariance * valueVariance;
            particle->Direction.X *= magnitude;
            particle->Direction.Y *= magnitude;

            //Set radial and tangential accel properties
            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * valueVariance;
            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * valueVariance;

            // Inherited context velocity is added after speed scaling and without the transform;
            // SpeedInheritance 0 ignores it and 1 adds the context's full Direction.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            ////Set initial values then take keyFrame
            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * valueVariance;

            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * valueVariance;

            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * valueVariance;

            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * valueVariance;

            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            // Size uses the same mix with SizeInheritance; RenderSizeX starts equal because
            // initial-burst particles are not stepped in the tick that creates them.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * valueVariance;
            particle->RenderSizeX = particle->SizeX;

            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * valueVariance;

            // NextKeyFrame overwrites this FrameSpeed right after, either toward the next key
            // frame's frame or with a fresh roll.
            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * valueVariance;
        }

        /// <summary>
        /// frameTime is in milliseconds, so 16 gives elapsed 0.016 s and invElapsed 62.5. Existing
        /// particles are aged before emission, so particles born in this call are stepped only by
        /// their own leftover time and never again by the full elapsed.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random,
          in Vector2D origin,
          in Matrix2D transform,
          in Vector2D scale,
          float frameTime)
        {
            float elapsed = frameTime * 0.001f;
            float invElapsed = 1.0f / elapsed;

            //Update layer timer
            layer.ElapsedTime += elapsed;

            // The byte array stays pinned for the whole tick because every helper works on raw
            // pointers into it; those pointers must not outlive this block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particles.Emotion.Particle5488712*)particlesData;
                Layer deathLayer = layer.DeathLayer;
                // A single stack context holds the scale-adjusted gravity and wind shared by every
                // StepParticle call in this tick.
                var context = stackalloc PhysicsEnvironmentContext[1];

                //Init physics context
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                //STEP UPDATE PARTICLES
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    //Process life time and check key frame changes
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, elapsed))
                    {
                        //Step particle
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], elapsed);
                    }
                    else
                    {
                        //next key frame
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            //Particle dead add emitter to death layer
                            ref EmitterContext emitter = ref deathLayer.AddEmitter();

                            // A particle that cannot advance becomes an emitter context in the
                            // death layer at its final render position, handing over velocity,
                            // color, size and lifetime for that layer's inheritance settings;
                            // PrevPosition equal to Position makes the interpolation in
                            // InitParticle place every child at this point.
                            emitter.Position = particles[i].RenderPosition;
                            emitter.PrevPosition = emitter.Position;
                            emitter.Direction = particles[i].Direction;
                            emitter.Color.R = particles[i].ColorR;
                            emitter.Color.G = particles[i].ColorG;
                            emitter.Color.B = particles[i].ColorB;
                            emitter.Color.A = particles[i].ColorA;
                            emitter.Size.X = particles[i].RenderSizeX;

                            // In an Update like this one the burst is taken by the
                            // initial-emission loop, which does not check ElapsedTime, so the roll
                            // below gates only timed emission.
                            emitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitter.EmitCount = 0;
                            emitter.LifeTime = particles[i].LifeTime;
                            // On a failed roll ElapsedTime starts at float.MinValue and adding
                            // frame times keeps it negative, so timed emission skips this context.
                            emitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            //Remove particle from list
                            layer.ParticlesCount--;
                            // Swap-remove: the last live particle is copied into slot i, so
                            // particle order is not kept; when i was the last slot it copies onto
                            // itself and the loop ends.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels the elapsed that ProcessLifeTime adds again when this
                            // particle is rechecked, so it is tested against its new target
                            // without aging twice; after a loopback reset to 0 it ends at exactly
                            // 0.
                            particles[i].ElapsedTime -= elapsed;
                        }
                        // Revisits slot i, holding either the swapped-in particle or the same
                        // particle against its new key frame, so a particle can pass several key
                        // frames in one tick.
                        i--;
                    }
                }

                //STEP EMIT NEW PARTICLES INIT EMITTERS
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                // A negative ParticleLimit cast to uint becomes very large and so ends at
                // Capacity.
                var emitters = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                //Initialization emitters emit initial particles
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitters[i];
                    // Burst particles that do not fit stay in EmitParticleCount and are tried
                    // again on later ticks.
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        //Emit initial particle
                        InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        // Sets the deltas toward key frame 1. With fewer than two key frames it sets
                        // none and returns false.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                //STEP EMITTERS
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds between emissions: emitCount banks time, and each
                // emitRate of it buys one particle.
                float emitRate = environment.EmissionRate;

                // A zero or negative rate turns timed emission off; only initial bursts then
                // create particles.
                if (emitRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitters[i];

                        //Duration update and test
                        var emitterElapsedTime = emitter.ElapsedTime += elapsed;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0) continue;
                        // Duration -1 means no limit; otherwise the context emits only while its
                        // own ElapsedTime is within Duration.
                        if (environment.Duration == -1.0f || emitterElapsedTime <= environment.Duration)
                        {
                            //Test emit time
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                            {
                                // The window is a share of the context's LifeTime: LifeTime 4 with
                                // 0.25 and 0.5 emits only while ElapsedTime is from 1 to 2 s; the
                                // defaults 0 and 1 skip the check.
                                float startEmitTime = environment.StartEmitTimePercent * emitter.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitter.LifeTime;

                                if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // Worked case: EmitCount 0.002, elapsed 0.016 and emitRate 0.005 give
                            // 0.018; the loop emits at leftovers 0.013, 0.008 and 0.003 and stores
                            // 0.003.
                            float emitCount = emitter.EmitCount + elapsed;
                            // After each subtraction emitCount is the time since this particle's
                            // birth; times invElapsed it becomes the spawn fraction, e.g. 0.013 /
                            // 0.016 = 0.8125, near PrevPosition, so earlier particles start where
                            // the context was earlier.
                            while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                //Update delta for start emit
                                emitCount -= emitRate;

                                //Emit new particle
                                InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], emitCount * invElapsed);
                                // Deltas toward key frame 1 must exist before the catch-up step
                                // below applies them.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                //Process life time and check key frame changes with delta
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // If the leftover time already passes the target key frame,
                                // advance with zero extra time until a key frame holds the
                                // particle or none remain.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that dies during catch-up is not counted, so the next
                                // InitParticle overwrites its slot.
                                if (kept)
                                {
                                    //Step particle with delta
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitCount);
                                    // Stepping by the leftover time alone brings a particle born
                                    // mid-frame to the state it would have at the frame's end.
                                    layer.ParticlesCount++;
                                }
                            }

                            //Next update delta
                            if (emitCount >= emitRate)
                                emitCount %= emitRate;
                            // The modulo runs only when the limit stopped the loop with a whole
                            // interval still banked; it drops whole intervals so a capped layer
                            // builds no backlog, e.g. 0.023 at rate 0.005 keeps 0.003.
                            emitter.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle, then returns true while it has not reached its target key frame's
        /// start, StartTimePercent * LifeTime; with LifeTime 2 and StartTimePercent 0.5 it stays
        /// true until ElapsedTime reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled once per tick into the shared context; the magnetic point
        /// and force are read unscaled in StepParticle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Animated properties move by their per-second deltas, then velocity is integrated before
        /// position, so the new position uses the updated velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            //Update key properties
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            //Update frame property
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            Vector2D magneticForce, resistForce;

            //Update velocity with radial and tangential accel
            Vector2D radial = Vector2D.Zero, tangential = Vector2D.Zero;
            // Radial and tangential pushes need a direction from the emit point; at zero offset
            // there is none, so the zero vector is never normalized.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out radial);
                // (y, -x) is the radial unit vector rotated by -90 degrees, giving the tangential
                // direction.
                tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                acceleration.X = radial.X + tangential.X;
                acceleration.Y = radial.Y + tangential.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            //Magnetic
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticForce, out acceleration);

            //Air resist
            resistForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in resistForce, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            //Update Position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            //Wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            //Update render position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Blend
            float percent = (float)(particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier);
            Vector2D.Mix(in particle->RenderPosition, physicsEnvironment.BlendPosition, percent, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the target to the following key frame and recomputes per-second deltas so each
        /// flagged property reaches that key frame's value, plus variance, at its start time. At
        /// the last key frame it either loops to key frame 0 with ElapsedTime 0, which needs
        /// Loopback, two or more key frames and a positive LifeTime, or returns false so the caller
        /// treats the particle as dead.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            //Next key frame
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                //Banned dead
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                //Alive reset key frame
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // Flags come from the key frame being left, so a key frame's UpdateFlags pick which
            // properties animate on the segment after it; unflagged ones get a zero delta and hold
            // still.
            ref KeyFrame2 lastKeyFrame = ref keyframes[particle->KeyFrameIndex];
            var keyFrameFlags = lastKeyFrame.UpdateFlags;

            //Change key frame
            particle->KeyFrameIndex += 1;

            //Update properties elapsed time
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Deltas divide by the time left until the target starts: ColorA going from 1 to 0
            // with LifeTime 2, StartTimePercent 1 and ElapsedTime 0 gives -0.5 per second.
            float invLifeTime = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((keyFrameFlags & ParticlesFlags.ColorR) == ParticlesFlags.ColorR)
            {
                float valueVariance = 1.0f - random.NextFloat() * 2.0f;
                float next = nextKeyFrame.Color.R;
                particle->DeltaColorR = (next + nextKeyFrame.ColorVariance.R * valueVariance - particle->ColorR) * invLifeTime;
            }
            else
                particle->DeltaColorR = 0.0f;

            if ((keyFrameFlags & ParticlesFlags.ColorG) == ParticlesFlags.ColorG)
            {
                float valueVariance = 1.0f - random.NextFloat() * 2.0f;
                float next = nextKeyFrame.Color.G;
                particle->DeltaColorG = (next + nextKeyFrame.ColorVariance.G * valueVariance - particle->ColorG) * invLifeTime;
            }
            else
                particle->DeltaColorG = 0.0f;

            if ((keyFrameFlags & ParticlesFlags.ColorB) == ParticlesFlags.ColorB)
            {
                float valueVariance = 1.0f - random.NextFloat() * 2.0f;
                float next = nextKeyFrame.Color.B;
                particle->DeltaColorB = (next + nextKeyFrame.ColorVariance.B * valueVariance - particle->ColorB) * invLifeTime;
            }
            else
                particle->DeltaColorB = 0.0f;

            if ((keyFrameFlags & ParticlesFlags.ColorA) == ParticlesFlags.ColorA)
            {
                float valueVariance = 1.0f - random.NextFloat() * 2.0f;
                float next = nextKeyFrame.Color.A;
                particle->DeltaColorA = (next + nextKeyFrame.ColorVariance.A * valueVariance - particle->ColorA) * invLifeTime;
            }
            else
                particle->DeltaColorA = 0.0f;

            if ((keyFrameFlags & ParticlesFlags.SizeX) == ParticlesFlags.SizeX)
            {
                float valueVariance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * valueVariance - particle->SizeX) * invLifeTime;
            }
            else
                particle->DeltaSizeX = 0.0f;

            {
                // The frame draw happens whether or not Frame is flagged; without the flag
                // FrameSpeed is re-rolled from the emitter instead of aimed at a frame.
                float valueVariance = 1.0f - random.NextFloat() * 2.0f;
                if ((keyFrameFlags & ParticlesFlags.Frame) == ParticlesFlags.Frame)
                    particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * valueVariance - particle->Frame) * invLifeTime;
                else
                    particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * valueVariance;
            }

            return true;
        }
    }
}
