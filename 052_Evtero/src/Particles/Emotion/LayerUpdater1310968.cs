/*
 * Advances one layer's particles every frame and emits new ones. Each particle moves its SizeX and
 * Rotate toward keyframe targets while radial, tangential and scaled gravity acceleration change
 * its velocity. Update first ages each live particle: ProcessLifeTime reports whether the current
 * keyframe segment still runs, StepParticle integrates the particle, and NextKeyFrame either opens
 * the next segment or ends the particle, whose slot the last live particle then fills. Update then
 * spends each emitter context's stored time on new particles. The shared state is the Layer's
 * ParticlesData bytes, read as Particle1310792 records, ParticlesCount, and each EmitterContext's
 * ElapsedTime and EmitCount.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1310968 : LayerUpdater
    {
        /// <summary>
        /// The byte size of one Particle1310792; Update reads ParticlesData as a packed array of
        /// these records.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle1310792);
            }
        }

        /// <summary>
        /// Prepares a new particle in the given slot. Here delta is a frame fraction that puts
        /// EmitPosition on the line from Position toward PrevPosition: 0 at the current place, 1 at
        /// the previous one. Only starting values are set, so NextKeyFrame must run next to give
        /// SizeX and Rotate their rates.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle1310792* particle, float delta)
        {
            var rand = new Vector2D();
            Vector2D pos;
            ref var emitter = ref layer.Emitter;

            // A 1 - 2v factor maps a NextFloat value v to a signed weight, with v of 0, 0.5 and 1
            // giving +1, 0 and -1 of the variance.
            var lifetime = 1f - random.NextFloat() * 2f;
            particle->LifeTime = (emitter.LifeTime + emitter.LifeTimeVariance * lifetime);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var direction);
            Vector2D.Multiply(in direction, delta, out direction);
            Vector2D.Add(in emitterContext.Position, in direction, out particle->EmitPosition);

            // The shape's local offset is jittered by PositionVariance, shifted by EmitterPosition
            // minus origin, and mapped by the 2x2 transform as X = A*x + B*y and Y = C*x + D*y,
            // with no translation.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out pos);
            rand.X = random.NextFloat();
            pos.X += (rand.X * 2f - 1f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;
            rand.Y = random.NextFloat();
            pos.Y += (rand.Y * 2f - 1f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            lifetime = 1f - random.NextFloat() * 2f;
            // Velocity is the cosine and sine of Angle plus variance (degrees converted to
            // radians), transformed and then scaled by the sampled speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * lifetime), out var x, out var y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;
            lifetime = 1f - random.NextFloat() * 2f;
            var speed = emitter.Speed + emitter.SpeedVariance * lifetime;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            // The radial and tangential strengths are drawn once per particle here. StepParticle
            // reuses them for the particle's whole life, and keyframes do not change them.
            lifetime = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * lifetime;

            lifetime = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * lifetime;

            lifetime = 1f - random.NextFloat() * 2f;
            // Starting SizeX and Rotate come from keyframe 0 with variance, which requires at
            // least one keyframe.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * lifetime;

            lifetime = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * lifetime;
        }

        /// <summary>
        /// frameTime is in milliseconds, so 10 ms becomes delta 0.01 s and invdt 100.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var delta = frameTime * 0.001f;
            var invdt = 1f / delta;

            layer.ElapsedTime += delta;

            // update particles
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                // The pointer is usable only inside the fixed block, which keeps ParticlesData
                // pinned while slots are read and swapped.
                var particlesData = (Particle1310792*)pParticlesData;

                // One context on the stack per frame. It gets the scaled gravity before any live
                // or new particle is stepped.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                // When a segment ends, i is stepped back so the slot runs again. After a removal,
                // the slot holds the former last particle, which still needs aging. After a
                // keyframe change, the subtracted delta is added back, so the particle is not aged
                // twice but is re-tested and can cross several keyframes in one frame.
                for (var i = 0; i < layer.ParticlesCount; i++)
                {                    
                    if (ProcessLifeTime(&particlesData[i], layer.KeyFrames, delta))
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, &particlesData[i], delta);
                    }
                    else
                    {                        
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesData[i]))
                        {
                            // The last live particle is moved into the freed slot, so order is not
                            // kept. If i was the last slot, the loop ends.
                            layer.ParticlesCount--;
                            particlesData[i] = particlesData[layer.ParticlesCount];
                        }
                        else
                        {
                            particlesData[i].ElapsedTime -= delta;
                        }

                        i--;
                    }
                }

                // update emitters    
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var contexts = layer.EmitterContexts;

                // Clamped to Capacity, so emission never pushes ParticlesCount past the layer's
                // room.
                var limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }

                ref var emitter = ref layer.EmitterEnvironment;
                // EmissionRate is the seconds between particles, since EmitCount stores seconds; a
                // rate of zero or less stops emission.
                var emissionRate = emitter.EmissionRate;

                if (emissionRate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref contexts[i];
                        var elapsedTime = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Duration -1 means no end. The window check uses fractions of the
                        // context's LifeTime: 0.5 and 1 of 2 s allow emission from 1 s to 2 s. A
                        // skipped context keeps its EmitCount, so no burst builds up.
                        if (emitter.Duration == -1f || elapsedTime <= emitter.Duration)
                        {
                            if (emitter.StartEmitTimePercent != 0f || emitter.EndEmitTimePercent != 1f)
                            {
                                var start = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                                var end = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                                {
                                    continue;
                                }
                            }

                            // Trace with EmitCount 0.008, delta 0.01 and rate 0.005: the total of
                            // 0.018 yields particles aged 0.013, 0.008 and 0.003 s, and 0.003 is
                            // stored. Each leftover is the particle's age, and times invdt it is
                            // the frame fraction for EmitPosition.
                            var emitCount = emitterContext.EmitCount + delta;
                            while (emitCount >= emissionRate && layer.ParticlesCount < limit)
                            {
                                emitCount -= emissionRate;

                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlesData[layer.ParticlesCount], emitCount * invdt);
                                // Sets the rates toward keyframe 1 without checking the result. If
                                // the leftover age already passes that keyframe, the loop below
                                // moves the particle on.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesData[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particlesData[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesData[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particlesData[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that ends here is not counted, so its slot is reused
                                // by the next emission.
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, context, &particlesData[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // A full interval or more remains only when the particle limit ended
                            // the loop. The modulo keeps just the fraction, so 0.012 with rate
                            // 0.005 becomes 0.002.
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
        /// Adds time and returns true while ElapsedTime is below StartTimePercent times LifeTime of
        /// keyframe KeyFrameIndex, the one NextKeyFrame last aimed at. For example, 0.25 of 4 s
        /// gives a limit of 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1310792* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity by the layer scale once per frame, so every StepParticle adds the same
        /// value.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Applies the SizeX and Rotate rates, sums the acceleration, updates velocity first and
        /// then moves Position with the new velocity. RenderPosition is rebuilt from EmitPosition.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1310792* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D tangent = Vector2D.Zero;
            // Radial acceleration points along Position, away from the emit point, and tangential
            // acceleration points along the perpendicular (normal.Y, -normal.X). Position (0,2)
            // gives normal (0,1) and perpendicular (1,0). At the emit point no direction exists,
            // so only gravity acts.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D.Normalize(in particle->Position, out var normal);
                Vector2D norm = new Vector2D(normal.Y, -normal.X);

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;
                norm.X *= particle->TangentialAccel;
                norm.Y *= particle->TangentialAccel;

                tangent.X = normal.X + norm.X;
                tangent.Y = normal.Y + norm.Y;
            }
            tangent.X += context->Gravity.X;
            tangent.Y += context->Gravity.Y;

            particle->Direction.X += tangent.X * timeInSeconds;
            particle->Direction.Y += tangent.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Opens the segment toward the next keyframe. The flags of the keyframe being left decide
        /// which values change, and each rate is the gap to the target divided by the time until
        /// that keyframe starts. For example, SizeX from 8 to 4 with 2 s left gives -2 per second.
        /// Returns false only when the particle ends.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1310792* particle)
        {
            var lifetime = 0f;

            // The final keyframe ends the particle unless Loopback resets it to keyframe 0 and
            // zero elapsed time. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref var current = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = current.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var next = ref keyframes[particle->KeyFrameIndex];
            var invdt = 1f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                lifetime = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * lifetime - particle->SizeX) * invdt;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                lifetime = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (next.Rotate + next.RotateVariance * lifetime - particle->Rotate) * invdt;
            }
            else
            {
                // With the flag clear, Rotate holds steady until the next keyframe.
                particle->DeltaRotate = 0f;
            }
            return true;
        }
    }
}
