/*
 * Simulates one layer's particles for a frame. Update first ages each live particle against its
 * current keyframe segment and removes the ones whose keyframes run out. It then lets each emitter
 * context spawn new particles from the time it has built up. Particles are raw structs in the
 * layer's byte buffer, addressed by pointer, and only the first ParticlesCount slots are live.
 * InitParticle sets a fresh particle's lifetime, placement, velocity and starting green, blue,
 * alpha and width from keyframe 0. NextKeyFrame turns the gap to the next keyframe into per-second
 * rates, which StepParticle applies along with gravity.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1278136 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets layer.ParticlesData as an array of this struct and writes up to
        /// Capacity entries, so the buffer has to be sized from this value.
        /// </summary>
        public override int ParticleSize => sizeof(Particle1277960);

        /// <summary>
        /// delta is a fraction of the current frame: how long ago the particle was due, times the
        /// reciprocal of the frame length. It is used to slide the emit point back toward where the
        /// emitter was.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1277960* particle, float delta)
        {
            Vector2D variance;
            Vector2D position;

            ref Emitter emitter = ref layer.Emitter;

            // Each 1 - 2 * NextFloat draw gives a symmetric factor, from -1 to 1 when NextFloat
            // returns values from 0 to 1. Every base value is therefore spread by its variance
            // evenly on both sides.
            float nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * nextValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D temp = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta, which is where the
            // emitter was when the particle was due. For example, delta 0.25 places the particle a
            // quarter of the way back toward PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
            Vector2D.Multiply(in temp, delta, out temp);
            Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

            // The emitter function supplies a base offset. That offset then gets per-axis jitter
            // and the emitter's position relative to origin before the transform is applied.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            variance.X = random.NextFloat();
            position.X += (variance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            variance.Y = random.NextFloat();
            position.Y += (variance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform (A, B, C, D) is applied, both here and to the
            // direction below. EmitPosition is not transformed, Position stays relative to it, and
            // RenderPosition is always their sum.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            nextValue = 1.0f - random.NextFloat() * 2.0f;
            // The angle is in degrees and is converted to radians. The unit vector goes through
            // the same 2x2 transform and is then scaled by speed, so Direction holds velocity per
            // second.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * nextValue), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            nextValue = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * nextValue;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            nextValue = 1.0f - random.NextFloat() * 2.0f;
            // The starting green, blue, alpha and width are keyframe 0's values plus variance.
            // These are the values NextKeyFrame measures against the next keyframe's targets.
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * nextValue;
            nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * nextValue;
            nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * nextValue;
            nextValue = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * nextValue;
        }

        /// <summary>
        /// frameTime is in milliseconds. deltaTime is the reciprocal of the frame in seconds, so
        /// leftover seconds times deltaTime gives a fraction of the frame. A 16 ms frame gives
        /// 0.016 s and deltaTime 62.5.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float deltaTime = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning the byte array keeps every particle pointer valid for the whole update.
            fixed (byte* pointer = layer.ParticlesData)
            {
                var particles = (Particle1277960*)pointer;

                // A one-element context on the stack holds per-frame values, here the scaled
                // gravity, that StepParticle reads for every particle.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // While still inside the current keyframe segment, properties and motion are
                    // integrated over the full frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // This is a swap-remove: the last live particle is copied into slot i
                            // and the count shrinks. Live particles stay packed at the front, but
                            // their order is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The particle has entered a new segment. Taking the frame time back
                            // off means the repeat pass adds it only once and then steps the
                            // particle with the new rates.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Stepping i back makes the loop revisit slot i, which now holds either
                        // the swapped-in particle or the same particle in its next segment. If the
                        // removed particle was the last one, the revisit ends the loop.
                        i--;
                    }
                }

                // The emitter function is prepared once per frame, before any Emit call made from
                // InitParticle.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of ParticleLimit and Capacity. Because of the uint cast,
                // a negative ParticleLimit becomes a huge number and is then clamped to Capacity.
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // EmissionRate works as seconds between particles: time collects in EmitCount and
                // one particle spawns per full interval. A value of zero or less disables
                // emission.
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means emit for the context's whole life. Otherwise
                        // emission stops once elapsed time passes Duration.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // A start of 0 and an end of 1 cover the whole lifetime, so the check
                            // is skipped. Otherwise emission happens only between those fractions
                            // of the context's LifeTime, and skipped frames leave EmitCount
                            // untouched.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startRatio = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endRatio = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startRatio || emitterContext.ElapsedTime > endRatio)
                                {
                                    continue;
                                }
                            }

                            // For example, EmitCount 0.002, a 0.016 s frame and rate 0.005 give
                            // count 0.018. The loop spawns three particles with leftovers 0.013,
                            // 0.008 and 0.003 (delta 0.8125, 0.5 and 0.1875) and keeps 0.003 for
                            // the next frame.
                            float count = emitterContext.EmitCount + timeInSeconds;
                            while (count >= emissionRate && layer.ParticlesCount < limit)
                            {
                                count -= emissionRate;
                                // The leftover count is how long ago this particle was due. It
                                // serves both as the interpolation fraction (after deltaTime) and
                                // as the age given to ProcessLifeTime and StepParticle.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], count * deltaTime);
                                // This first call moves KeyFrameIndex from 0 to 1 and sets the
                                // rates for the segment that ends at keyframe 1's start time.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, count);
                                // If the leftover age already passes the segment end, keyframes
                                // are advanced with no extra time until one holds the particle or
                                // NextKeyFrame ends it. An ended particle is not counted, so the
                                // next spawn reuses its slot.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], count);
                                    layer.ParticlesCount++;
                                }
                            }
                            // This is reached only when the limit stopped spawning. The backlog is
                            // cut below one interval so a freed slot does not cause a burst; for
                            // example, 0.052 with rate 0.005 becomes 0.002.
                            if (count >= emissionRate)
                            {
                                count %= emissionRate;
                            }
                            emitterContext.EmitCount = count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's clock and reports whether it is still before keyframe
        /// KeyFrameIndex's start (StartTimePercent times LifeTime), which marks the end of its
        /// current segment.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1277960* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity is multiplied by the scale once per Update and stored in the context for all
        /// particles.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Applies the linear keyframe rates for the time slice and mirrors width into RenderSizeX.
        /// It then adds gravity to velocity before moving, so the position update uses the new
        /// velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1277960* particle, float timeInSeconds)
        {
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            Vector2D gravityAcceleration = Vector2D.Zero;
            gravityAcceleration.X += context->Gravity.X;
            gravityAcceleration.Y += context->Gravity.Y;


            particle->Direction.X += gravityAcceleration.X * timeInSeconds;
            particle->Direction.Y += gravityAcceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;


            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Sets up the next segment. The flags of the keyframe being left choose which properties
        /// change. Each rate is (target plus variance minus current value) divided by the time left
        /// until the next keyframe starts, so the value reaches its target exactly then.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1277960* particle)
        {
            // Reaching the last keyframe ends the particle unless the emitter loops and it has a
            // lifetime, in which case its clock and index restart at zero.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            KeyFrame2 keyframe = keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;
            float invTime;
            float next;
            float variance;

            KeyFrame2 nextKeyframe = keyframes[particle->KeyFrameIndex];
            // For example, a next keyframe at 0.5 of a 2 s lifetime starts at 1 s. With
            // ElapsedTime 0.2 the gap is 0.8 s and invTime is 1.25, so alpha going from 1.0 to 0.2
            // gets DeltaColorA of -1.0 per second.
            invTime = (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            invTime = 1.0f / invTime;

            // A property whose flag is off holds its value for the segment because its rate is set
            // to zero. Only set flags use a random draw, so the flags change the random sequence.
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                next = 1.0f - random.NextFloat() * 2.0f;
                variance = nextKeyframe.Color.G;
                particle->DeltaColorG = (variance + nextKeyframe.ColorVariance.G * next - particle->ColorG) * invTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                next = 1.0f - random.NextFloat() * 2.0f;
                variance = nextKeyframe.Color.B;
                particle->DeltaColorB = (variance + nextKeyframe.ColorVariance.B * next - particle->ColorB) * invTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                next = 1.0f - random.NextFloat() * 2.0f;
                variance = nextKeyframe.Color.A;
                particle->DeltaColorA = (variance + nextKeyframe.ColorVariance.A * next - particle->ColorA) * invTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                next = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * next - particle->SizeX) * invTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            return true;
        }
    }
}
