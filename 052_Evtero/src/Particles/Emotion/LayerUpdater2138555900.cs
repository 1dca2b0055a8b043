/*
 * Advances one layer of particles, stored as packed structs in a byte buffer, by one frame, then
 * emits new particles from each emitter context. Update pins the buffer and, for each live
 * particle, calls ProcessLifeTime to age it. If it is still inside its keyframe span, StepParticle
 * moves it; otherwise NextKeyFrame moves it on, loops it or lets Update swap-remove it. Keyframe
 * animation works by NextKeyFrame storing per-second deltas toward the next keyframe, which
 * StepParticle adds each step, so every new particle gets InitParticle followed by NextKeyFrame.
 * The particle count, layer time and per-context emit counters live on the layer and persist
 * between calls.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// This class performs layer update in IL.
    /// Specific decisions are accoumplied while compiling:
    /// * Unrolling of the cycle, that initialises and steps particles.
    /// * Performing "if" statement at compile time(for example, in FF pass only colors are processed).
    /// * Direct calculation of deltas for rate of summary data change.
    /// </summary>
    public class LayerUpdater2138555900 : LayerUpdater
    {
        /// <summary>
        /// Update reads layer.ParticlesData as a packed array of this struct, so this size is the
        /// stride of one particle slot.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Function for new particle initialisation.
        /// </summary>
        /// <param name="random">random number generator(usuially XorshiftRandom)</param> 
        /// <param name="layer">particle layer</param> 
        /// <param name="emitterContext">link on the current emitter</param> 
        /// <param name="origin">particle layer origin point</param> 
        /// <param name="transform">particle layer transform</param> 
        /// <param name="particle">pointer to the init particle</param> 
        /// <param name="delta">time since last particle emit time</param> 
        protected unsafe void InitParticle(XorshiftRandom random,
                                  Layer layer,
                                  ref EmitterContext emitterContext,
                                  in Vector2D origin,
                                  in Matrix2D transform,
                                  Particle7848008* particle,
                                  float delta)
        {
            Vector2D randomVector;
            Vector2D emitPosition;

            ref var emitter = ref layer.Emitter;
            float randomMultiplier;

            // Maps one random draw to a signed factor; with NextFloat in [0,1) it lies in (-1,1].
            // For example, LifeTime 2, LifeTimeVariance 0.5 and a draw of 0.25 give factor 0.5 and
            // a lifetime of 2.25 seconds.
            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomMultiplier;
            // The particle starts at keyframe 0 with no age, and it has no deltas yet; the caller
            // must run NextKeyFrame next so StepParticle animates toward keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D transformedEmitDirection = default;
            // Places the emit point between the context's current and previous positions by the
            // fraction delta: Position (10,0), PrevPosition (0,0) and delta 0.25 give (7.5,0).
            // Update passes the leftover part of the frame, so particles due earlier in the frame
            // start nearer the previous position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out transformedEmitDirection);
            Vector2D.Multiply(in transformedEmitDirection, delta, out transformedEmitDirection);

            Vector2D.Add(in emitterContext.Position, in transformedEmitDirection, out particle->EmitPosition);

            // The emitter function writes a shape offset into emitPosition, in emitter-local
            // units, before jitter and transform.
            layer.EmitterFunction.Emit(random,
                                       in layer.EmitterFunctionParameters,
                                       out emitPosition);

            randomVector.X = random.NextFloat();
            // Jitters by up to plus or minus PositionVariance, then shifts by the emitter position
            // relative to the layer origin.
            emitPosition.X += (randomVector.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitPosition.X += (emitter.EmitterPosition.X - origin.X);

            randomVector.Y = random.NextFloat();
            emitPosition.Y += (randomVector.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            emitPosition.Y += (emitter.EmitterPosition.Y - origin.Y);

            // Only the 2x2 part of the transform is applied, with no translation, because Position
            // is an offset from EmitPosition and not a world point.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            // Position stays relative to EmitPosition because StepParticle uses its direction from
            // zero for radial and tangential acceleration; the render position is rebuilt from the
            // two each step.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            // The emit angle is in degrees and goes through the same 2x2 transform, so launch
            // directions rotate and scale with the layer. After scaling by speed, Direction is the
            // particle's velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomMultiplier), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * randomMultiplier;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomMultiplier;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomMultiplier;

            // The inherited share of the context's velocity is added after the transform, so it is
            // not rotated or scaled by it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            // Each color channel blends keyframe 0 with the context color by ColorInheritance,
            // then adds variance: keyframe R 1, context R 0 and inheritance 0.25 give 0.75 before
            // variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomMultiplier;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomMultiplier;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomMultiplier;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomMultiplier;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            // Size blends the same way with SizeInheritance. RenderSize starts as a copy because
            // StepParticle adds turbulence only to the render copy.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomMultiplier;
            particle->RenderSizeX = particle->SizeX;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomMultiplier;
            particle->RenderSizeY = particle->SizeY;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomMultiplier;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomMultiplier;

            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            // This FrameSpeed may be replaced right away by NextKeyFrame when the first keyframe
            // animates Frame.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomMultiplier;
        }

        /// <summary>
        /// Updates the particles of the layer and emits new ones.
        /// </summary>
        /// <param name="layer">particle layer</param>
        /// <param name="random">random number generator(usuially XorshiftRandom)</param> 
        /// <param name="origin">particle layer origin point</param> 
        /// <param name="transform">particle layer transform</param>
        /// <param name="scale">particles layer scale</param>
        /// <param name="frameTime">time since last update(in milliseconds)</param>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime arrives in milliseconds; all particle timing below is in seconds.
            float deltaTimeInSeconds = frameTime * 0.001f;
            // Used only to turn a leftover time into a fraction of this frame for InitParticle.
            float reversDeltaTimeInSeconds = 1.0f / deltaTimeInSeconds;
            // Layer time drives the turbulence scroll in StepParticle.
            layer.ElapsedTime += deltaTimeInSeconds;
            
            // Pins the managed buffer so the particle pointers stay valid; none of them may be
            // kept after this block.
            fixed (byte* particleSlice = layer.ParticlesData)
            {
                Particle7848008* particle = (Particle7848008*)particleSlice;

                // Holds the scale-adjusted gravity and wind plus the layer time for this frame,
                // shared by every StepParticle call below.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (int j = 0; j < layer.ParticlesCount; j++)
                {
                    // True means the particle is still before its target keyframe's start, so it
                    // only needs a physics step.
                    if (ProcessLifeTime(&particle[j], layer.KeyFrames, deltaTimeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particle[j], deltaTimeInSeconds);
                        continue;
                    }
                    // A false result means the particle finished its last keyframe and cannot
                    // loop, so the last particle is copied into its slot and the count shrinks.
                    // The moved particle has not been processed yet, which is why j is stepped
                    // back below.
                    if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[j]))
                    {
                        layer.ParticlesCount--;
                        particle[j] = particle[layer.ParticlesCount];
                    }
                    else
                    {
                        // Undoes this frame's ageing, because the j-- below makes the loop revisit
                        // the particle and ProcessLifeTime adds the time again against the new
                        // keyframe. A particle can therefore pass several short keyframes in one
                        // frame. After a loop reset, the age goes to minus the frame time and
                        // comes back to 0.
                        particle[j].ElapsedTime -= deltaTimeInSeconds;
                    }
                    j--;
                }

                // The emitter function is prepared once per frame, before any Emit call in either
                // emission pass.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // A negative ParticleLimit becomes a large uint here and so falls back to
                // Capacity; clamping keeps every slot written below Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Burst emission: pending particles are created at the context's current
                    // position (delta 0) and are not stepped this frame. Any left when the limit
                    // is reached stay pending for the next Update.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particle[layer.ParticlesCount], 0.0f);
                        // Its result is not checked here; the particle is counted either way and
                        // is handled by the next Update's lifetime loop.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // EmissionRate acts as seconds between particles: EmitCount collects seconds and
                // each particle takes one rate's worth.
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += deltaTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                            continue;
                        // A Duration of -1 means the context emits over time with no end.
                        if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                            continue;
                        // The start and end percents are fractions of the context's lifetime; the
                        // defaults 0 and 1 skip the test. Start 0.2, end 0.5 and lifetime 4 allow
                        // emission only from 0.8 to 2 seconds.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // For example, rate 0.1, stored 0.05 and a 0.16 second frame give 0.21,
                        // which emits particles at leftovers 0.11 and 0.01 and stores 0.01.
                        float emitCount = emitterContext.EmitCount + deltaTimeInSeconds;
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            // The remaining emitCount is how long ago in this frame the particle
                            // was due. Times the reciprocal, it becomes the fraction InitParticle
                            // uses to place it between the previous and current positions.
                            emitCount -= emissionRate;
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particle[layer.ParticlesCount], emitCount * reversDeltaTimeInSeconds);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            // Each pass moves to the next keyframe and re-tests with zero extra
                            // time, so a leftover spanning several keyframes is consumed without
                            // ageing twice.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, 0);
                            // The slot is not counted and is reused by the next particle; the
                            // emission interval is still used up.
                            if (!kept)
                                continue;

                            // Steps the particle by its leftover time so it sits where it would be
                            // had it been emitted on time.
                            StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particle[layer.ParticlesCount], emitCount);
                            layer.ParticlesCount++;
                        }
                        // Only reached when the limit stopped the loop. The modulo drops the whole
                        // intervals that could not be emitted but keeps the phase: 0.35 with rate
                        // 0.1 leaves 0.05.
                        if (emitCount >= emissionRate)
                            emitCount = emitCount % emissionRate;
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Increments time and checks, whether this time is out of keyframe period.
        /// </summary>
        /// <param name="particle">check particle</param>
        /// <param name="timeInSeconds">time since last update</param>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // KeyFrameIndex already points at the target keyframe, since NextKeyFrame advances it.
            // LifeTime 2 and a target StartTimePercent of 0.5 keep this true until the particle is
            // 1 second old.
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;

        }

        /// <summary>
        /// Multiplies all physical parameters of a layer by current layer scale
        /// </summary>
        /// <param name="environment">original(layer) physics environment</param>
        /// <param name="scale">layer scale</param>
        /// <param name="context">storage for result</param>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are scaled by the layer scale; StepParticle reads the other physics
            // values straight from the unscaled environment.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Simulates the physical model of particle behavior.
        /// </summary>
        /// <param name="physicsEnvironment">physic environment of layer</param>
        /// <param name="context">physic environment of layer, scaled</param>
        /// <param name="particle">link on the current particle</param>
        /// <param name="timeInSeconds">time since last update</param>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            // Linear keyframe animation: NextKeyFrame chose these per-second deltas so each value
            // reaches its target at the next keyframe's start.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // The render size is reset from the base size each step, so the turbulence added at
            // the end does not build up over frames.
            particle->RenderSizeX = particle->SizeX;

            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // FrameSpeed is either the keyframe-derived rate or the emitter rate, as set by
            // NextKeyFrame.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D particleAccel = Vector2D.Zero;

            // If particle is not located in the center of emitter, apply radial and tangential acceleration.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                // Radial points away from the emit point, since Position is relative to it.
                // Tangential is radial turned a quarter turn clockwise: (1,0) gives (0,-1).
                Vector2D.Normalize(in particle->Position, out Vector2D radial);
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                particleAccel.X = radial.X + tangential.X;
                particleAccel.Y = radial.Y + tangential.Y;
            }

            particleAccel.X += context->Gravity.X;
            particleAccel.Y += context->Gravity.Y;

            Vector2D forceDirection;
            // The magnetic pull grows with the distance from the particle's world position to
            // MagneticPoint, like a spring, and is not scaled by the layer scale.
            forceDirection.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            forceDirection.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in particleAccel, in forceDirection, out particleAccel);

            Vector2D airDirection;
            // Air resistance opposes the velocity in proportion to it.
            airDirection.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airDirection.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in particleAccel, in airDirection, out particleAccel);

            // Velocity is updated before position, so the position step already uses the new
            // velocity.
            particle->Direction.X += particleAccel.X * timeInSeconds;
            particle->Direction.Y += particleAccel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and not through the velocity, so air resistance
            // does not damp it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // Render position is rebuilt from the base position. The blend, curve and turbulence
            // offsets below go only into the render copy and never feed back into the physics.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The weight is the particle's life fraction times BlendAlphaMultiplier: age 1,
            // LifeTime 4 and multiplier 2 give 0.5. After a loop reset the age, and so the weight,
            // restarts from zero.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime;
            blendAlpha *= physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            float time = particle->ElapsedTime / particle->LifeTime;
            // A cubic Bezier offset is sampled at the same life fraction and added on top.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, time, out Vector2D offset);
            Vector2D.Add(in particle->RenderPosition, in offset, out particle->RenderPosition);

            // The turbulence lookup point scrolls with layer time by TurbulenceEvolution, is
            // truncated to whole pixels and made non-negative.
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            // Tiles the map with mirroring: inflX counts whole widths and x becomes the position
            // inside the tile, and odd tiles are flipped to Width-1-x. With Width 4 and x 6: tile
            // 1, inside 2, flipped to 1.
            int inflX = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int inflY = y / physicsEnvironment.TurbulenceMapImageSize.Height;
            x -= inflX * physicsEnvironment.TurbulenceMapImageSize.Width;
            y -= inflY * physicsEnvironment.TurbulenceMapImageSize.Height;
            x += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (x << 1)) * (inflX & 1);
            y += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (y << 1)) * (inflY & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
            // is then held at full strength.
            float affect = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            affect = affect > 1.0f ? 1.0f : affect;

            // The map is read as one byte per pixel, row-major, Width by Height.
            byte* particleSlice = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D tempVector;
            tempVector.X = particleSlice[y * physicsEnvironment.TurbulenceMapImageSize.Width + x];
            // The Y sample reads the vertically mirrored row, so one map gives two different
            // values for the two axes.
            tempVector.Y = particleSlice[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - y) * physicsEnvironment.TurbulenceMapImageSize.Width + x];
            // Maps each byte from 0..255 to -1..1: 0 gives -1 and 255 gives 1.
            Vector2D.Multiply(in tempVector, 1.0f / 127.5f, out tempVector);
            Vector2D.Subtract(in tempVector, 1.0f, out tempVector);
            Vector2D.Multiply(in tempVector, physicsEnvironment.TurbulenceAffectPosition * affect, out Vector2D turbulenceOffset);
            Vector2D.Add(in particle->RenderPosition, in turbulenceOffset, out particle->RenderPosition);

            // The same noise scales the render size, which is then clamped so it never goes below
            // zero.
            float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * affect;
            particle->RenderSizeX += tempVector.X * turbulenceAffectSize;
            particle->RenderSizeX = particle->RenderSizeX > 0.0f ? particle->RenderSizeX : 0.0f;
            particle->RenderSizeY += tempVector.Y * turbulenceAffectSize;
            particle->RenderSizeY = particle->RenderSizeY > 0.0f ? particle->RenderSizeY : 0.0f;
        }


        /// <summary>
        /// Moves the particle on from its current keyframe and sets per-second deltas so each
        /// flagged property reaches the next keyframe's value, with variance, exactly at that
        /// keyframe's start time. When the last keyframe is done it loops back to keyframe 0 if
        /// Loopback allows, and otherwise returns false so Update removes the particle.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // If this is end of the live
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // And if loopback is disabled, or it has no lifetime, return false
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                // Otherwise, reset particle to the start point
                particle->KeyFrameIndex = 0;
                // Only index and age restart; color, size and other values carry on from where
                // they are, and the new deltas lead from there.
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties animate over this span.
            ParticlesFlags flags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;
            float reversTimeInSeconds;
            float randomMultiplier;

            ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the seconds left until the next keyframe starts: LifeTime 2, next
            // start 0.5 and age 0.4 give 1/0.6.
            reversTimeInSeconds = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
                float newValue = nextKeyframe.Color.R;
                // Delta is (target plus variance minus current) over the remaining time: current
                // 1, target 0.5 and 0.5 seconds left give -1 per second. An unflagged channel gets
                // 0 and holds its value.
                particle->DeltaColorR = (newValue + nextKeyframe.ColorVariance.R * randomMultiplier - particle->ColorR) * reversTimeInSeconds;
            }
            else
                particle->DeltaColorR = 0.0f;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
                float newValue = nextKeyframe.Color.G;
                particle->DeltaColorG = (newValue + nextKeyframe.ColorVariance.G * randomMultiplier - particle->ColorG) * reversTimeInSeconds;
            }
            else
                particle->DeltaColorG = 0.0f;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
                float newValue = nextKeyframe.Color.B;
                particle->DeltaColorB = (newValue + nextKeyframe.ColorVariance.B * randomMultiplier - particle->ColorB) * reversTimeInSeconds;
            }
            else
                particle->DeltaColorB = 0.0f;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
                float newValue = nextKeyframe.Color.A;
                particle->DeltaColorA = (newValue + nextKeyframe.ColorVariance.A * randomMultiplier - particle->ColorA) * reversTimeInSeconds;
            }
            else
                particle->DeltaColorA = 0.0f;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * randomMultiplier - particle->SizeX) * reversTimeInSeconds;
            }
            else
                particle->DeltaSizeX = 0.0f;

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (nextKeyframe.Size.Y + nextKeyframe.SizeVariance.Y * randomMultiplier - particle->SizeY) * reversTimeInSeconds;
            }
            else
                particle->DeltaSizeY = 0.0f;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (nextKeyframe.Rotate + nextKeyframe.RotateVariance * randomMultiplier - particle->Rotate) * reversTimeInSeconds;
            }
            else
                particle->DeltaRotate = 0.0f;

            // The random draw is taken before the branch, so both cases use up the same number of
            // draws. An unflagged span falls back to a fresh emitter FrameSpeed instead of
            // stopping.
            randomMultiplier = 1.0f - random.NextFloat() * 2.0f;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * randomMultiplier - particle->Frame) * reversTimeInSeconds;
            }
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomMultiplier;

            return true;
        }
    }
}
