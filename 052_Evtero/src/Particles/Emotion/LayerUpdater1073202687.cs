/*
 * Advances one particle layer per frame and spawns its new particles, keeping each particle in a
 * raw byte buffer viewed as an array of Particle16236616. Update first ages every live particle:
 * ProcessLifeTime checks whether it is still short of its next keyframe, StepParticle integrates
 * it, and NextKeyFrame either plans the next linear segment or ends the particle. Each live
 * particle is mirrored by an emitter context in the birth layer at the same index, and each ended
 * particle opens a context in the death layer. New particles then come from this layer's emitter
 * contexts, first as an initial burst and then at EmissionRate, each built by InitParticle and
 * started with NextKeyFrame.
 */
using System;
using Evtero;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// The updater holds no fields of its own; all state lives in the Layer passed to each call.
    /// </summary>
    public class LayerUpdater1073202687 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record; ParticlesData is walked in steps of this size
        /// through the cast in Update, so a layer's buffer must be allocated with it.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);
        /// <summary>
        /// Fills a new particle from the emitter settings and keyframe 0. delta places the emit
        /// point between the context's current and previous positions: EmitPosition = Position +
        /// (PrevPosition - Position) * delta, so 0 emits at the current position and 0.5 halfway
        /// back toward where the context was. Every randomized value follows base + variance * v
        /// with v = 1 - 2 * NextFloat(), so a NextFloat of 0.25 gives v = 0.5.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D position, particleStartPosition;
            ref var emitter = ref layer.Emitter;
            float variance = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            // KeyFrameIndex 0 and a clock of 0 are the state NextKeyFrame expects right after this
            // call, so it plans the segment from keyframe 0 to keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D prevToDel = Vector2D.Zero;

            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevToDel);
            Vector2D.Multiply(in prevToDel, delta, out prevToDel);
            Vector2D.Add(in emitterContext.Position, in prevToDel, out particle->EmitPosition);

            // The emitter function gives a local offset, which is then jittered and shifted by the
            // emitter's position relative to origin before the transform is applied.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out particleStartPosition);

            // u and v are kept because the color mask below is sampled at the same relative place
            // as the position jitter: u = 0 is the left edge of the jitter range and also the
            // mask's first column.
            float u = random.NextFloat();
            particleStartPosition.X += (u * 2f - 1f) * emitter.PositionVariance.X;
            particleStartPosition.X += emitter.EmitterPosition.X - origin.X;

            float v = random.NextFloat();
            particleStartPosition.Y += (v * 2f - 1f) * emitter.PositionVariance.Y;
            particleStartPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only A, B, C and D of transform are used, so Position is an offset from EmitPosition
            // rather than a world position; RenderPosition is their sum.
            particle->Position.X = transform.A * particleStartPosition.X + transform.B * particleStartPosition.Y;
            particle->Position.Y = transform.C * particleStartPosition.X + transform.D * particleStartPosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            variance = 1f - random.NextFloat() * 2f;
            MathHelper.CosSin(radians: MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance),
                cos: out float cos, sin: out float sin);
            // The launch direction is the unit vector at the randomized angle in degrees, turned
            // by the same matrix as the position and then scaled by the randomized speed.
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            variance = 1f - random.NextFloat() * 2f;
            var invertedSpeed = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= invertedSpeed;
            particle->Direction.Y *= invertedSpeed;
            variance = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // Adding the context's direction after scaling lets a moving emitter carry its
            // particles along; SpeedInheritance 0 ignores it and 1 adds it whole.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The mask is read as 32-bit ARGB pixels in row-major order; with a width of 101 and u
            // = 0.5 the column is (int)(0.5 * 100) = 50, and the pixel sits at column plus row
            // times width.
            int maskImageX = (int)(u * (emitter.ColorMaskImageSize.Width - 1));
            int maskImageY = (int)(v * (emitter.ColorMaskImageSize.Height - 1));
            uint* colorMaskImageData = (uint*)(nint)emitter.ColorMaskImage;
            colorMaskImageData += maskImageX + maskImageY * emitter.ColorMaskImageSize.Width;
            Color colorMask = new Color { Argb = *colorMaskImageData };
            ColorF colorMaskF;
            // Each channel goes from 0 to 255 down to 0 to 1; the factors are stored on the
            // particle because NextKeyFrame multiplies every later color target by them as well.
            colorMaskF.R = colorMask.R * (1.0f / 255.0f);
            colorMaskF.G = colorMask.G * (1.0f / 255.0f);
            colorMaskF.B = colorMask.B * (1.0f / 255.0f);
            colorMaskF.A = colorMask.A * (1.0f / 255.0f);

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            // The mask-tinted keyframe color is blended with the context's color by
            // ColorInheritance: with 0.25, a mask of 1, a keyframe red of 0.8 and a context red of
            // 0.4 the result is 0.8 * 0.75 + 0.4 * 0.25 = 0.7, before the variance is added.
            // Green, blue and alpha follow the same steps.
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
            variance = 1f - random.NextFloat() * 2f;
            // Size blends with the context's size by SizeInheritance the same way, without the
            // mask; RenderSize starts equal to Size and is what StepParticle later offsets by
            // turbulence.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
            particle->RenderSizeX = particle->SizeX;
            variance = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
            particle->RenderSizeY = particle->SizeY;
            variance = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
            variance = 1f - random.NextFloat() * 2f;
            // This FrameSpeed is replaced by NextKeyFrame straight after, whenever that call gets
            // past its end-of-keyframes check.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are aged and culled before any emission, so
        /// slots freed this frame can be refilled below; burst particles are not stepped in their
        /// first frame, and rate particles only by the time they have already lived.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale,
            float frameTime)
        {
            // 16 ms becomes 0.016 s, whose reciprocal 62.5 turns a leftover time into a fraction
            // of the frame for InitParticle.
            float timeInSeconds = frameTime * 0.001f;
            float invertedTimeInSeconds = 1f / timeInSeconds;

            // The layer clock is copied into the physics context below, where it drifts the
            // turbulence map sample over time.
            layer.ElapsedTime += timeInSeconds;

            // Pinning the byte array keeps the particle pointers valid for the whole update; none
            // of them is kept past the fixed block.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                var particles = (Particle16236616*)particlesData;
                var birthLayer = layer.BirthLayer;
                var deathLayer = layer.DeathLayer;

                // One context per frame holds gravity and wind already multiplied by scale, shared
                // by every StepParticle call in this update.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // ParticlesCount changes inside the loop, so the bound is re-read on each pass.
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // While the particle is short of its target keyframe it is integrated by a
                    // full frame; otherwise its clock has reached that keyframe and the segment
                    // must change.
                    if (ProcessLifeTime(&particles[particleIndex], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[particleIndex], timeInSeconds);
                    }
                    else
                    {
                        // When NextKeyFrame reports the end, the particle's birth context is
                        // removed, a death-layer context is opened where it ended, and the last
                        // particle is moved into its slot.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[particleIndex]))
                        {
                            // Birth contexts are paired with particles by index, so the pairing
                            // holds only if RemoveEmitter takes out index particleIndex the same
                            // way the swap below moves the last particle into it.
                            birthLayer.RemoveEmitter(particleIndex);

                            ref var deathLayerEmitterContext = ref deathLayer.AddEmitter();
                            // PrevPosition equals Position, so whatever delta the death layer
                            // passes to InitParticle, its particles start from this one point.
                            deathLayerEmitterContext.Position = particles[particleIndex].RenderPosition;
                            deathLayerEmitterContext.PrevPosition = deathLayerEmitterContext.Position;
                            deathLayerEmitterContext.Direction = particles[particleIndex].Direction;
                            deathLayerEmitterContext.Color.R = particles[particleIndex].ColorR;
                            deathLayerEmitterContext.Color.G = particles[particleIndex].ColorG;
                            deathLayerEmitterContext.Color.B = particles[particleIndex].ColorB;
                            deathLayerEmitterContext.Color.A = particles[particleIndex].ColorA;
                            deathLayerEmitterContext.Size.X = particles[particleIndex].RenderSizeX;
                            deathLayerEmitterContext.Size.Y = particles[particleIndex].RenderSizeY;
                            // The death context starts with its layer's initial burst count and no
                            // stored emit time, and takes the particle's lifetime for its emit
                            // window.
                            deathLayerEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            deathLayerEmitterContext.EmitCount = 0f;
                            deathLayerEmitterContext.LifeTime = particles[particleIndex].LifeTime;
                            // The probability roll is made once: a failed context gets
                            // float.MinValue, which frame times added later can never lift back to
                            // zero.
                            deathLayerEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            // Swap-remove: the last particle fills this slot, and the index step
                            // back below makes the loop process that moved particle next.
                            --layer.ParticlesCount;
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The clock is wound back because the index step back reruns this same
                            // particle and ProcessLifeTime adds the frame time again; a particle
                            // that crosses several keyframes in one frame thus passes through each
                            // of them before being integrated once.
                            particles[particleIndex].ElapsedTime -= timeInSeconds;
                        }

                        --particleIndex;

                        continue;
                    }

                    // After the step the paired birth context follows the particle; its old
                    // position becomes PrevPosition so birth-layer particles can be spread along
                    // this frame's motion.
                    ref var emitterContext = ref birthLayer.EmitterContexts[particleIndex];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[particleIndex].RenderPosition;
                    emitterContext.Direction = particles[particleIndex].Direction;
                    emitterContext.Color.R = particles[particleIndex].ColorR;
                    emitterContext.Color.G = particles[particleIndex].ColorG;
                    emitterContext.Color.B = particles[particleIndex].ColorB;
                    emitterContext.Color.A = particles[particleIndex].ColorA;
                    emitterContext.Size.X = particles[particleIndex].RenderSizeX;
                    emitterContext.Size.Y = particles[particleIndex].RenderSizeY;
                }

                // Prepare runs once, before any Emit call of this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The limit is capped by the buffer capacity; both emit loops stop when
                // ParticlesCount reaches it, so contexts later in the list get nothing once it is
                // hit.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;

                // Initial burst: each context emits its remaining EmitParticleCount right away at
                // its current position (delta 0); whatever the limit blocks stays in the count and
                // is tried again next frame.
                for (int emitterContextIndex = 0; emitterContextIndex < layer.EmittersCount; emitterContextIndex++)
                {
                    ref var emitterContext = ref emitterContexts[emitterContextIndex];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Each particle counted here gets one birth context added alongside it,
                        // which keeps the index pairing the first loop relies on.
                        ref var birthLayerEmitterContext = ref birthLayer.AddEmitter();
                        birthLayerEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthLayerEmitterContext.PrevPosition = birthLayerEmitterContext.Position;
                        birthLayerEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthLayerEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthLayerEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthLayerEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthLayerEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthLayerEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        birthLayerEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        birthLayerEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthLayerEmitterContext.EmitCount = 0f;
                        birthLayerEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        birthLayerEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                        ++layer.ParticlesCount;
                        --emitterContext.EmitParticleCount;
                    }
                }

                ref var environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the time in seconds between two particles of one context:
                // each context gathers frame time and emits once per EmissionRate of it. A value
                // of 0 or below turns emission over time off.
                float emitRatio = environment.EmissionRate;

                if (emitRatio > 0f)
                {
                    for (int emitterContextIndex = 0; emitterContextIndex < layer.EmittersCount; emitterContextIndex++)
                    {
                        ref var emitterContext = ref emitterContexts[emitterContextIndex];
                        float emitterElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0) continue;

                        // A Duration of -1 removes the time limit; otherwise a context stops once
                        // its elapsed time passes Duration.
                        if (environment.Duration == -1f || emitterElapsedTime <= environment.Duration)
                        {
                            // The window is a share of the context's lifetime: with 0.25 and 0.75
                            // and a lifetime of 4 s, emission happens only between 1 s and 3 s.
                            // Outside it EmitCount is left untouched, so time spent there is not
                            // saved up.
                            if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                            {
                                float start = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float end = environment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end) continue;
                            }

                            // Worked case: EmissionRate 0.01, a stored 0.005 and a 0.016 s frame
                            // give 0.021; the loop emits with 0.011 and then 0.001 remaining, and
                            // 0.001 is stored for the next frame.
                            float emitCount = emitterContext.EmitCount + timeInSeconds;

                            while (emitCount >= emitRatio && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emitRatio;
                                // The remaining time is how long ago within this frame the
                                // particle was born; as a share of the frame (0.011 / 0.016 is
                                // about 0.69) it places the emit point that far back from the
                                // context's current position toward its previous one.
                                float timeLerp = emitCount * invertedTimeInSeconds;

                                InitParticle(random, layer, ref emitterContext, origin, in transform, &particles[layer.ParticlesCount], timeLerp);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is caught up by the time it has already lived.
                                // If that time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref var birthLayerEmitterContext = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the catch-up step and Position
                                    // after it, so the birth context starts with the motion the
                                    // particle made since it was born.
                                    birthLayerEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    // The catch-up step advances the new particle by emitCount,
                                    // the time it has lived, instead of a full frame.
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], emitCount);
                                    birthLayerEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthLayerEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    birthLayerEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthLayerEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthLayerEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthLayerEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthLayerEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    birthLayerEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    birthLayerEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Starting at emitCount minus the frame time means a following
                                    // frame of the same length brings this accumulator back to
                                    // emitCount, the time the particle has already lived.
                                    birthLayerEmitterContext.EmitCount = emitCount - timeInSeconds;
                                    birthLayerEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthLayerEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                                    ++layer.ParticlesCount;
                                }
                            }

                            // emitCount can still hold a full interval only when the particle
                            // limit cut the loop short; the modulo drops those whole intervals, so
                            // 0.035 with a rate of 0.01 keeps 0.005 instead of a backlog that
                            // would burst out once room frees up.
                            if (emitCount >= emitRatio) emitCount %= emitRatio;
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe the particle is heading toward, so this returns true
        /// while its clock is before that keyframe's start: with a lifetime of 2 s and
        /// StartTimePercent 0.5 it stays true until 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by scale into the per-frame context, which StepParticle
        /// then reads for every particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Color, size, rotation and frame move linearly at the rates NextKeyFrame set. Velocity is
        /// updated from the summed forces before Position moves by the new velocity, and wind
        /// shifts Position directly without touching velocity. Blend and turbulence offsets go only
        /// into RenderPosition and RenderSize, which are rebuilt from Position and Size on each
        /// call, so these offsets never build up across steps.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D turbulenceValue;

            Vector2D combinedForce = Vector2D.Zero; // accumulate all forces for this particle

            // Radial and tangential forces need a direction from the emit point; at the emit point
            // itself there is none, and both are skipped.
            if ((particle->Position.X != 0f || particle->Position.Y != 0f))
            {
                // clockwise vector of radial acceleration : norm( position[] )
                Vector2D radialPointNormal = default;
                Vector2D.Normalize(in particle->Position, out radialPointNormal);

                // get perpendicular vector of radial acceleartion : norm( {norm( position[] ).y, -norm( position[] ).x} )
                Vector2D tangentialPointNormal = new Vector2D(radialPointNormal.Y, -radialPointNormal.X);

                // Positive RadialAccel pushes away from the emit point and negative pulls toward
                // it; the tangential direction (y, -x) is the radial one turned a quarter turn,
                // for example (1, 0) becomes (0, -1).
                radialPointNormal.X *= particle->RadialAccel;
                radialPointNormal.Y *= particle->RadialAccel;

                tangentialPointNormal.X *= particle->TangentialAccel;
                tangentialPointNormal.Y *= particle->TangentialAccel;

                combinedForce.X = radialPointNormal.X + tangentialPointNormal.X;
                combinedForce.Y = radialPointNormal.Y + tangentialPointNormal.Y;
            }

            // apply gravity
            combinedForce.X += context->Gravity.X;
            combinedForce.Y += context->Gravity.Y;

            // calculate the "Magnetic" force
            Vector2D orientToLimit;
            // The magnetic pull grows with the distance from the particle's unblended position to
            // MagneticPoint, like a spring; a MagneticForce of 0 removes it.
            orientToLimit.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            orientToLimit.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in combinedForce, in orientToLimit, out combinedForce);

            // get the air resistance
            Vector2D skyRepel;
            // Air resistance opposes the current velocity in proportion to it.
            skyRepel.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            skyRepel.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in combinedForce, in skyRepel, out combinedForce);

            particle->Direction.X += combinedForce.X * timeInSeconds;
            particle->Direction.Y += combinedForce.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // apply wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // get the current location of the particle
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // process blend value
            float blendAlpha = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            // process turbulence
            int mapImageX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int mapImageY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            // The map is tiled mirror-wise: the coordinate is made non-negative, reduced to one
            // tile, and flipped on odd tiles. With a width of 256, x = 300 lies in tile 1 with
            // remainder 44 and becomes 44 + (255 - 88) = 211, and x = -10 becomes 10. Neighboring
            // tiles thus match at their edges, as 255 and 256 both read column 255.
            mapImageX = mapImageX < 0 ? -mapImageX : mapImageX;
            mapImageY = mapImageY < 0 ? -mapImageY : mapImageY;
            int mapCountX = mapImageX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int mapCountY = mapImageY / physicsEnvironment.TurbulenceMapImageSize.Height;
            mapImageX = mapImageX - mapCountX * physicsEnvironment.TurbulenceMapImageSize.Width;
            mapImageY = mapImageY - mapCountY * physicsEnvironment.TurbulenceMapImageSize.Height;

            mapImageX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (mapImageX << 1)) * (mapCountX & 1);
            mapImageY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (mapImageY << 1)) * (mapCountY & 1);

            // get the fade in factor of turbulence
            float factor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (factor > 1.0f) factor = 1.0f;

            // get the interpolate value of the turbulence map
            byte* turbulenceMapData = (byte*)(nint)physicsEnvironment.TurbulenceMapImage;
            // X and Y come from the same single-byte map, Y from the vertically mirrored row, so
            // one map yields two different offsets.
            turbulenceValue.X = turbulenceMapData[mapImageX + mapImageY * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulenceValue.Y = turbulenceMapData[mapImageX + ((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - mapImageY) * physicsEnvironment.TurbulenceMapImageSize.Width)];

            // normalize and interpolate [ 0, 255 ] -> [ -1, 1 ]
            Vector2D.Multiply(in turbulenceValue, 2.0f / 255.0f, out turbulenceValue);
            Vector2D.Subtract(in turbulenceValue, 1.0f, out turbulenceValue);

            // calculate particle offset from motion layer
            Vector2D turbulenceAffect = default;
            Vector2D.Multiply(in turbulenceValue, physicsEnvironment.TurbulenceAffectPosition * factor, out turbulenceAffect);

            // apply turbulence affect
            Vector2D.Add(in particle->RenderPosition, in turbulenceAffect, out particle->RenderPosition);

            // calculate affect to particle size
            float sizeFactor = physicsEnvironment.TurbulenceAffectSize * factor;
            // Turbulence can shrink the drawn size but never below zero; Size itself is not
            // changed.
            particle->RenderSizeX += turbulenceValue.X * sizeFactor;
            if (particle->RenderSizeX < 0f) particle->RenderSizeX = 0f;
            particle->RenderSizeY += turbulenceValue.Y * sizeFactor;
            if (particle->RenderSizeY < 0f) particle->RenderSizeY = 0f;
        }

        /// <summary>
        /// Plans the linear segment from the particle's current state to the next keyframe and
        /// returns whether the particle goes on. Each rate is (target - current) / time left: a red
        /// of 0.2 heading for 1.0 with 0.5 s left changes at 1.6 per second and arrives as the
        /// keyframe starts. The flags of the keyframe being left decide which channels move; a
        /// channel with its flag off gets a rate of 0 and holds its value.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // At the last key frame the particle ends unless Loopback restarts it from key frame 0
            // with its clock reset. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // The Length check is needed because a restart at 0 steps to index 1 below, which
                // exists only with at least two keyframes.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref var currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            ++particle->KeyFrameIndex;

            float invertedDeltaTime;
            float variance, colorValue;

            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The time left is the next keyframe's start in seconds minus the particle's clock;
            // after a Loopback reset the clock is 0, so it is the whole start time.
            invertedDeltaTime = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                colorValue = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((colorValue + nextKeyFrame.ColorVariance.R * variance) - particle->ColorR) * invertedDeltaTime;
            }
            else particle->DeltaColorR = 0;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                colorValue = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((colorValue + nextKeyFrame.ColorVariance.G * variance) - particle->ColorG) * invertedDeltaTime;
            }
            else particle->DeltaColorG = 0;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                colorValue = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((colorValue + nextKeyFrame.ColorVariance.B * variance) - particle->ColorB) * invertedDeltaTime;
            }
            else particle->DeltaColorB = 0;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                colorValue = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((colorValue + nextKeyFrame.ColorVariance.A * variance) - particle->ColorA) * invertedDeltaTime;
            }
            else particle->DeltaColorA = 0;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance) - particle->SizeX) * invertedDeltaTime;
            }
            else particle->DeltaSizeX = 0;

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = ((nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * variance) - particle->SizeY) * invertedDeltaTime;
            }
            else particle->DeltaSizeY = 0;

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * variance) - particle->Rotate) * invertedDeltaTime;
            }
            else particle->DeltaRotate = 0;

            // This roll is drawn whether or not the Frame flag is set; with the flag off the
            // particle gets a freshly rolled emitter frame speed instead of a frame target to
            // reach.
            variance = 1f - random.NextFloat() * 2f;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * variance) - particle->Frame) * invertedDeltaTime;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;

            return true;
        }
    }
}
