/*
 * Advances one particle layer each frame and spawns new particles. Each live particle also drives
 * an emitter context at the same index in the layer's BirthLayer. Update turns the millisecond
 * frame time into seconds and ages each particle with ProcessLifeTime. While the particle stays
 * inside its current key-frame segment, StepParticle integrates it; otherwise NextKeyFrame moves
 * it to the next segment, or it is swap-removed along with its BirthLayer context. New particles
 * come from burst counts on this layer's emitter contexts and then from timed emission, each built
 * by InitParticle followed by NextKeyFrame, up to the smaller of ParticleLimit and Capacity.
 */
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2127807997 : LayerUpdater
    {
        #region Properties

        /// <summary>
        /// Byte size of one particle record in the raw ParticlesData buffer.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get => sizeof(Particle13877320);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills a fresh particle from the emitter settings, key frame 0 and the emitting context.
        /// Delta is the fraction of this frame that has passed since the particle's birth: 0 for
        /// bursts, up to 1 for timed emission.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            var emitPosition = new Vector2D();
            ref var emitter = ref layer.Emitter;

            // Each property gets its own signed factor, so for a NextFloat in 0..1, v spans -1..1
            // and a variance is applied as plus or minus that amount.
            var v = 1.0f - random.NextFloat() * 2;

            // life time
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;

            // key frame index in life cycle
            (*particle).KeyFrameIndex = 0;

            // elapsed time in life cycle
            (*particle).ElapsedTime = 0;

            // emit position
            var direction = emitterContext.PrevPosition - emitterContext.Position;
            // Moves the emit point back from the context's current position toward its previous
            // one by delta. For example, delta 0.5 places the particle halfway along the context's
            // last step.
            direction *= delta;
            // EmitPosition is the absolute anchor; Position below is the offset from it that
            // physics changes.
            emitterContext.Position.Add(direction, out (*particle).EmitPosition);

            // emitter function
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var pos);

            // position with color mask coordinates
            emitPosition.X = random.NextFloat();
            // The same random X in 0..1 both jitters the position by up to plus or minus
            // PositionVariance.X and later picks the color mask column.
            pos.X += (emitPosition.X * 2 - 1) * emitter.PositionVariance.X;
            // Shifts the offset by the emitter's position relative to the layer origin before the
            // transform is applied.
            pos.X += emitter.EmitterPosition.X - origin.X;

            emitPosition.Y = random.NextFloat();
            pos.Y += (emitPosition.Y * 2 - 1) * emitter.PositionVariance.Y;
            // Same for Y, whose random value later picks the color mask row.
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * pos.X + transform.B * pos.Y;
            (*particle).Position.Y = transform.C * pos.X + transform.D * pos.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            v = 1.0f - random.NextFloat() * 2;
            // The launch angle in degrees, with its variance, becomes a unit vector, which is then
            // passed through the same 2x2 transform as the position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v), out var cos, out var sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            v = 1.0f - random.NextFloat() * 2;
            // Scaling the unit direction by the rolled speed turns Direction into a velocity.
            var speed = emitter.Speed + emitter.SpeedVariance * v;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // Radial and tangential acceleration are fixed per particle here and used by
            // StepParticle every step.
            v = 1.0f - random.NextFloat() * 2;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v;

            v = 1.0f - random.NextFloat() * 2;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps 0..1 to a pixel index 0..Width-1. With Width 64 and X 0.5, for instance, column
            // 31 results, truncated toward zero.
            var colorX = (int)(emitPosition.X * (emitter.ColorMaskImageSize.Width - 1));
            var colorY = (int)(emitPosition.Y * (emitter.ColorMaskImageSize.Height - 1));
            var imageData = (Color32*)emitter.ColorMaskImage;
            // Row-major addressing into the mask: column plus row times Width.
            imageData += colorX + colorY * emitter.ColorMaskImageSize.Width;
            // Key frame 0's color is tinted by the mask pixel and then blended with the context's
            // color by ColorInheritance (0 keeps its own, 1 copies the context). Variance is added
            // last. The mask channel is kept so NextKeyFrame can tint later targets the same way.
            ColorF colorMask = *imageData;

            // color
            v = 1.0f - random.NextFloat() * 2;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = colorMask.R;
            (*particle).ColorR *= colorMask.R;
            (*particle).ColorR = (*particle).ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * v;

            v = 1.0f - random.NextFloat() * 2;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = colorMask.G;
            (*particle).ColorG *= colorMask.G;
            (*particle).ColorG = (*particle).ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * v;

            v = 1.0f - random.NextFloat() * 2;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = colorMask.B;
            (*particle).ColorB *= colorMask.B;
            (*particle).ColorB = (*particle).ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * v;

            v = 1.0f - random.NextFloat() * 2;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = colorMask.A;
            (*particle).ColorA *= colorMask.A;
            (*particle).ColorA = (*particle).ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * v;

            // Size follows the color pattern but uses no mask. RenderSizeX starts equal to SizeX.
            v = 1.0f - random.NextFloat() * 2;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * v;
            (*particle).RenderSizeX = (*particle).SizeX;

            v = 1.0f - random.NextFloat() * 2;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * v;

            // This FrameSpeed holds only until the NextKeyFrame call that follows every
            // InitParticle, which sets it again.
            v = 1.0f - random.NextFloat() * 2;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
        }

        /// <summary>
        /// The processing order inside the pinned buffer is: update live particles, then burst
        /// emission, then rate emission.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Frame time arrives in milliseconds; 16 ms becomes 0.016 s.
            var timeInSeconds = frameTime * 0.001f;
            // Used to turn leftover emission time into the 0..1 delta that InitParticle expects.
            var invTimeInSeconds = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pins the byte buffer so the particle pointers stay valid for the whole update.
            fixed (byte* layerPointer = layer.ParticlesData)
            {
                var particles_array = (Particle13877320*)layerPointer;
                // Each particle of this layer owns the context at the same index in BirthLayer, so
                // that layer's emitters follow these particles.
                var src_layer = layer.BirthLayer;
                var physics_context = stackalloc PhysicsEnvironmentContext[1];
                physics_context->ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are scaled once per frame, not per particle.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physics_context);

                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle's age stays below the start time of the key frame it
                    // is heading to.
                    if (ProcessLifeTime(particles_array + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physics_context, particles_array + i, timeInSeconds);
                    }
                    else
                    {
                        // Crossing a segment boundary either starts the next segment or, when
                        // NextKeyFrame returns false, ends the particle.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles_array + i))
                        {
                            src_layer.RemoveEmitter(i);

                            // Swap-removal: the last live particle fills slot i, so the order of
                            // the array is not kept.
                            layer.ParticlesCount--;
                            particles_array[i] = particles_array[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime just added, because the repeated
                            // pass adds it again. Overshoot past the boundary is kept this way;
                            // after a loopback the clock goes 0, then minus t, then back to 0.
                            particles_array[i].ElapsedTime -= timeInSeconds;
                        }

                        // Reprocesses slot i, which now holds either the same particle in its new
                        // segment or the particle swapped in from the end.
                        i--;
                        continue;
                    }

                    // update emitter
                    ref var emitter = ref src_layer.EmitterContexts[i];
                    // The context's old position becomes PrevPosition, which InitParticle uses to
                    // spread the births of child particles along the last step.
                    emitter.PrevPosition = emitter.Position;
                    emitter.Position = particles_array[i].RenderPosition;
                    emitter.Direction = particles_array[i].Direction;
                    emitter.Color.R = particles_array[i].ColorR;
                    emitter.Color.G = particles_array[i].ColorG;
                    emitter.Color.B = particles_array[i].ColorB;
                    emitter.Color.A = particles_array[i].ColorA;
                    emitter.Size.X = particles_array[i].RenderSizeX;
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                // init particles
                var emitters = layer.EmitterContexts;
                // A negative ParticleLimit becomes a huge value after the uint cast and is then
                // clamped to Capacity.
                var particlesCountLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particlesCountLimit > layer.Capacity)
                {
                    particlesCountLimit = layer.Capacity;
                }

                // Bursts: each context emits its pending EmitParticleCount at once. Whatever
                // exceeds the limit stays pending for later frames.
                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitter = ref emitters[i];

                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particlesCountLimit)
                    {
                        // Delta 0 places burst particles at the context's current position.
                        InitParticle(random, layer, ref emitter, origin, transform, particles_array + layer.ParticlesCount, 0.0f);
                        // Sets up the first segment, moving KeyFrameIndex from 0 to 1 and
                        // computing the per-second deltas.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles_array + layer.ParticlesCount);

                        // request emitter
                        ref var src_emitter = ref src_layer.AddEmitter();

                        // update emitter
                        src_emitter.Position = particles_array[layer.ParticlesCount].RenderPosition;
                        // A new particle has not moved yet, so the child context's previous and
                        // current positions match.
                        src_emitter.PrevPosition = src_emitter.Position;
                        src_emitter.Direction = particles_array[layer.ParticlesCount].Direction;
                        src_emitter.Color.R = particles_array[layer.ParticlesCount].ColorR;
                        src_emitter.Color.G = particles_array[layer.ParticlesCount].ColorG;
                        src_emitter.Color.B = particles_array[layer.ParticlesCount].ColorB;
                        src_emitter.Color.A = particles_array[layer.ParticlesCount].ColorA;
                        src_emitter.Size.X = particles_array[layer.ParticlesCount].RenderSizeX;
                        // The child context starts with the birth layer's own initial burst count
                        // and an empty emission accumulator.
                        src_emitter.EmitParticleCount = src_layer.EmitterEnvironment.InitialParticleCount;
                        src_emitter.EmitCount = 0;
                        src_emitter.LifeTime = particles_array[layer.ParticlesCount].LifeTime;
                        // A failed probability roll sets the clock to float.MinValue, so adding
                        // frame times never brings it back to zero.
                        src_emitter.ElapsedTime = random.NextFloat() <= src_layer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the number of seconds between emissions, not as a count
                // per second.
                var emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0.0f)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitter = ref emitters[i];

                        emitter.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitter.ElapsedTime < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 means the context emits for as long as it exists.
                        if (emitterEnvironment.Duration != -1.0f && emitter.ElapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window check is skipped for the full default window of 0 to 1.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            // The window is a fraction of the context's own LifeTime. With
                            // LifeTime 2, StartEmitTimePercent 0.25 and EndEmitTimePercent 0.5, it
                            // emits only between 0.5 s and 1 s.
                            var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
                            var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitter.LifeTime;

                            if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries time left over from earlier frames into this one.
                        var elapsedTime = emitter.EmitCount + timeInSeconds;

                        // Example: period 0.01, frame 0.016, carried 0.005 gives 0.021. Particles
                        // are born with 0.011 and 0.001 s of age left in the frame, and 0.001 is
                        // carried into the next frame.
                        while (elapsedTime >= emissionRate && layer.ParticlesCount < particlesCountLimit)
                        {
                            elapsedTime -= emissionRate;
                            // The remaining time divided by the frame time is how far back in the
                            // frame the birth happened. For example, 0.011 / 0.016 = 0.6875,
                            // closer to PrevPosition.
                            InitParticle(random, layer, ref emitter, origin, transform, particles_array + layer.ParticlesCount, elapsedTime * invTimeInSeconds);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles_array + layer.ParticlesCount);

                            // Ages the new particle by the part of the frame it has lived. If that
                            // already passes its first segment, the particle is not counted and
                            // its slot is reused.
                            if (ProcessLifeTime(particles_array + layer.ParticlesCount, layer.KeyFrames, elapsedTime))
                            {
                                // request emitter
                                ref var src_emitter = ref src_layer.AddEmitter();

                                // update emitter
                                src_emitter.PrevPosition = particles_array[layer.ParticlesCount].RenderPosition;
                                // Catches the particle up by its partial-frame age. The position
                                // before this step serves as the child's PrevPosition.
                                StepParticle(layer.PhysicsEnvironment, physics_context, particles_array + layer.ParticlesCount, elapsedTime);

                                // update emitter
                                src_emitter.Position = particles_array[layer.ParticlesCount].RenderPosition;
                                src_emitter.Direction = particles_array[layer.ParticlesCount].Direction;
                                src_emitter.Color.R = particles_array[layer.ParticlesCount].ColorR;
                                src_emitter.Color.G = particles_array[layer.ParticlesCount].ColorG;
                                src_emitter.Color.B = particles_array[layer.ParticlesCount].ColorB;
                                src_emitter.Color.A = particles_array[layer.ParticlesCount].ColorA;
                                src_emitter.Size.X = particles_array[layer.ParticlesCount].RenderSizeX;
                                src_emitter.EmitParticleCount = src_layer.EmitterEnvironment.InitialParticleCount;
                                // Zero or negative: minus the part of this frame before the birth,
                                // for example 0.011 - 0.016 = -0.005.
                                src_emitter.EmitCount = elapsedTime - timeInSeconds;
                                src_emitter.LifeTime = particles_array[layer.ParticlesCount].LifeTime;
                                src_emitter.ElapsedTime = random.NextFloat() <= src_layer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the particle limit stopped the loop. Whole periods are
                        // dropped instead of building a backlog; for example, 0.035 with period
                        // 0.01 keeps 0.005.
                        if (elapsedTime >= emissionRate)
                        {
                            elapsedTime %= emissionRate;
                        }

                        emitter.EmitCount = elapsedTime;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still inside its current
        /// segment.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            // KeyFrameIndex already points at the target key frame, so its StartTimePercent times
            // LifeTime is the end of the segment.
            return ((*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime);
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are scaled by the layer scale into the per-frame context.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// One explicit step: linear property deltas, then forces into velocity, then velocity and
        /// wind into the offset from EmitPosition.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            // color
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            var force = Vector2D.Zero;

            // An offset of zero has no direction to normalize, so radial and tangential force are
            // skipped.
            if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
            {
                // radial acceleration
                Vector2D.Normalize((*particle).Position, out var given_pos);
                // Rotates the outward unit vector a quarter turn, from (x, y) to (y, -x), to get
                // the tangent.
                var given_tangential = new Vector2D(given_pos.Y, -given_pos.X);

                given_pos.X *= (*particle).RadialAccel;
                given_pos.Y *= (*particle).RadialAccel;

                given_tangential.X *= (*particle).TangentialAccel;
                given_tangential.Y *= (*particle).TangentialAccel;

                force.X = given_pos.X + given_tangential.X;
                force.Y = given_pos.Y + given_tangential.Y;
            }

            // gravity
            force.X += context->Gravity.X;
            // Gravity is added as an acceleration on every step, whatever the offset.
            force.Y += context->Gravity.Y;

            // magnetic
            Vector2D magnetic;
            // The pull toward MagneticPoint grows with the distance from the particle's absolute
            // position, like a spring with strength MagneticForce.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(force, magnetic, out force);

            // air resistance
            var air = new Vector2D();
            // Drag opposes velocity in proportion to AirResistance.
            air.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            air.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            // Velocity is updated first, so the position step uses the new velocity. Wind moves
            // the position directly and never builds up as velocity.
            Vector2D.Add(force, air, out force);

            // update direction
            (*particle).Direction.X += force.X * timeInSeconds;
            (*particle).Direction.Y += force.Y * timeInSeconds;

            // update particle position
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += context->Wind.X * timeInSeconds;
            (*particle).Position.Y += context->Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // blend
            var blendAlpha = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // Blend and path change only RenderPosition and leave Position alone, so they do not
            // add up across frames. For example, at half its life with multiplier 1, the weight is
            // 0.5.
            Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out (*particle).RenderPosition);

            // path
            var pathAlpha = (*particle).ElapsedTime / (*particle).LifeTime;
            // The Bezier point at the particle's life fraction is added as an offset on top of the
            // physics position.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, pathAlpha, out var path);
            Vector2D.Add((*particle).RenderPosition, path, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Enters the next segment and computes the per-second change that carries each flagged
        /// property from its current value to the next key frame's value exactly when that key
        /// frame starts.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // On the last key frame the particle either expires (false) or, with loopback,
            // restarts at key frame 0 with its clock reset to zero. A particle with no lifetime
            // expires even with Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // A particle with a single key frame always expires here.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                {
                    return false;
                }
                else
                {
                    (*particle).KeyFrameIndex = 0;
                    (*particle).ElapsedTime = 0.0f;
                }
            }

            ref var currentKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The flags of the key frame being left decide which properties change during the new
            // segment.
            var updateFlags = currentKeyFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            ref var nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The reciprocal of the seconds left until the next key frame begins. With LifeTime 2,
            // StartTimePercent 0.5 and age 0.5, for example, 0.5 s remain and dt is 2.
            var dt = 1.0f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                // For example, ColorR 0.2 moving toward a target of 1.0 over 0.5 s gives a change
                // of 1.6 per second.
                var v = 1.0f - random.NextFloat() * 2;
                // The target color is tinted by the mask channel stored at birth, matching how the
                // initial color was tinted.
                var keyValue = nextKeyFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = (keyValue + nextKeyFrame.ColorVariance.R * v - (*particle).ColorR) * dt;
            }
            else
            {
                (*particle).DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                var v = 1.0f - random.NextFloat() * 2;
                var keyValue = nextKeyFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = (keyValue + nextKeyFrame.ColorVariance.G * v - (*particle).ColorG) * dt;
            }
            else
            {
                (*particle).DeltaColorG = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                var v = 1.0f - random.NextFloat() * 2;
                var keyValue = nextKeyFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = (keyValue + nextKeyFrame.ColorVariance.B * v - (*particle).ColorB) * dt;
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                var v = 1.0f - random.NextFloat() * 2;
                var keyValue = nextKeyFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = (keyValue + nextKeyFrame.ColorVariance.A * v - (*particle).ColorA) * dt;
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }

            // Properties without their flag get a zero change and hold their value through the
            // segment.
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                var v = 1.0f - random.NextFloat() * 2;
                (*particle).DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * v - (*particle).SizeX) * dt;
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }

            // Drawn before the branch, so one random value is always used for the frame, with or
            // without the flag.
            var v2 = 1.0f - random.NextFloat() * 2;

            // With the flag, FrameSpeed is set to reach the target frame at the boundary; without
            // it, the emitter's speed and variance are rolled again.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * v2 - (*particle).Frame) * dt;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v2;
            }

            return true;
        }

        #endregion
    }
}
