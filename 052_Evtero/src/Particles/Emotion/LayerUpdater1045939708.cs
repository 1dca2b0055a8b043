/*
 * Advances one layer of Particle5750856 particles, which carry a rotation as well as color, size
 * and frame, and emits new ones on each call to Update. Update first ages live particles through
 * ProcessLifeTime and StepParticle, lets NextKeyFrame retarget the per-second deltas when a key
 * frame is reached, and swap-removes particles that have no key frame left. It then emits each
 * emitter context's pending initial burst and, for a positive emission rate, timed particles
 * spread over the frame via InitParticle and NextKeyFrame. The layer's particle limit, clamped to
 * its capacity, caps both kinds of emission.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Helpers work on particles through pointers into the pinned buffer and change them in place.
    /// </summary>
    public class LayerUpdater1045939708 : LayerUpdater
    {
        /// <summary>
        /// Size of the struct Update reads layer.ParticlesData as; the buffer needs room for
        /// Capacity such particles for the indexed writes in Update to stay inside it.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get => sizeof(Particles.Emotion.Particle5750856);
        }

        /// <summary>
        /// Sets up a newborn particle from the emitter, key frame 0 and the emitting context; delta
        /// 0 places it at the context's Position and 1 at PrevPosition. Every caller runs
        /// NextKeyFrame next, since the per-second deltas, DeltaRotate included, are not set here.
        /// </summary>
        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particles.Emotion.Particle5750856* particle,
            float delta)
        {
            // position only holds the two jitter draws for a moment.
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

            // The transform's rows are (A, B) and (C, D); Position is the offset from EmitPosition
            // and RenderPosition their sum.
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

            // The context's Direction, weighted by SpeedInheritance, is added untransformed after
            // speed scaling.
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

            // SizeInheritance mixes the size the same way; RenderSizeX copies it because
            // initial-burst particles are not stepped on their first tick.
            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * valueVariance;
            particle->RenderSizeX = particle->SizeX;

            // Rotate starts from key frame 0 with variance and does not inherit from the context.
            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * valueVariance;

            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * valueVariance;

            // This roll is replaced right after by NextKeyFrame.
            valueVariance = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * valueVariance;
        }

        /// <summary>
        /// frameTime is in milliseconds: 20 becomes elapsed 0.02 s and invElapsed 50. Existing
        /// particles age before any emission, so particles born this call are stepped by their
        /// leftover time only.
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

            // Pinning lasts the whole tick because every helper writes through raw pointers into
            // the array.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particles.Emotion.Particle5750856*)particlesData;
                // One stack-allocated context carries the scaled gravity and wind for every
                // StepParticle call this tick.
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
                            //Remove particle from list
                            layer.ParticlesCount--;
                            // A particle with no key frame left is dropped by copying the last
                            // live particle into slot i, so order is not kept; in the last slot it
                            // copies onto itself.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Offsets the elapsed that ProcessLifeTime adds on the recheck, so the
                            // particle is tested against its new target without double aging;
                            // after a loopback this leaves ElapsedTime at 0.
                            particles[i].ElapsedTime -= elapsed;
                        }
                        // Slot i is checked again, holding either the swapped-in particle or this
                        // one with its new target, so several key frames can pass in one tick.
                        i--;
                    }
                }

                //STEP EMIT NEW PARTICLES INIT EMITTERS
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitters = layer.EmitterContexts;
                // A negative ParticleLimit becomes a huge uint here and is then clamped to
                // Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                //Initialization emitters emit initial particles
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitters[i];
                    // Burst particles beyond the limit stay counted in EmitParticleCount for later
                    // ticks.
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        //Emit initial particle
                        InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        // Needs two or more key frames for index 1 to exist.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                //STEP EMITTERS
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate is the time between emissions in seconds.
                float emitRate = environment.EmissionRate;

                // With a rate of zero or less only initial bursts spawn particles.
                if (emitRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitters[i];

                        //Duration update and test
                        var emitterElapsedTime = emitter.ElapsedTime += elapsed;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0) continue;
                        // Duration -1 leaves emission unbounded; otherwise it stops once the
                        // context's ElapsedTime passes Duration.
                        if (environment.Duration == -1.0f || emitterElapsedTime <= environment.Duration)
                        {
                            //Test emit time
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                            {
                                // With LifeTime 10, StartEmitTimePercent 0.1 and
                                // EndEmitTimePercent 0.3, emission happens only while ElapsedTime
                                // is from 1 to 3 s.
                                float startEmitTime = environment.StartEmitTimePercent * emitter.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitter.LifeTime;

                                if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // Worked case: EmitCount 0.004, elapsed 0.02 and emitRate 0.01 give
                            // 0.024; particles emit at leftovers 0.014 and 0.004, and 0.004 is
                            // kept.
                            float emitCount = emitter.EmitCount + elapsed;
                            // After the subtraction emitCount is the particle's age at frame end;
                            // times invElapsed it is the spawn fraction, 0.014 * 50 = 0.7 in the
                            // case above.
                            while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                //Update delta for start emit
                                emitCount -= emitRate;

                                //Emit new particle
                                InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], emitCount * invElapsed);
                                // The catch-up step below needs the deltas toward key frame 1 in
                                // place.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                //Process life time and check key frame changes with delta
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                // Leftover time that overshoots the target key frame advances it
                                // with no further aging until a key frame holds the particle or
                                // none are left.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // Uncounted particles leave their slot free for the next
                                // InitParticle.
                                if (kept)
                                {
                                    //Step particle with delta
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emitCount);
                                    // Stepping by the leftover age catches a mid-frame birth up to
                                    // the frame's end.
                                    layer.ParticlesCount++;
                                }
                            }

                            //Next update delta
                            if (emitCount >= emitRate)
                                emitCount %= emitRate;
                            // Only a limit-stopped loop can leave a whole interval banked; the
                            // modulo drops whole intervals, e.g. 0.034 at rate 0.01 keeps 0.004.
                            emitter.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time, then returns true while ElapsedTime is below the target key frame's
        /// StartTimePercent * LifeTime; LifeTime 4 and StartTimePercent 0.25 keep it true until
        /// 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scaling once per tick lets all particles share the result through the context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Delta-driven properties, rotation included, advance first; velocity is then integrated
        /// before position, so position moves with the updated velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            //Update key properties
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            // Rotate advances at DeltaRotate, which is zero when the segment's start key frame
            // lacks the Rotate flag.
            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            //Update frame property
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            Vector2D magneticForce, resistForce;

            //Update velocity with radial and tangential accel
            Vector2D radial = Vector2D.Zero, tangential = Vector2D.Zero;
            // A particle exactly at its emit point has no radial direction, so radial and
            // tangential pushes are skipped there.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out radial);
                // The tangential direction is the radial one rotated by -90 degrees.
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
        /// Retargets the particle to the next key frame and sets per-second deltas so flagged
        /// properties reach that key frame's value, plus variance, at its start time. At the last
        /// key frame it loops to key frame 0 with ElapsedTime 0 only when Loopback is set, there
        /// are two or more key frames and LifeTime is positive; otherwise it returns false and the
        /// caller removes the particle.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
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

            // UpdateFlags of the key frame being left decide which properties animate on the
            // coming segment; unflagged ones get a zero delta.
            ref KeyFrame2 lastKeyFrame = ref keyframes[particle->KeyFrameIndex];
            var keyFrameFlags = lastKeyFrame.UpdateFlags;

            //Change key frame
            particle->KeyFrameIndex += 1;

            //Update properties elapsed time
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Dividing by the time left to the target start gives per-second rates: SizeX 1 to 3
            // with LifeTime 4, StartTimePercent 0.5 and ElapsedTime 0 yields 1 per second.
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

            // Rotation is interpolated like the other channels: Rotate 0 to 90 over 2 s gives
            // DeltaRotate 45 per second.
            if ((keyFrameFlags & ParticlesFlags.Rotate) == ParticlesFlags.Rotate)
            {
                float valueVariance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * valueVariance - particle->Rotate) * invLifeTime;
            }
            else
                particle->DeltaRotate = 0.0f;

            {
                // This draw happens with or without the Frame flag; without it FrameSpeed is
                // re-rolled from the emitter rather than aimed at a frame.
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
