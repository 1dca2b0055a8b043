/*
 * Updates and spawns the particles of one layer whose record also carries RGBA color and a launch
 * speed, besides position, direction, one size axis and an animation frame. Each frame, Update
 * first ages the live particles. ProcessLifeTime checks the current keyframe deadline,
 * StepParticle integrates the interpolated properties and gravity, and NextKeyFrame either retires
 * a particle or sets rates toward the next keyframe. Emitter contexts then write new records right
 * after the live ones, each placed and aged by how far into the frame it was due. Every random
 * value comes from the shared XorshiftRandom in a fixed order of draws.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5488824 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle5488648. The pinned ParticlesData is read in steps of this
        /// size, so it has to agree with the record type cast in Update.
        /// </summary>
        public unsafe override int ParticleSize { get { return sizeof(Particle5488648); } }

        /// <summary>
        /// Builds a new particle; delta is the share of the frame since it was due. Each property
        /// is base + variance × t with t = 1 − 2·NextFloat, drawn in order, so inserting or moving
        /// a draw changes what every later property receives.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488648* particle, float delta)
        {
            Vector2D position;
            ref Emitter emitter = ref layer.Emitter;
            float t = 1.0f - random.NextFloat() * 2.0f;
            // LifeTime 1 with variance 0.25 yields 0.75 to 1.25 s. A result at or below zero keeps
            // the particle from looping in NextKeyFrame.
            particle->LifeTime = (emitter.LifeTime) + (emitter.LifeTimeVariance) * t;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D positionDelta = default;
            // EmitPosition = Position + (PrevPosition − Position) × delta; delta 0.5 puts the
            // particle halfway between the two.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out positionDelta);
            Vector2D.Multiply(in positionDelta, delta, out positionDelta);
            Vector2D.Add(in emitterContext.Position, in positionDelta, out particle->EmitPosition);

            // The local offset gets ±PositionVariance jitter and the EmitterPosition − origin
            // shift, then only the linear part of the matrix; translation lives in EmitPosition.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            position.X += ((random.NextFloat()) * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            position.Y += ((random.NextFloat()) * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            t = 1.0f - random.NextFloat() * 2.0f;
            // The launch angle is in degrees. It becomes a unit vector and passes through the same
            // matrix as the offset.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * t), out var x, out var y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;
            
            t = 1.0f - random.NextFloat() * 2.0f;
            // The transformed direction is scaled by a random speed, so Direction becomes a
            // velocity. With an identity matrix, Speed 100 with variance 20 gives 80 to 120 units
            // per second.
            float speed = (emitter.Speed) + (emitter.SpeedVariance) * t;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            
            t = 1.0f - random.NextFloat() * 2.0f;
            // Each color channel starts at keyframe 0's value with its own variance and its own
            // draw, so channels vary independently. For example, R 0.5 with variance 0.1 starts
            // between 0.4 and 0.6.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            // Size and frame also start from keyframe 0; the NextKeyFrame call that follows
            // InitParticle sets the rates that carry them onward.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance) * t;

            t = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = (emitter.FrameSpeed) + (emitter.FrameSpeedVariance) * t;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds. ft = 1 / seconds converts a leftover within the
            // frame into a fraction of it; 0.008 s of a 0.016 s frame is 0.5.
            float timeInSeconds = frameTime * 0.001f;
            float ft = 1 / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            // Pinned so the bytes can be read as records. Live records occupy indexes below
            // ParticlesCount.
            fixed (byte* ptr = layer.ParticlesData)
            {
                Particle5488648* particles = (Particle5488648*)ptr;
                // Scaled gravity is computed once here and read by every StepParticle call this
                // frame, for old and new particles alike.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // A particle still before its keyframe start is integrated. One that has
                    // passed it either leaves the array or switches keyframe, and both cases rerun
                    // this index through --i.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The last live particle fills the gap and the count drops, so removal
                            // needs no shifting but reorders the array. The retry then updates the
                            // moved particle, which has not been processed yet this frame.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoing the add lets the retry apply the same frame time against the
                            // new keyframe. One frame can carry a particle across several
                            // keyframes while its elapsed time grows only once.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        --i;
                    }
                }
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var contexts = layer.EmitterContexts;
                // Spawning stops at ParticleLimit or the buffer capacity, whichever is lower.
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity) limit = layer.Capacity;
                ref EmitterEnvironment parameters = ref layer.EmitterEnvironment;
                // EmissionRate is spent as an interval in seconds per particle; zero or less skips
                // emission for every context.
                float delta = parameters.EmissionRate;
                if (delta > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext context = ref contexts[i];
                        float et = context.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (et < 0) continue;
                        // A Duration of −1 leaves emission open-ended.
                        if (parameters.Duration != -1.0f && et > parameters.Duration) continue;
                        // The window test on the context lifetime is skipped for the default 0 to
                        // 1. With 0.1 and 0.5 on a 2-second context, only 0.2 to 1.0 s emit.
                        if (parameters.StartEmitTimePercent != 0.0f || parameters.EndEmitTimePercent != 1.0f)
                        {
                            float start = parameters.StartEmitTimePercent * context.LifeTime;
                            float end = parameters.EndEmitTimePercent * context.LifeTime;
                            if (context.ElapsedTime < start || context.ElapsedTime > end) continue;
                        }
                        // Time banked from earlier frames plus this one. Example: interval 0.01,
                        // bank 0.005, frame 0.016 gives 0.021. That spawns two particles with
                        // leftovers 0.011 and 0.001, and 0.001 is banked.
                        float emitCount = context.EmitCount + timeInSeconds;
                        while (emitCount >= delta && layer.ParticlesCount < limit)
                        {
                            emitCount -= delta;
                            InitParticle(random, layer, ref context, in origin, in transform, &particles[layer.ParticlesCount], emitCount * ft);
                            // Moves from keyframe 0 to keyframe 1 and sets the first rates; the
                            // return value is ignored.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Integrated over its leftover time, so the particle has already
                                // moved as far as one born that long ago would have.
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        // This happens only when the limit ended the loop. The modulo throws away
                        // whole intervals that could not spawn, so a full layer does not release a
                        // burst later.
                        if (emitCount >= delta) emitCount %= delta;
                        context.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and tells whether it is still before its current keyframe, which
        /// starts at StartTimePercent × LifeTime; with LifeTime 4 and 0.25, that is 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488648* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity is multiplied by the layer scale; nothing else from the environment goes
            // into the context.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        }

        /// <summary>
        /// Applies the per-second rates from NextKeyFrame to four color channels and size, then
        /// advances the frame, then adds gravity to Direction before Direction moves Position, so
        /// the updated velocity is what moves the particle this step.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488648* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D force = Vector2D.Zero;
            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488648* particle)
        {
            // At the last keyframe the particle dies unless Loopback is set and it has a lifetime,
            // in which case it restarts at keyframe 0 with its elapsed time reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1) 
            {
                // A single keyframe would index past the array after the reset. A lifetime of zero
                // or less would give keyframe starts no later than zero for non-negative percents,
                // and Update's retry would cycle forever.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 previousKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left, not the one being entered, pick which
            // properties interpolate; an unflagged channel gets a zero rate and keeps its value.
            ParticlesFlags flags = previousKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the time left until the next keyframe start. Example: LifeTime 1, next
            // start 0.6, elapsed 0.1, so diff = 2. ColorA 1 heading to 0 then gets −2 per second
            // and reaches 0 at 0.6 s.
            float diff = 1.0f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float t;
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                t = (1.0f - random.NextFloat() * 2.0f);
                float colorR = keyFrame.Color.R;
                particle->DeltaColorR = (colorR + (keyFrame.ColorVariance.R) * t - particle->ColorR) * diff;
            }
            else particle->DeltaColorR = 0.0f;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                t = (1.0f - random.NextFloat() * 2.0f);
                float colorG = keyFrame.Color.G;
                particle->DeltaColorG = (colorG + (keyFrame.ColorVariance.G) * t - particle->ColorG) * diff;
            }
            else particle->DeltaColorG = 0.0f;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                t = (1.0f - random.NextFloat() * 2.0f);
                float colorB = keyFrame.Color.B;
                particle->DeltaColorB = (colorB + (keyFrame.ColorVariance.B) * t - particle->ColorB) * diff;
            }
            else particle->DeltaColorB = 0.0f;

            if ((flags & ParticlesFlags.ColorA) != 0) 
            {
                t = (1.0f - random.NextFloat() * 2.0f);
                float colorA = keyFrame.Color.A;
                particle->DeltaColorA = (colorA + (keyFrame.ColorVariance.A) * t - particle->ColorA) * diff;
            } 
            else particle->DeltaColorA = 0.0f;

            if ((flags & ParticlesFlags.SizeX) != 0) 
            {
                t = (1.0f - random.NextFloat() * 2.0f);
                particle->DeltaSizeX = (keyFrame.Size.X + (keyFrame.SizeVariance.X) * t - particle->SizeX) * diff;
            }
            else particle->DeltaSizeX = 0.0f;

            // t is drawn in either branch. When Frame is not flagged, it gets a fresh emitter
            // FrameSpeed instead of a zero rate, so the animation keeps running.
            t = (1.0f - random.NextFloat() * 2.0f);
            if ((flags & ParticlesFlags.Frame) != 0) 
            {
                particle->FrameSpeed = (keyFrame.Frame + (keyFrame.FrameVariance) * t - particle->Frame) * diff;
            }
            else particle->FrameSpeed = (emitter.FrameSpeed) + (emitter.FrameSpeedVariance) * t;
            return true;
        }
    }
}
