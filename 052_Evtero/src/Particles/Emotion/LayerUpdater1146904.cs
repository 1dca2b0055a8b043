/*
 * Ages, moves and spawns the particles of one layer each frame, animating green, blue and
 * horizontal size along the layer's keyframes. Update first ages each live particle and either
 * steps it to its next keyframe or removes it. It then has each emitter context emit particles at
 * fixed intervals into the same packed buffer. NextKeyFrame turns the gap to the following
 * keyframe into per-second deltas, ProcessLifeTime ages a particle against the keyframe boundary,
 * and StepParticle applies the deltas and the velocity.
 */
using Evtero.Utils;
using System.Runtime.InteropServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Sequential layout lets Update treat the layer's byte buffer as an array of this struct, and
    /// ParticleSize gives its sizeof, so the buffer stride follows any change to these fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = Particle.PackingRule)]
    public unsafe struct Particle1146888 : IParticle
    {
        public float LifeTime;
        /// <summary>
        /// Index of the keyframe the particle is heading to: 0 after InitParticle, and 1 after the
        /// first NextKeyFrame call.
        /// </summary>
        public int KeyFrameIndex;
        public float ElapsedTime;
        public Vector2D EmitPosition;
        public Vector2D Position;
        public Vector2D Direction;
        public Vector2D RenderPosition;
        public float ColorG;
        public float ColorB;
        /// <summary>
        /// Per-second rates from NextKeyFrame, chosen so green and blue arrive at the next
        /// keyframe's targets as it starts.
        /// </summary>
        public float DeltaColorG;
        public float DeltaColorB;
        public float SizeX;
        public float DeltaSizeX;
        public float RenderSizeX;
    }

    public class LayerUpdater1146904 : LayerUpdater
    {
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle1146888);
            }
        }

        /// <summary>
        /// delta is the part of the frame between this particle's emission and the end of the
        /// frame. It sets the particle between the emitter's previous and current position, so
        /// particles of one frame spread along the emitter's path.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1146888* particle, float delta)
        {
            Vector2D v1;
            Vector2D v2;

            ref Emitter emitter = ref layer.Emitter;

            // Set the default lifetime of the particle from the
            // lifetime of the emitter
            float x = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * x;

            // Calculate the position of the particle globally, taking in
            // to account the frame time (delta), as well as the fact that
            // each particle is emitted at different parts of the frame
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            v1 = default;
            // Example: Position (4,4), PrevPosition (0,0) and delta 0.75 give EmitPosition (1,1).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out v1);
            Vector2D.Multiply(in v1, delta, out v1);
            Vector2D.Add(in emitterContext.Position, in v1, out particle->EmitPosition);

            // Calculate the position of the particle relative to
            // the emitter position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out v2);

            // v1 is scratch here; each axis gains up to PositionVariance of jitter either way,
            // plus the emitter position relative to origin.
            v1.X = random.NextFloat();
            v2.X += (v1.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            v2.X += emitter.EmitterPosition.X - origin.X;

            v1.Y = (random.NextFloat());
            v2.Y += (v1.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            v2.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so rotation and scale shape the
            // offset, while EmitPosition gives the placement.
            particle->Position.X = transform.A * v2.X + transform.B * v2.Y;
            particle->Position.Y = transform.C * v2.X + transform.D * v2.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Calculate the directional velocity of the particle
            x = 1.0f - random.NextFloat() * 2.0f;
            // The angle in degrees, varied by up to AngleVariance either way, becomes two
            // components that pass through the same 2x2 transform as the offset.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * x), out float angY, out float angX);

            particle->Direction.X = transform.A * angX + transform.B * angY; ;
            particle->Direction.Y = transform.C * angX + transform.D * angY; ;

            // Calculate the color of the particle
            x = 1.0f - random.NextFloat() * 2.0f;
            // Starting values are taken from keyframe 0, so an empty KeyFrames array throws here.
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * x;

            x = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * x;

            // Calculate the size of the particle
            x = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * x;
        }

        /// <summary>
        /// frameTime is scaled by 0.001 into seconds. Existing particles are aged over the full
        /// frame first, and particles emitted afterwards are stepped only by their own time since
        /// emission.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float deltaTime = frameTime * 0.001f;
            float invTime = 1.0f / deltaTime;

            layer.ElapsedTime += deltaTime;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle1146888* particles = (Particle1146888*)particlesData;

                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // Update each particle

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // False means the particle's age has reached the start of the keyframe it was
                    // heading to.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime) == false)
                    {
                        // Removal swaps the last live particle into slot i, so order is lost. That
                        // particle has not been aged yet this frame, and the i-- below handles it
                        // at slot i.
                        if (NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]) == false)
                        {
                            // Remove the particle

                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The age is set back because the second visit through i-- adds
                            // deltaTime again. The net age is unchanged and is tested against the
                            // new keyframe.
                            particles[i].ElapsedTime -= deltaTime;
                        }
                        i--;
                        continue;
                    }
                    StepParticle(layer.PhysicsEnvironment, context, &particles[i], deltaTime);
                }

                // Create a new particles

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // Update the elapsed time of the emitter
                        float elapsedTime;
                        // The context ages before any check, so skipped contexts still age; a
                        // Duration of -1 means emission never ends on time.
                        if ((elapsedTime = (emitterContext.ElapsedTime += deltaTime)) > emitterEnvironment.Duration &&
                            emitterEnvironment.Duration != -1)
                        {
                            continue;
                        }
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // Skip the current emitter if its emit times are not
                        // set to the default values and it is outside of them
                        if (emitterEnvironment.StartEmitTimePercent != 0 ||
                            emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            // The window is a share of the context's LifeTime: LifeTime 10 with
                            // Start 0.1 and End 0.3 emits only at ages 1 to 3 seconds.
                            float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startTime ||
                                emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        // EmissionRate is the number of seconds between particles. Example:
                        // EmitCount 0.02, deltaTime 0.02 and rate 0.015 give 0.04, so two
                        // particles are made with 0.025 and 0.01 left, passed as frame shares 1.25
                        // and 0.5, and 0.01 is carried.
                        elapsedTime = emitterContext.EmitCount + deltaTime;
                        while (elapsedTime >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            elapsedTime -= emissionRate;

                            // The count grows only for a kept particle, so a dropped particle's
                            // slot is reused by the next one.
                            Particle1146888* particle = &particles[layer.ParticlesCount];
                            InitParticle(random, layer, ref emitterContext, origin, transform, particle, elapsedTime * invTime);

                            // A new particle already past its last keyframe is dropped but still
                            // uses up its emission slot.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle);
                            // The leftover time is how long before the end of the frame the
                            // particle was emitted, so it is aged by that amount. The loop then
                            // crosses further keyframes without adding time until the age lies
                            // inside a span.
                            bool kept = ProcessLifeTime(particle, layer.KeyFrames, elapsedTime);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle))
                                kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, context, particle, elapsedTime);
                                layer.ParticlesCount++;
                            }
                        }

                        // This is only true when the particle limit ended the loop. Cutting below
                        // one interval stops a burst on a later frame; example: rate 0.02 with
                        // 0.05 left keeps 0.01.
                        if (elapsedTime >= emissionRate)
                        {
                            elapsedTime %= emissionRate;
                        }

                        emitterContext.EmitCount = elapsedTime;
                    }
                }
            }
        }

        /// <summary>
        /// True while the age is before the start of keyframe KeyFrameIndex, which is
        /// StartTimePercent times LifeTime; LifeTime 5 and 0.4 put that start at 2 seconds.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1146888* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Linear step: color and size move by their deltas and the position moves by Direction.
        /// Acceleration is zero, so Direction never changes and the path is straight.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1146888* particle, float timeInSeconds)
        {
            particle->ColorG += (particle->DeltaColorG * timeInSeconds);
            particle->ColorB += (particle->DeltaColorB * timeInSeconds);

            particle->SizeX += (particle->DeltaSizeX * timeInSeconds);
            particle->RenderSizeX = particle->SizeX;

            var acceleration = Vector2D.Zero;
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += (particle->Direction.X * timeInSeconds);
            particle->Position.Y += (particle->Direction.Y * timeInSeconds);

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }
        
        /// <summary>
        /// Aims the particle at the following keyframe and sets deltas that reach each flagged
        /// value, with variance, as that keyframe starts. Returns false without changes when at the
        /// last keyframe and unable to loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1146888* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, two or more keyframes and a positive lifetime. It
                // restarts the age at 0 but keeps the current values, which then animate toward
                // keyframe 1.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

            // The flags of the keyframe being left select which values move in this span; the
            // others get a zero delta and hold.
            ParticlesFlags updateFlags = keyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float x;
            float alpha;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Time left until the next keyframe starts. Example: StartTimePercent 0.5, LifeTime 4
            // and age 1 leave 1 second, so inverseStep is 1, and a size going from 8 to 2 gets
            // DeltaSizeX -6.
            float inverseStep = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            
            if ((updateFlags & ParticlesFlags.ColorG) != default)
            {
                // A random draw is made only for flagged values, so the flags change how many
                // numbers each call uses.
                x = 1.0f - random.NextFloat() * 2.0f;
                alpha = nextKeyFrame.Color.G;
                particle->DeltaColorG = (alpha + nextKeyFrame.ColorVariance.G * x - particle->ColorG) * inverseStep;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != default)
            {
                x = 1.0f - random.NextFloat() * 2.0f;
                alpha = nextKeyFrame.Color.B;
                particle->DeltaColorB = (alpha + nextKeyFrame.ColorVariance.B * x - particle->ColorB) * inverseStep;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != default)
            {
                x = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * x - particle->SizeX) * inverseStep;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            return true;
        }
    }
}
