/*
 * Advances one particle layer per frame: it retires or steps live particles, moves them from
 * keyframe to keyframe, and spawns new ones from the layer's emitter contexts. Update drives
 * everything, pinning the layer's byte buffer and treating it as a packed array of
 * Particle16236616 whose first ParticlesCount entries are live. InitParticle seeds a new particle
 * from the emitter settings, keyframe 0 and its context, and NextKeyFrame must then turn the next
 * keyframe into per-second rates before StepParticle applies them. ProcessLifeTime ages a particle
 * and tells Update whether it has reached its target keyframe. StepParticle also integrates forces
 * and adds blend and turbulence offsets, using a per-frame physics context shared by every
 * particle.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1073202684 : LayerUpdater
    {
        /// <summary>
        /// Gives the byte stride of one particle; Update reinterprets layer.ParticlesData as an
        /// array of this struct, so the buffer is read in steps of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Fills a freshly claimed particle slot from the emitter settings, keyframe 0 and the
        /// emitting context. delta is a fraction between the context's current and previous
        /// position: 0 places the emit point at Position, 1 at PrevPosition. It leaves
        /// KeyFrameIndex at 0 and sets no Delta rates, so NextKeyFrame must be called before the
        /// particle is stepped.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
            in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D temp, pos;
            ref var emitter = ref layer.Emitter;

            // Each randomFactor is 1 - 2r; for r in [0, 1) it lies in (-1, 1], so a variance is
            // added with either sign around its base value.
            var randomFactor = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomFactor;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D emitPositionDelta;

            // Interpolates the emit point back along the context's last move. Example: Position
            // (10, 0), PrevPosition (0, 0) and delta 0.7 give EmitPosition (3, 0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPositionDelta);
            Vector2D.Multiply(in emitPositionDelta, delta, out emitPositionDelta);
            Vector2D.Add(in emitterContext.Position, in emitPositionDelta, out particle->EmitPosition);

            // pos is the particle's offset from its emit point; it starts as the shape sample from
            // the layer's emitter function.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out pos);

            // temp keeps the two raw random numbers, which are reused below to pick the colour
            // mask pixel, so the mask colour follows where in the variance box the particle
            // landed.
            temp.X = random.NextFloat();
            pos.X += (temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;
            temp.Y = random.NextFloat();
            pos.Y += (temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies the 2x2 matrix [A B; C D] to the offset only; EmitPosition stays in the
            // context's space and is not transformed.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

            // RenderPosition is what gets drawn; StepParticle rebuilds it from this same sum each
            // step before adding blend and turbulence.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            // Angle and its variance are in degrees and are converted before cos/sin.
            float a = MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomFactor);

            float c, s;

            MathHelper.CosSin(a, out c, out s);

            // The unit direction goes through the same matrix as the offset, then is scaled by the
            // random speed below; from here on Direction is a velocity.
            particle->Direction.X = transform.A * c + transform.B * s;
            particle->Direction.Y = transform.C * c + transform.D * s;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * randomFactor;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomFactor;
            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomFactor;

            // Adds a share of the emitting context's own velocity; SpeedInheritance 0 ignores it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Example: temp.X 0.5 and a mask 64 pixels wide give ix = (int)(0.5 * 63) = 31; the -1
            // keeps ix within the row.
            var ix = (int) (temp.X * (emitter.ColorMaskImageSize.Width - 1));
            var iy = (int) (temp.Y * (emitter.ColorMaskImageSize.Height - 1));

            // The mask is read as 32-bit pixels stored row by row, Width pixels per row.
            uint* colorMaskPointer =
                (uint*) (void*) emitter.ColorMaskImage;
            colorMaskPointer += ix + iy * emitter.ColorMaskImageSize.Width;
            Color temp2;
            temp2.Argb = *colorMaskPointer;
            ColorF colorMask;
            // Each byte channel is scaled by the same constant into a float factor.
            colorMask.R = temp2.R * 0.003921569f;
            colorMask.G = temp2.G * 0.003921569f;
            colorMask.B = temp2.B * 0.003921569f;
            colorMask.A = temp2.A * 0.003921569f;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            // Each colour channel is keyframe 0 times the mask, blended toward the context colour
            // by ColorInheritance, then jittered. Example for red: Color.R 1, mask 0.5,
            // inheritance 0.25 and context 0.8 give 0.5 * 0.75 + 0.8 * 0.25 = 0.575 before
            // variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;

            // The mask factor is kept so NextKeyFrame can apply it to later keyframe colours too.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;

            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) +
                               emitterContext.Color.R * emitter.ColorInheritance;

            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomFactor;
            randomFactor = 1.0f- random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;

            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) +
                               emitterContext.Color.G * emitter.ColorInheritance;

            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomFactor;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;

            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) +
                               emitterContext.Color.B * emitter.ColorInheritance;

            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomFactor;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;

            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) +
                               emitterContext.Color.A * emitter.ColorInheritance;

            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomFactor;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            // Size follows the colour steps without a mask; RenderSize starts equal to Size
            // because StepParticle resets it from Size before adding turbulence.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) +
                              emitterContext.Size.X * emitter.SizeInheritance;

            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomFactor;
            particle->RenderSizeX = particle->SizeX;
            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;

            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) +
                              emitterContext.Size.Y * emitter.SizeInheritance;

            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomFactor;
            particle->RenderSizeY = particle->SizeY;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate +
                               layer.KeyFrames[0].RotateVariance * randomFactor;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame +
                              layer.KeyFrames[0].FrameVariance * randomFactor;

            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            // This FrameSpeed holds only until NextKeyFrame runs, which either replaces it with
            // the rate that reaches the next keyframe's frame or redraws it from the emitter
            // range.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomFactor;
        }

        /// <summary>
        /// Advances the layer by frameTime in three passes over the shared particle buffer: step or
        /// retire live particles, emit pending bursts, then emit at EmissionRate. Live particles
        /// are kept packed in indices 0 to ParticlesCount - 1.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Turns frameTime into the seconds that the timeInSeconds parameters take; frameTime
            // 16 gives delta 0.016. inverseDelta converts leftover spawn time into the fraction
            // InitParticle expects.
            var delta = frameTime * 0.001f;
            var inverseDelta = 1.0f / delta;

            // Layer time drives the turbulence drift in StepParticle.
            layer.ElapsedTime += delta;

            // Pins the byte buffer so the particle pointers stay valid for the whole update.
            fixed (byte* particlesPointer = layer.ParticlesData)
            {
                var particles = (Particle16236616*) particlesPointer;

                // One physics context per call, on the stack, holding gravity and wind scaled by
                // scale plus the layer time; StepParticle reads it for every particle.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];

                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle still before its target keyframe is stepped. Otherwise it either
                    // moves to its next keyframe or is removed, and i-- makes the loop process
                    // index i again.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext,
                            &particles[i], delta);
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Removal moves the last live particle into slot i so the buffer stays
                            // packed; the revisit then handles that moved particle. If i was the
                            // last slot, the loop condition ends the pass.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime adds delta again on the revisit, so this subtraction
                            // keeps the particle's age unchanged while it is checked against its
                            // new target; a particle past several keyframes advances through each
                            // in turn.
                            particles[i].ElapsedTime -= delta;
                        }

                        i--;
                    }
                }

                // Prepares the emitter function once, before any InitParticle call in this update.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitters = layer.EmitterContexts;
                // The spawn cap is ParticleLimit, lowered to Capacity so spawning cannot take the
                // count past layer.Capacity.
                var emitterLimit = (uint) layer.EmitterEnvironment.ParticleLimit;

                if (emitterLimit > layer.Capacity)
                    emitterLimit = layer.Capacity;

                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitter = ref emitters[i];

                    // Burst emission: each context spawns its pending EmitParticleCount at its
                    // current position (fraction 0) with no ageing. Whatever the cap blocks stays
                    // pending for a later update.
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < emitterLimit)
                    {
                        InitParticle(random, layer, ref emitter, in origin, in transform,
                            &particles[layer.ParticlesCount], 0.0f);

                        // Gives the new particle its first target keyframe and rates; the result
                        // is not checked here.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames,
                            &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds between particles: time accumulates in emitCount
                // and one particle is spawned per full interval; 0 or less turns this pass off.
                var emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0.0f)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitter = ref emitters[i];
                        var elapsedTime = emitter.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;

                        // Duration -1 means no time limit; otherwise the context stops emitting
                        // once its elapsed time exceeds Duration.
                        if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                            continue;

                        // Limits emission to a window given as fractions of the context's
                        // LifeTime; the default 0 to 1 skips the check. Example: 0.25 and 0.5 with
                        // LifeTime 4 emit only between 1 and 2 seconds.
                        if (emitterEnvironment.StartEmitTimePercent != 0 ||
                            emitterEnvironment.EndEmitTimePercent      != 1.0f)
                        {
                            var begTime = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
                            var endTime = emitterEnvironment.EndEmitTimePercent   * emitter.LifeTime;

                            if (emitter.ElapsedTime < begTime || emitter.ElapsedTime > endTime)
                                continue;
                        }

                        // Example: EmitCount 0.005, delta 0.05 and rate 0.02 give 0.055; two
                        // particles spawn with leftovers 0.035 and 0.015, and 0.015 is stored. The
                        // first, with fraction 0.7, is placed nearer PrevPosition and aged longer,
                        // since it was due earlier in the frame.
                        var emitCount = emitter.EmitCount + delta;

                        while (emitCount >= emissionRate && layer.ParticlesCount < emitterLimit)
                        {
                            emitCount -= emissionRate;

                            InitParticle(random, layer, ref emitter, in origin, in transform,
                                &particles[layer.ParticlesCount], emitCount * inverseDelta);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames,
                                &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment,
                                    physicsEnvironmentContext, &particles[layer.ParticlesCount],
                                    emitCount);
                                layer.ParticlesCount++;
                            }
                        }

                        // Only reached when the cap stopped the loop: the backlog is cut to less
                        // than one interval so it does not burst out later.
                        if (emitCount >= emissionRate)
                            emitCount %= emissionRate;

                        emitter.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and reports whether it is still before the start of
        /// its target keyframe, KeyFrameIndex. Example: LifeTime 2 and target StartTimePercent 0.5
        /// put the boundary at 1 second. Passing 0 only re-checks.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames,
            float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind componentwise by the layer scale; Update calls it once per
        /// frame.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind,    out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds: linear keyframe interpolation through the Delta
        /// fields, then forces on Direction, then position, then the render-only blend and
        /// turbulence offsets.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle16236616* particle,
            float timeInSeconds)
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
            // Frame advances at FrameSpeed, which NextKeyFrame may have set to reach the next
            // keyframe's frame.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            // Radial acceleration points along the offset from the emit point and tangential is
            // perpendicular to it; a particle sitting exactly at its emit point gets neither,
            // since a zero offset has no direction to normalize.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radialAcceleration;
                Vector2D.Normalize(in particle->Position, out radialAcceleration);
                var tangentialAcceleration = new Vector2D(radialAcceleration.Y, -radialAcceleration.X);
                radialAcceleration.X *= particle->RadialAccel;
                radialAcceleration.Y *= particle->RadialAccel;
                tangentialAcceleration.X *= particle->TangentialAccel;
                tangentialAcceleration.Y *= particle->TangentialAccel;

                acceleration.X = radialAcceleration.X + tangentialAcceleration.X;
                acceleration.Y = radialAcceleration.Y + tangentialAcceleration.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // Magnetic pull is MagneticForce times the vector from the physics position
            // (EmitPosition + Position, without blend or turbulence) to MagneticPoint, so it grows
            // with distance.
            Vector2D forceDirection;

            //Magnetic Point
            forceDirection.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) *
                               physicsEnvironment.MagneticForce;

            forceDirection.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) *
                               physicsEnvironment.MagneticForce;

            Vector2D.Add(in acceleration, in forceDirection, out acceleration);

            //Air Resistance
            forceDirection.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            forceDirection.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in forceDirection, out acceleration);

            // Velocity is updated before position, so position moves by the new velocity this
            // step. Wind then shifts position directly and does not build up in Direction.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from physics state every step, so the blend and turbulence
            // below apply afresh and do not accumulate.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Pulls the drawn position toward BlendPosition by a share that grows with age:
            // ElapsedTime / LifeTime times BlendAlphaMultiplier.
            float blendemPercent = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendemPercent, out particle->RenderPosition);

            // Turbulence map coordinates come from the drawn position, drifting with layer time
            // through TurbulenceEvolution.
            int tx = (int) (particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int ty = (int) (particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            // Negative coordinates are mirrored to positive ones.
            tx = tx < 0 ? -tx : tx;
            ty = ty < 0 ? -ty : ty;
            // Tiles the map with every odd tile mirrored, so neighbouring tiles meet without
            // seams. Example: width 64 and tx 70 give tile 1 and remainder 6, mirrored to 64 - 1 -
            // 6 = 57.
            int repi = tx / physicsEnvironment.TurbulenceMapImageSize.Width;
            int repj = ty / physicsEnvironment.TurbulenceMapImageSize.Height;
            tx = tx - repi * physicsEnvironment.TurbulenceMapImageSize.Width;
            ty = ty - repj * physicsEnvironment.TurbulenceMapImageSize.Height;
            tx = tx + ((physicsEnvironment.TurbulenceMapImageSize.Width - 1) - (tx << 1)) * (repi & 1);
            ty = ty + ((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - (ty << 1)) * (repj & 1);

            // Fades turbulence in over TurbulenceFadeInTime seconds of the particle's age, capped
            // at full strength.
            float timeScale = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (timeScale > 1.0f)
                timeScale = 1.0f;

            // The map is one byte per pixel, Width bytes per row.
            byte* texturePointer =
                (byte*) (void*) physicsEnvironment.TurbulenceMapImage + tx;

            Vector2D turbulenceResult;

            // X and Y are read from the same column, Y from the vertically flipped row, so the two
            // axes get different values from one map.
            turbulenceResult.X = texturePointer[ty * physicsEnvironment.TurbulenceMapImageSize.Width];

            turbulenceResult.Y = texturePointer[
                (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - ty) *
                physicsEnvironment.TurbulenceMapImageSize.Width];

            // Scaling and then subtracting 1 makes a byte of 0 give -1, so turbulence pushes both
            // ways.
            Vector2D.Multiply(in turbulenceResult, 0.007843138f, out turbulenceResult);
            Vector2D.Subtract(in turbulenceResult, 1.0f, out turbulenceResult);

            Vector2D delta;
            Vector2D.Multiply(in turbulenceResult,
                physicsEnvironment.TurbulenceAffectPosition * timeScale, out delta);

            // Turbulence moves only the drawn position, not Position, so it does not feed back
            // into the physics.
            Vector2D.Add(in particle->RenderPosition, in delta, out particle->RenderPosition);


            // Turbulence also changes the drawn size, clamped at 0 so it cannot turn negative.
            float alphaScaleTime = physicsEnvironment.TurbulenceAffectSize * timeScale;
            particle->RenderSizeX += turbulenceResult.X * alphaScaleTime;
            if (particle->RenderSizeX < 0)
                particle->RenderSizeX = 0;

            particle->RenderSizeY += turbulenceResult.Y * alphaScaleTime;
            if (particle->RenderSizeY < 0)
                particle->RenderSizeY = 0;
        }

        /// <summary>
        /// Starts a new segment from the particle's current keyframe to the next one, storing
        /// per-second Delta rates that StepParticle applies. Returns false when the particle should
        /// be removed, and Update then swaps it out.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter,
            KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // On the last keyframe the particle either dies or restarts at frame 0 with its
            // elapsed time reset. Its current colour and size become the start of the new cycle. A
            // particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The source keyframe's UpdateFlags choose which properties change in this segment;
            // KeyFrameIndex then names the target.
            ref var keyFrame1 = ref keyframes[particle->KeyFrameIndex++];

            var updateFlags = keyFrame1.UpdateFlags;

            var randomFactor = 0.0f;
            ref var keyFrame2 = ref keyframes[particle->KeyFrameIndex];
            // Inverse of the time left until the target starts. Example: LifeTime 2, target
            // StartTimePercent 0.75 and ElapsedTime 0.5 leave 1 second, so each delta equals the
            // whole change per second.
            float inverseDeltaTime = 1.0f / (keyFrame2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float t;

            // A property whose flag is clear gets delta 0 and holds its value; each set flag draws
            // one random number, so the flags change how many draws are used.
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                randomFactor = 1.0f - random.NextFloat() * 2.0f;
                // Target colours are multiplied by the particle's stored mask, so the mask tint
                // carries through every keyframe; sizes below are not masked.
                t = keyFrame2.Color.R * particle->ColorMaskR;

                particle->DeltaColorR = ((t + keyFrame2.ColorVariance.R * randomFactor) -
                                         particle->ColorR) * inverseDeltaTime;
            }
            else
                particle->DeltaColorR = 0;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randomFactor = 1.0f - random.NextFloat() * 2.0f;

                float destG = keyFrame2.Color.G * particle->ColorMaskG;

                particle->DeltaColorG = ((destG + keyFrame2.ColorVariance.G * randomFactor) -
                                         particle->ColorG) * inverseDeltaTime;
            }
            else
                particle->DeltaColorG = 0;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randomFactor = 1.0f - random.NextFloat() * 2.0f;

                float destB = keyFrame2.Color.B * particle->ColorMaskB;

                particle->DeltaColorB = ((destB + keyFrame2.ColorVariance.B * randomFactor) -
                                         particle->ColorB) * inverseDeltaTime;
            }
            else
                particle->DeltaColorB = 0;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randomFactor = 1.0f - random.NextFloat() * 2.0f;

                float destA = keyFrame2.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((destA + keyFrame2.ColorVariance.A * randomFactor) -
                                         particle->ColorA) * inverseDeltaTime;
            }
            else
                particle->DeltaColorA = 0;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomFactor = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX =
                    ((keyFrame2.Size.X + keyFrame2.SizeVariance.X * randomFactor) - particle->SizeX) * inverseDeltaTime;
            }
            else
                particle->DeltaSizeX = 0;

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                randomFactor = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = ((keyFrame2.Size.Y + keyFrame2.SizeVariance.Y * randomFactor) - particle->SizeY) *
                                       inverseDeltaTime;
            }
            else
                particle->DeltaSizeY = 0;

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                randomFactor = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = ((keyFrame2.Rotate + keyFrame2.RotateVariance * randomFactor) - particle->Rotate) *
                                        inverseDeltaTime;
            }
            else
                particle->DeltaRotate = 0;

            // This draw happens whether or not Frame is set.
            randomFactor = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With Frame set, FrameSpeed becomes the rate that reaches the target frame;
                // otherwise it is redrawn from the emitter range.
                particle->FrameSpeed = ((keyFrame2.Frame + keyFrame2.FrameVariance * randomFactor) -
                                        particle->Frame) * inverseDeltaTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomFactor;
            }

            return true;
        }
    }
}
