/*
 * Advances one layer's particles every frame and emits new ones. Each particle moves its ColorA
 * and SizeX toward keyframe targets, and radial and tangential acceleration bend its path. Update
 * first ages each live particle: ProcessLifeTime adds time and reports whether the current
 * keyframe segment still runs, StepParticle integrates the particle, and NextKeyFrame either
 * starts the next segment or ends the particle, whose slot the last particle then fills. Update
 * then walks the layer's emitter contexts and turns their stored time into new particles through
 * InitParticle and NextKeyFrame. All state lives in the Layer: the ParticlesData bytes read as
 * Particle1179720 records, ParticlesCount, and each EmitterContext's ElapsedTime and EmitCount.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1179768 : LayerUpdater
    {
        /// <summary>
        /// The byte size of one Particle1179720 record; Update reads ParticlesData as a packed
        /// array of records of this size.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle1179720);
            }
        }

        /// <summary>
        /// Seeds a new particle in the given slot. Here delta is a fraction of the frame, not
        /// seconds: EmitPosition is Position moved delta of the way toward PrevPosition, so 0 puts
        /// it at the emitter's current place and 1 at its previous one. KeyFrameIndex and
        /// ElapsedTime start at 0, so NextKeyFrame must run afterwards to set the ColorA and SizeX
        /// rates.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle1179720* particle, float delta)
        {
            var rand = new Vector2D();
            Vector2D pos;
            ref var emitter = ref layer.Emitter;

            // Each 1 - 2v factor maps a NextFloat value v to a signed weight, with v of 0, 0.5 and
            // 1 giving +1, 0 and -1, so each base value is moved up or down by a share of its
            // variance.
            var lifetime = 1f - random.NextFloat() * 2f;
            particle->LifeTime = (emitter.LifeTime + emitter.LifeTimeVariance * lifetime);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out var direction);
            Vector2D.Multiply(in direction, delta, out direction);
            Vector2D.Add(in emitterContext.Position, in direction, out particle->EmitPosition);

            // The emitter shape supplies a local offset. The code jitters it by PositionVariance
            // on each axis and shifts it by EmitterPosition minus origin before the transform is
            // applied.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out pos);
            rand.X = random.NextFloat();
            pos.X += (rand.X * 2f - 1f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;
            rand.Y = random.NextFloat();
            pos.Y += (rand.Y * 2f - 1f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;
            // The 2x2 transform gives X = A*x + B*y and Y = C*x + D*y. For example, A=D=0, B=-1,
            // C=1 turns (1,0) into (0,1). It has no translation, so EmitPosition carries the
            // emitter's location.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

            // RenderPosition is EmitPosition plus Position, and StepParticle rebuilds it the same
            // way after each move.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            lifetime = 1f - random.NextFloat() * 2f;
            // Direction holds the velocity: the cosine and sine of Angle plus its variance
            // (converted from degrees), passed through the same transform and then scaled by the
            // sampled speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * lifetime), out var x, out var y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;
            lifetime = 1f - random.NextFloat() * 2f;
            var speed = emitter.Speed + emitter.SpeedVariance * lifetime;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            lifetime = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * lifetime;

            lifetime = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * lifetime;

            lifetime = 1f - random.NextFloat() * 2f;
            // Starting values come from keyframe 0 plus its variance, so KeyFrames must have at
            // least one entry. Later keyframes are reached only through the rates that
            // NextKeyFrame computes.
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * lifetime;

            lifetime = 1f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * lifetime; 
        }

        /// <summary>
        /// frameTime is in milliseconds. 16 ms becomes delta 0.016 s and invdt 62.5, and invdt
        /// turns leftover emission seconds into the frame fraction that InitParticle expects.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var delta = frameTime * 0.001f;
            var invdt = 1f / delta;

            layer.ElapsedTime += delta;

            // update particles
            fixed (byte* pParticlesData = layer.ParticlesData)
            {
                // The fixed block pins ParticlesData so this pointer stays valid while slots are
                // read, written and swapped.
                var particlesData = (Particle1179720*)pParticlesData;

                // One context on the stack per frame. TransformPhysicsParameters fills it before
                // any particle is stepped, and the emission pass below reuses it.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                // When a segment ends, i is stepped back so the same slot runs again. After a
                // removal, that slot holds the former last particle, which still needs aging.
                // After a keyframe change, the subtracted delta is added back by ProcessLifeTime,
                // so the particle is not aged twice but is tested against the new keyframe and can
                // pass several keyframes in one frame.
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
                            // Removal moves the last live particle into this slot, so particle
                            // order is not kept. If i was the last slot, it copies onto itself and
                            // the loop ends because i reaches the new count.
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

                // ParticleLimit is clamped to Capacity, so emission never raises ParticlesCount
                // past the layer's capacity.
                var limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }

                ref var emitter = ref layer.EmitterEnvironment;
                // EmitCount stores seconds and each particle subtracts EmissionRate, so the rate
                // is the interval in seconds between particles. A rate of zero or less turns
                // emission off.
                var emissionRate = emitter.EmissionRate;

                if (emissionRate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref contexts[i];
                        var elapsedTime = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Duration -1 means the context emits without end. Otherwise it stops once
                        // its ElapsedTime passes Duration. On each skip path EmitCount is left
                        // unchanged, so time outside the window does not build up a burst.
                        if (emitter.Duration == -1f || elapsedTime <= emitter.Duration)
                        {
                            // The window check is skipped when the window is the full 0 to 1
                            // range. Otherwise start and end are fractions of this context's
                            // LifeTime: 0.25 and 0.5 of 4 s allow emission from 1 s to 2 s.
                            if (emitter.StartEmitTimePercent != 0f || emitter.EndEmitTimePercent != 1f)
                            {
                                var start = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                                var end = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                                {
                                    continue;
                                }
                            }

                            // Trace with EmitCount 0.01, delta 0.016 and rate 0.01. The total of
                            // 0.026 yields a particle with 0.016 s left, then one with 0.006 s
                            // left, and 0.006 is stored. Each leftover is how long ago that
                            // particle was due, so it serves as the particle's age and, times
                            // invdt, as its frame fraction.
                            var emitCount = emitterContext.EmitCount + delta;
                            while (emitCount >= emissionRate && layer.ParticlesCount < limit)
                            {
                                emitCount -= emissionRate;

                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particlesData[layer.ParticlesCount], emitCount * invdt);
                                // Sets the rates toward keyframe 1. Its result is not checked
                                // here; the loop below handles a leftover age that already passes
                                // that keyframe.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesData[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particlesData[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlesData[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particlesData[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that ends here does not raise ParticlesCount, so the
                                // next emission reuses the same slot.
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, context, &particlesData[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // A full interval or more can be left only when the limit stopped the
                            // loop. The modulo drops that backlog, so 0.035 with rate 0.01 becomes
                            // 0.005 and a full layer does not emit a burst later.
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
        /// Adds time and reports whether the particle is still before the start of keyframe
        /// KeyFrameIndex, the one NextKeyFrame last aimed it at. The limit is StartTimePercent
        /// times LifeTime, so 0.5 of 2 s is 1 s. A time of 0 only re-tests.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1179720* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// The body is empty, so for this particle type the context carries only ElapsedTime.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Applies the current rates and then takes one step: velocity changes first, and the
        /// updated velocity moves Position. RenderSizeX copies SizeX after the change.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1179720* particle, float timeInSeconds)
        {
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D tangent = Vector2D.Zero;

            // Radial acceleration points along Position, away from the emit point, and tangential
            // acceleration points along the perpendicular (normal.Y, -normal.X). Position (3,4)
            // gives normal (0.6,0.8) and perpendicular (0.8,-0.6). At the emit point no direction
            // exists, so both are skipped.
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

            particle->Direction.X += tangent.X * timeInSeconds;
            particle->Direction.Y += tangent.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Aims the particle at the next keyframe. Flags come from the keyframe being left. Each
        /// rate is the gap to the next keyframe's value (with fresh variance) divided by the time
        /// left, so the value lands on target when the segment ends: SizeX from 10 to 20 with 0.8 s
        /// left gives 12.5 per second. Returns false only when the particle ends.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1179720* particle)
        {
            var lifetime = 0f;

            // The last keyframe ends the particle unless Loopback sends it back to keyframe 0 with
            // its clock reset. A particle with no lifetime ends even with Loopback.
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

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                lifetime = 1f - random.NextFloat() * 2f;
                var color = next.Color.A;
                particle->DeltaColorA = (color + next.ColorVariance.A * lifetime - particle->ColorA) * invdt;
            }
            else
            {
                // With the flag clear, ColorA stays fixed for the whole segment.
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                lifetime = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * lifetime - particle->SizeX) * invdt;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }
            return true;
        }
    }
}
