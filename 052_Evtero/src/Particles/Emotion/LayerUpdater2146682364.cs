/*
 * Advances and spawns the particles of one layer each frame, storing them as fixed-size records
 * inside the layer's byte buffer. Update first ages every live particle, moving it to its next
 * keyframe or removing it when its keyframes run out, and steps the survivors' physics. It then
 * spawns burst particles queued on each emitter context, and then rate-driven particles from
 * accumulated time. InitParticle fills a new record from emitter settings, keyframe 0 and the
 * emitter context, NextKeyFrame sets per-second rates toward the next keyframe, and StepParticle
 * integrates those rates and forces. All of them draw from one shared random generator, so the
 * order of draws decides the outcome for a given generator state.
 */
namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Works on particles of type Particle15974472 only; the layer's ParticlesData bytes are read
    /// as an array of these records.
    /// </summary>
    public class LayerUpdater2146682364 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, which is the stride of the array Update builds over
        /// layer.ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle15974472);
            }
        }

        /// <summary>
        /// Fills a fresh particle record at the given slot. Position is kept as an offset from
        /// EmitPosition, and RenderPosition starts as their sum. delta is the fraction of the frame
        /// since the particle was due: 0 places it at the emitter's current position, and 1 places
        /// it at the previous one.
        /// </summary>
        protected unsafe void InitParticle(
            Evtero.Utils.XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle15974472* particle,
            float delta)
        {
            Vector2D v0;
            Vector2D v1;

            ref Emitter emitter = ref layer.Emitter;

            // Maps a draw r to 1 - 2r, which spans -1..1 when r lies in 0..1, so each variance is
            // applied symmetrically around its base value; the same mapping is used for every
            // variance below.
            float deltaV = 1.0f - random.NextFloat() * 2.0f;

            // particle lifetime
            particle->LifeTime =
                emitter.LifeTime + emitter.LifeTimeVariance * deltaV;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // calculate emit position with particles velocity
            Vector2D velocity = Vector2D.Zero;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,0),
            // PrevPosition (0,0) and delta 0.25 this gives (7.5,0), so older rate-emitted
            // particles start nearer the emitter's earlier location.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out velocity);
            Vector2D.Multiply(in velocity, delta, out velocity);

            Vector2D.Add(in emitterContext.Position, in velocity, out particle->EmitPosition);

            // generate random emitter funciton value
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out v1);

            // apply position variance
            v0.X = random.NextFloat();
            // The raw draws in v0 are kept, not just used for jitter, because the color mask
            // lookup below reuses them; a particle jittered to the right edge of the variance box
            // reads the mask's right edge.
            v1.X += (v0.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            v1.X += emitter.EmitterPosition.X - origin.X; // origin Inheritance

            v0.Y = random.NextFloat();
            v1.Y += (v0.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            v1.Y += emitter.EmitterPosition.Y - origin.Y; // origin Inheritance

            // Only the 2x2 linear part (A, B, C, D) of the transform is applied, rotating and
            // scaling the local offset; translation comes from EmitPosition instead.
            particle->Position.X = transform.A * v1.X + transform.B * v1.Y;
            particle->Position.Y = transform.C * v1.X + transform.D * v1.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // init angle
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            // Emitter angles are in degrees and are converted before taking cosine and sine,
            // giving a unit direction that the transform then rotates and scales.
            Evtero.Utils.MathHelper.CosSin(
                Evtero.Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * deltaV),
                out float cosV,
                out float sinV);

            particle->Direction.X = transform.A * cosV + transform.B * sinV;
            particle->Direction.Y = transform.C * cosV + transform.D * sinV;

            // init speed
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            // Direction holds the velocity: the transformed unit direction multiplied by this
            // speed, with inherited emitter velocity added afterwards.
            float speed = emitter.Speed + emitter.SpeedVariance * deltaV;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // radial acceleration
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * deltaV;

            // tangential acceleration
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * deltaV;

            // specify velocity inheritance
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // color mask
            int xMask = (int)(v0.X * (emitter.ColorMaskImageSize.Width - 1));
            int yMask = (int)(v0.Y * (emitter.ColorMaskImageSize.Height - 1));

            // Reads the 32-bit ARGB mask pixel at (xMask, yMask) in row-major order. With width 64
            // and v0.X of 0.5, xMask is (int)(0.5 * 63) = 31, so indices stay within 0..width-1
            // while v0 lies in 0..1.
            uint* colorMask = (uint*)(void*)(System.IntPtr)emitter.ColorMaskImage;
            colorMask += xMask + yMask * emitter.ColorMaskImageSize.Width;

            Color colorMaskTmp;
            colorMaskTmp.Argb = *colorMask;
            ColorF colorMaskF;
            // Each 8-bit channel is scaled to 0..1, so 255 becomes 1.0 and 0 becomes 0.0.
            colorMaskF.R = colorMaskTmp.R * (1.0f / 255.0f);
            colorMaskF.G = colorMaskTmp.G * (1.0f / 255.0f);
            colorMaskF.B = colorMaskTmp.B * (1.0f / 255.0f);
            colorMaskF.A = colorMaskTmp.A * (1.0f / 255.0f);

            deltaV = 1.0f - random.NextFloat() * 2.0f;

            // Channel value = keyframe color times mask, blended toward the emitter context color
            // by ColorInheritance, plus variance. With color 1.0, mask 0.5, context 0.2 and
            // inheritance 0.25: 0.5 * 0.75 + 0.2 * 0.25 = 0.425 before variance. The mask factor
            // is stored so NextKeyFrame can apply it to later keyframe targets.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance; // color inheritance
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * deltaV;

            // init g color
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance; // color inheritance
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * deltaV;

            // init b color
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance; // color inheritance
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * deltaV;

            // init a color
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance; // color inheritance
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * deltaV;

            // init width
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            // Sizes follow the color pattern without a mask: keyframe 0 size, blended toward the
            // context size by SizeInheritance, then variance.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance; // size inheritance
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * deltaV;

            // init height
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance; // size inheritance
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * deltaV;

            // init frame
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            // Frame and FrameSpeed are drawn here, but NextKeyFrame may replace FrameSpeed right
            // after emission.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * deltaV;

            // frame speed
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * deltaV;
        }

        /// <summary>
        /// Runs one frame for the layer in four stages: age and step existing particles, flush
        /// burst counts, then emit by rate. Particles spawned by rate are stepped by their own
        /// partial age, while burst particles are only initialized this frame.
        /// </summary>
        public override unsafe void Update(
            Layer layer,
            Evtero.Utils.XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            // frameTime is in milliseconds; 16 ms gives 0.016 s and an inverse of 62.5, used to
            // turn leftover emission time into a fraction of the frame.
            float timeInSeconds = frameTime * 0.001f;
            float timeInSecondsInv = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pins the byte buffer so the particle pointer stays valid while records are read and
            // written in place.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)particlesData;

                // One per-frame context on the stack shares the layer's elapsed time and the
                // scaled gravity and wind with every StepParticle call below.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;

                // transform physics environment parameters
                TransformPhysicsParameters(in layer.PhysicsEnvironment, scale, context);

                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // ProcessLifeTime adds the frame time and reports whether the particle is
                    // still short of its target keyframe. When it is not, the particle either
                    // advances a keyframe or is removed, and the same slot is examined again.
                    if (ProcessLifeTime(particles + particleIndex, layer.KeyFrames, timeInSeconds))
                    {
                        // process physics
                        StepParticle(in layer.PhysicsEnvironment, context, particles + particleIndex, timeInSeconds);
                    }
                    else
                    {
                        // compete, swap with last
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + particleIndex))
                        {
                            // swap with last
                            layer.ParticlesCount--;
                            // Removal copies the last live record into this slot, so particle
                            // order is not preserved. When this is already the last slot the copy
                            // is a self-assignment, and the loop then ends.
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The retry adds timeInSeconds again in ProcessLifeTime, so
                            // subtracting it here keeps the particle's age unchanged over the two
                            // passes. After a Loopback reset to 0 this gives -timeInSeconds, which
                            // the retry returns to 0.
                            particles[particleIndex].ElapsedTime -= timeInSeconds;
                        }

                        // Undoes the loop increment so the same index is processed again, either
                        // the moved-in record or the particle on its new keyframe.
                        particleIndex--;
                    }
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                // The spawn ceiling is the smaller of the environment limit and the buffer
                // capacity, so writes never pass the allocated records.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

                    // try emit
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // emit
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0.0f);

                        // Sets the rates from keyframe 0 toward keyframe 1; its result is ignored,
                        // so the particle is counted even when there is no keyframe to move to.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

                // EmissionRate acts as seconds per particle: accumulated time is spent in steps of
                // this size, and zero or less turns rate emission off.
                float emissionRate = environment.EmissionRate;

                if (emissionRate > 0.0f)
                {
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                        float emitterTimeInSeconds = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterTimeInSeconds < 0) continue;

                        // A Duration of -1 means the emitter emits for as long as it runs;
                        // otherwise emission stops once the context's elapsed time passes
                        // Duration.
                        if (environment.Duration == -1.0f || emitterTimeInSeconds <= environment.Duration)
                        {
                            float particlesCountF;

                            // since emitter is active
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                            {
                                // The emission window is a fraction of the context's lifetime;
                                // with LifeTime 4, start 0.25 and end 0.5, particles are emitted
                                // only between 1 s and 2 s. The window check is skipped when the
                                // window covers the full 0..1 range.
                                float emitElapsedTimeMin = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float emitElapsedTimeMax = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < emitElapsedTimeMin || emitterContext.ElapsedTime > emitElapsedTimeMax)
                                {
                                    continue;
                                }
                            }

                            // EmitCount carries unspent time between frames. Frames skipped by the
                            // window or the duration check return before the write below, so that
                            // time is not banked.
                            particlesCountF = emitterContext.EmitCount + timeInSeconds;

                            while (particlesCountF >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                particlesCountF -= emissionRate;
                                // The time left after this particle was due, as a fraction of the
                                // frame. With rate 0.005, carry 0.002 and frame 0.016, the budget
                                // 0.018 emits three particles at 0.013, 0.008 and 0.003 s of age,
                                // giving fractions 0.8125, 0.5 and 0.1875, and leaves 0.003
                                // carried.
                                float deltaV = particlesCountF * timeInSecondsInv;

                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, deltaV);

                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // The particle is aged and moved by the time that has passed since
                                // it was due, so particles emitted in one frame spread out instead
                                // of bunching together. If that time passes a keyframe, the
                                // particle moves on to its next keyframe as a live particle does,
                                // and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, particlesCountF);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, particlesCountF);
                                    layer.ParticlesCount++;
                                }
                            }

                            // When the particle limit stops the loop early, the backlog is cut
                            // below one interval; 0.018 with rate 0.005 becomes 0.003, so a full
                            // buffer does not build up a burst for later.
                            if (particlesCountF >= emissionRate)
                            {
                                particlesCountF %= emissionRate;
                            }

                            // The remainder, below one interval except where the limit was hit,
                            // becomes the next frame's starting budget.
                            emitterContext.EmitCount = particlesCountF;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe the particle is heading toward, whose start time is
        /// StartTimePercent * LifeTime. With LifeTime 2 and StartTimePercent 0.5 the particle stays
        /// in this segment until its age reaches 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }

        /// <summary>
        /// Applies the layer scale to gravity and wind once per frame, so every particle uses the
        /// same scaled values.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(
            in PhysicsEnvironment environment,
            in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Property rates are integrated linearly, and
        /// velocity and position by an Euler step. RenderPosition and the render sizes are rebuilt
        /// from scratch each call, so the blend, path and turbulence offsets never accumulate over
        /// frames.
        /// </summary>
        protected unsafe void StepParticle(
            in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context,
            Particle15974472* particle,
            float timeInSeconds)
        {
            // The rates come from NextKeyFrame and are per second, so a particle reaches each
            // keyframe's target values when its age reaches that keyframe's start time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // The render size is reset to the integrated size before turbulence is added below.
            particle->RenderSizeX = particle->SizeX;

            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            // specify radial, tangential accelerations
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D v0 = default;

                // Only reached for a nonzero offset, since a zero vector has no direction; radial
                // acceleration acts along the offset from the emit point.
                Vector2D.Normalize(particle->Position, out v0);

                // (y, -x) is the offset direction turned a quarter turn, so tangential
                // acceleration acts sideways to the radial one.
                Vector2D v1 = new Vector2D(v0.Y, -v0.X);

                v0.X *= particle->RadialAccel;
                v0.Y *= particle->RadialAccel;

                v1.X *= particle->TangentialAccel;
                v1.Y *= particle->TangentialAccel;

                acceleration.X = v0.X + v1.X;
                acceleration.Y = v0.Y + v1.Y;
            }

            // specify gravity
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D v2;

            // specify magnetic
            v2.X =
                (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X)
                * physicsEnvironment.MagneticForce;

            // The magnetic pull is proportional to the distance from the particle's absolute
            // position, EmitPosition plus Position, to MagneticPoint.
            v2.Y =
                (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y)
                * physicsEnvironment.MagneticForce;

            Vector2D.Add(in acceleration, in v2, out acceleration);

            // specify air resistance
            v2.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            v2.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            // Air resistance opposes the current velocity in proportion to its size, so with a
            // positive AirResistance the velocity decays.
            Vector2D.Add(in acceleration, in v2, out acceleration);

            // Velocity is updated before position, so the position step uses the new velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts the position directly instead of adding to velocity, so it gives a
            // constant drift without building up speed.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // The physical position is recomputed here; everything after this changes only what is
            // drawn.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // apply blend positin;
            float blendAmmount = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            // The amount grows with the age fraction; with BlendAlphaMultiplier 1 the drawn
            // position is mixed halfway toward BlendPosition at half the lifetime.
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendAmmount, out particle->RenderPosition);

            // apply cubic bezier path
            float t = particle->ElapsedTime / particle->LifeTime;

            Vector2D v3 = default;
            // The path offset is sampled at the age fraction, so t runs from 0 at emission toward
            // 1 at the end of the lifetime.
            Vector2D.CubicBezierInterpolation(
                physicsEnvironment.StartPoint,
                physicsEnvironment.CPoint1,
                physicsEnvironment.CPoint2,
                physicsEnvironment.EndPoint,
                t,
                out v3);

            Vector2D.Add(particle->RenderPosition, v3, out particle->RenderPosition);

            // apply turbulence
            int xPos = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            // The turbulence map is sampled at the drawn position shifted over time by
            // TurbulenceEvolution, which scrolls the field across the particles.
            int yPos = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are mirrored about zero before tiling.
            xPos = xPos < 0 ? -xPos : xPos;
            yPos = yPos < 0 ? -yPos : yPos;

            // Tile number and position within the tile, done by division so the remainder is
            // computed from it.
            int xPosDivTexWidth = xPos / physicsEnvironment.TurbulenceMapImageSize.Width;
            int yPosDivTexHeight = yPos / physicsEnvironment.TurbulenceMapImageSize.Height;

            xPos -= xPosDivTexWidth * physicsEnvironment.TurbulenceMapImageSize.Width;
            yPos -= yPosDivTexHeight * physicsEnvironment.TurbulenceMapImageSize.Height;

            // On odd tiles the coordinate is mirrored, so tiles alternate direction with no seams.
            // With width 64 and xPos 70: tile 1, remainder 6, giving 6 + (63 - 12) = 57. With xPos
            // 130: tile 2, so it stays 2.
            xPos += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xPos << 1)) * (xPosDivTexWidth & 1);
            yPos += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (yPos << 1)) * (yPosDivTexHeight & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of age and stays at
            // full strength afterwards.
            float fadeAmmount = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (fadeAmmount > 1.0f)
            {
                fadeAmmount = 1.0f;
            }

            byte* map = (byte*)(void*)(System.IntPtr)physicsEnvironment.TurbulenceMapImage;
            Vector2D v4;
            // The map has one byte per pixel. X reads pixel (x, y) and Y reads the same column
            // flipped vertically, so a single channel gives two different offsets.
            v4.X = *(map + xPos + yPos * physicsEnvironment.TurbulenceMapImageSize.Width);
            v4.Y = *(map + xPos + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - yPos) * physicsEnvironment.TurbulenceMapImageSize.Width);

            // Bytes map to -1..1: 0 becomes -1, 255 becomes 1, and 128 is near zero.
            Vector2D.Multiply(v4, 2.0f / 255.0f, out v4);
            Vector2D.Subtract(v4, 1.0f, out v4);
            Vector2D turbulenceOffset = default;
            Vector2D.Multiply(v4, physicsEnvironment.TurbulenceAffectPosition * fadeAmmount, out turbulenceOffset);
            Vector2D.Add(particle->RenderPosition, turbulenceOffset, out particle->RenderPosition);

            // apply turbulence size
            float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * fadeAmmount;

            // The same sampled values also jitter the render size, which is clamped so it never
            // becomes negative.
            particle->RenderSizeX += v4.X * turbulenceAffectSize;

            if (particle->RenderSizeX < 0.0f)
            {
                particle->RenderSizeX = 0.0f;
            }

            particle->RenderSizeY += v4.Y * turbulenceAffectSize;

            if (particle->RenderSizeY < 0.0f)
            {
                particle->RenderSizeY = 0.0f;
            }
        }

        /// <summary>
        /// Moves the particle from its current keyframe to the next one and sets each property's
        /// per-second rate so the property reaches the new keyframe's value by that keyframe's
        /// start time. It returns false when the particle has no next keyframe and should be
        /// removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(
            Evtero.Utils.XorshiftRandom random,
            in Emitter emitter,
            KeyFrame2[] keyframes,
            Particle15974472* particle)
        {
            // On the last keyframe the particle either ends or, when Loopback is set, starts again
            // at keyframe 0 with its age reset. A particle with no lifetime ends even with
            // Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Needing at least two keyframes ensures keyframes[1] exists after a loop back to
                // keyframe 0.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                // Resetting the age to 0 makes the next segment start again from the beginning of
                // the lifetime.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 previousKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // The flags of the keyframe being left decide which properties change over this
            // segment; the others get a rate of zero and hold their value.
            ParticlesFlags updateProperty = previousKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float inv;
            float deltaV;
            float deltaI;

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // inv is 1 over the seconds left until the new keyframe's start time; with LifeTime 2,
            // StartTimePercent 0.75 and age 1 it is 1 / 0.5 = 2.
            inv = currentKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime;
            inv = 1.0f / inv;

            if ((updateProperty & ParticlesFlags.ColorR) != 0)
            {
                deltaV = 1.0f - random.NextFloat() * 2.0f;

                // The target is scaled by the particle's color mask factor, so the mask tint set
                // at emission holds through every keyframe.
                deltaI = currentKeyFrame.Color.R * particle->ColorMaskR;

                // Rate = (target + variance - current) * inv. With current 0.2, target 0.8 and 0.5
                // s left the rate is 1.2 per second, and 0.5 s of steps reaches 0.8.
                particle->DeltaColorR = (deltaI + currentKeyFrame.ColorVariance.R * deltaV - particle->ColorR) * inv;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((updateProperty & ParticlesFlags.ColorG) != 0)
            {
                deltaV = 1.0f - random.NextFloat() * 2.0f;

                deltaI = currentKeyFrame.Color.G * particle->ColorMaskG;

                particle->DeltaColorG = (deltaI + currentKeyFrame.ColorVariance.G * deltaV - particle->ColorG) * inv;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((updateProperty & ParticlesFlags.ColorB) != 0)
            {
                deltaV = 1.0f - random.NextFloat() * 2.0f;

                deltaI = currentKeyFrame.Color.B * particle->ColorMaskB;

                particle->DeltaColorB = (deltaI + currentKeyFrame.ColorVariance.B * deltaV - particle->ColorB) * inv;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateProperty & ParticlesFlags.ColorA) != 0)
            {
                deltaV = 1.0f - random.NextFloat() * 2.0f;

                deltaI = currentKeyFrame.Color.A * particle->ColorMaskA;

                particle->DeltaColorA = (deltaI + currentKeyFrame.ColorVariance.A * deltaV - particle->ColorA) * inv;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((updateProperty & ParticlesFlags.SizeX) != 0)
            {
                deltaV = 1.0f - random.NextFloat() * 2.0f;

                // Size targets get variance but no mask or inheritance.
                particle->DeltaSizeX = (currentKeyFrame.Size.X + currentKeyFrame.SizeVariance.X * deltaV - particle->SizeX) * inv;

            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((updateProperty & ParticlesFlags.SizeY) != 0)
            {
                deltaV = 1.0f - random.NextFloat() * 2.0f;

                particle->DeltaSizeY = (currentKeyFrame.Size.Y + currentKeyFrame.SizeVariance.Y * deltaV - particle->SizeY) * inv;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }

            // This draw happens whether or not Frame is flagged, so the random sequence advances
            // by the same amount on both paths.
            deltaV = 1.0f - random.NextFloat() * 2.0f;

            if ((updateProperty & ParticlesFlags.Frame) != 0)
            {
                // When Frame is flagged, FrameSpeed is set to reach the target frame at the
                // keyframe time. Otherwise it is drawn again from the emitter's range.
                particle->FrameSpeed = (currentKeyFrame.Frame + currentKeyFrame.FrameVariance * deltaV - particle->Frame) * inv;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * deltaV;
            }

            return true;
        }
    }
}
