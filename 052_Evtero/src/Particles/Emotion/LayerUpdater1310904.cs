/*
 * Advances one layer's particles every frame and emits new ones. Each particle moves its SizeX and
 * Rotate toward keyframe targets while scaled gravity pulls its velocity. Update first ages each
 * live particle: ProcessLifeTime tells whether the current keyframe segment still runs,
 * StepParticle moves the particle, and NextKeyFrame either sets up the next segment or ends the
 * particle, whose slot the last particle then takes. Update then converts each emitter context's
 * stored time into new particles. The shared state is the Layer's ParticlesData bytes, read as
 * Particle1310728 records, its ParticlesCount, and the ElapsedTime and EmitCount of each
 * EmitterContext.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1310904 : LayerUpdater
    {
        /// <summary>
        /// The size in bytes of one Particle1310728 record; Update treats ParticlesData as a packed
        /// array of these.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle1310728);
            }
        }

        /// <summary>
        /// Fills a new slot. Here delta is a frame fraction: EmitPosition lies that far from
        /// Position toward PrevPosition, so 0.5 places it halfway along the emitter's move this
        /// frame. NextKeyFrame must follow to set the SizeX and Rotate rates, because only starting
        /// values are set here.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle1310728* particle, float delta)
        {
            var rand = new Vector2D();
            Vector2D pos;
            ref var emitter = ref layer.Emitter;

            // Every 1 - 2v factor turns a NextFloat value v into a signed weight, with v of 0, 0.5
            // and 1 giving +1, 0 and -1 of the matching variance.
            var lifetime = 1f - random.NextFloat() * 2f;
            particle->LifeTime = (emitter.LifeTime + emitter.LifeTimeVariance * lifetime);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var direction);
            Vector2D.Multiply(in direction, delta, out direction);
            Vector2D.Add(in emitterContext.Position, in direction, out particle->EmitPosition);

            // The emitter shape's local offset is jittered by PositionVariance and shifted by
            // EmitterPosition minus origin, then mapped by the 2x2 transform as X = A*x + B*y and
            // Y = C*x + D*y. The transform has no translation; EmitPosition carries the location.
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
            // radians), transformed like the offset and then multiplied by the sampled speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * lifetime), out var x, out var y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;
            lifetime = 1f - random.NextFloat() * 2f;
            var speed = emitter.Speed + emitter.SpeedVariance * lifetime;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            lifetime = 1f - random.NextFloat() * 2f;
            // Starting SizeX and Rotate come from keyframe 0 with variance, which requires at
            // least one keyframe.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * lifetime;

            lifetime = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * lifetime;
        }

        /// <summary>
        /// frameTime is in milliseconds, so 20 ms gives delta 0.02 s and invdt 50.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var delta = frameTime * 0.001f;
            var invdt = 1f / delta;

            layer.ElapsedTime += delta;

            // update particles
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                // The pointer is valid only inside the fixed block that pins ParticlesData.
                var particlesData = (Particle1310728*)pParticlesData;

                // A single stack context per frame. It gets its scaled gravity before any
                // particle, live or new, is stepped.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                // When a segment ends, i is stepped back so the slot is processed again. A removed
                // particle's slot now holds the former last particle. An advanced particle gets
                // back the delta subtracted from it, so it is not aged twice, is then tested
                // against its new keyframe, and may cross several keyframes in one frame.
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
                            // The last live particle fills the freed slot, so order changes. When
                            // i is itself the last slot, the loop ends.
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

                // Capped at Capacity, so emission never writes a slot at or beyond the layer's
                // capacity.
                var limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }

                ref var emitter = ref layer.EmitterEnvironment;
                // EmissionRate is the seconds between particles, because EmitCount stores seconds;
                // zero or less turns emission off.
                var emissionRate = emitter.EmissionRate;

                if (emissionRate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref contexts[i];
                        var elapsedTime = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Duration -1 means no end. The window below is given as fractions of the
                        // context's LifeTime: 0.2 and 0.8 of 5 s allow emission from 1 s to 4 s.
                        // Skipped contexts keep their EmitCount, so no burst builds up.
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

                            // Example: EmitCount 0.004, delta 0.02 and rate 0.01 give 0.024, which
                            // yields particles aged 0.014 s and 0.004 s and stores 0.004. Each
                            // leftover is the particle's age, and times invdt it is the frame
                            // fraction for EmitPosition.
                            var emitCount = emitterContext.EmitCount + delta;
                            while (emitCount >= emissionRate && layer.ParticlesCount < limit)
                            {
                                emitCount -= emissionRate;

                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlesData[layer.ParticlesCount], emitCount * invdt);
                                // Sets the rates toward keyframe 1 and ignores the result. The
                                // loop below moves the particle on further if its leftover age
                                // already passes that keyframe.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesData[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particlesData[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesData[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particlesData[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that ends here leaves ParticlesCount as it was, so
                                // the next emission overwrites it.
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, context, &particlesData[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached only when the particle limit stopped the loop with a full
                            // interval or more left. The modulo keeps just the fraction, so 0.027
                            // with rate 0.01 becomes 0.007.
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
        /// Adds time and returns true while ElapsedTime is below the start of keyframe
        /// KeyFrameIndex, StartTimePercent times LifeTime. A time of 0 only repeats the test.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1310728* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity by the layer scale once per frame, so each StepParticle adds the same
        /// scaled value.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Advances SizeX and Rotate by their rates, adds gravity to the velocity, then moves
        /// Position with the updated velocity and rebuilds RenderPosition from EmitPosition. With
        /// gravity (0,-10) and a step of 0.1 s, velocity drops by 1 in Y before the move.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1310728* particle, float timeInSeconds)
        {
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            Vector2D tangent = Vector2D.Zero;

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
        /// Starts the segment toward the next keyframe. The flags of the keyframe being left choose
        /// which values change, and each rate divides the gap to the target by the time left until
        /// that keyframe starts. For example, Rotate from 0 to 90 with 0.5 s left gives 180 per
        /// second. Returns false only when the particle ends.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1310728* particle)
        {
            var lifetime = 0f;

            // Reaching the last keyframe ends the particle unless Loopback restarts it at keyframe
            // 0 with its clock reset. A particle with no lifetime ends even with Loopback.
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
                // A clear flag holds SizeX fixed until the next keyframe.
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                lifetime = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (next.Rotate + next.RotateVariance * lifetime - particle->Rotate) * invdt;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }
            return true;
        }
    }
}
