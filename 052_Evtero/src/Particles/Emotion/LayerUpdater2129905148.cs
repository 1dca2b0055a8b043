/*
 * Advances one particle layer by a frame and spawns new particles into the layer's raw particle
 * buffer. Update pins ParticlesData as an array of Particle15974472 records and ages each live
 * particle with ProcessLifeTime. A particle that is still inside its current keyframe segment is
 * integrated by StepParticle. Otherwise NextKeyFrame either retargets it to the next keyframe or
 * it is removed. Emission then runs in two passes: pending counts queued on each EmitterContext,
 * then time-based emission. Every new particle goes through InitParticle, then NextKeyFrame, so
 * its per-second deltas are set before it is stepped.
 */
namespace Evtero.Particles.Emotion
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Diagnostics.CodeAnalysis;
    using Evtero;
    using Evtero.Utils;

    // <Evtero.LayerUpdaterGenerator>
    public unsafe class LayerUpdater2129905148
        : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, which is also the stride Update relies on when it
        /// reinterprets ParticlesData as a Particle15974472 array.
        /// </summary>
        public override int ParticleSize
        {
            get
            {
                return sizeof(Particle15974472);
            }
        }

        /// <summary>
        /// Fills a fresh particle from the emitter settings, keyframe 0 and the emitter context.
        /// Each spread term uses r = 1 - 2·NextFloat(), so a NextFloat in [0,1) gives r in (-1,1].
        /// delta is the fraction of the frame that has passed since the particle's birth: 0 spawns
        /// at the context's current Position, 1 spawns at PrevPosition.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D position, colorMaskCoord = default;
            float random1;
            ref Emitter emitter = ref layer.Emitter;

            random1 = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random1;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D deltaPosition;
            // EmitPosition = Position + (PrevPosition - Position)·delta. For example, delta 0.25
            // places the particle a quarter of the way back along the emitter's last move.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            
            // The two uniform fractions drawn here do double duty: they jitter the spawn offset
            // within ±PositionVariance and later pick the color-mask pixel. The mask is therefore
            // sampled at the particle's relative spot inside the variance box.
            colorMaskCoord.X = random.NextFloat();
            position.X += (colorMaskCoord.X * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            colorMaskCoord.Y = random.NextFloat();
            position.Y += (colorMaskCoord.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2×2 part of the transform (A B / C D) is applied, so the offset can be
            // rotated or scaled but is not translated. Position stays relative to EmitPosition,
            // and RenderPosition is their sum.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            random1 = 1f - random.NextFloat() * 2f;
            // Angle is in degrees. The unit direction is passed through the same 2×2 transform,
            // scaled by the randomized speed, and then gets SpeedInheritance times the context's
            // velocity added.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random1), out float cosAngle, out float sinAngle);
            particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
            particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;

            random1 = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * random1;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            random1 = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random1;

            random1 = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random1;

            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps the fractions to pixel indices in 0..Size-1, so 0.5 on a 64-wide mask gives
            // column 31. The pixel is then read row-major at U + V·Width, and each channel is
            // scaled by Const.InvertUInt8.
            int colorMaskU = (int)(colorMaskCoord.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorMaskV = (int)(colorMaskCoord.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* colorMaskColor = (uint*)(void*)emitter.ColorMaskImage;
            colorMaskColor += colorMaskU + colorMaskV * emitter.ColorMaskImageSize.Width;
            Color color; color.Argb = *colorMaskColor;
            ColorF colorMask;
            colorMask.R = color.R * Const.InvertUInt8;
            colorMask.G = color.G * Const.InvertUInt8;
            colorMask.B = color.B * Const.InvertUInt8;
            colorMask.A = color.A * Const.InvertUInt8;

            random1 = 1f - random.NextFloat() * 2f;
            // Each channel is keyframe-0 color times the mask, blended with the context color by
            // ColorInheritance, plus variance. For example, R 1 with mask 0.5, inheritance 0.25
            // and context 0.8 gives 0.5·0.75 + 0.8·0.25 = 0.575. The mask is also stored so
            // NextKeyFrame can apply it to later targets.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random1;

            random1 = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random1;

            random1 = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random1;

            random1 = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random1;

            random1 = 1f - random.NextFloat() * 2f;
            // Size follows the same inherit-then-spread pattern as color but without a mask.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random1;

            random1 = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * random1;

            random1 = 1f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random1;

            random1 = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random1;
        }

        /// <summary>
        /// frameTime is in milliseconds and converted to seconds. invertTimeInSeconds turns a
        /// leftover time into the delta fraction InitParticle expects.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds, invertTimeInSeconds;
            uint emitParticleLimit;
            KeyFrame2[] keyFrames;
            EmitterContext[] emitterContexts;
            ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
            float emissionRateCap;

            timeInSeconds = frameTime * 0.001f;
            invertTimeInSeconds = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;
            // The buffer is pinned for the whole update because particles are read and written
            // through raw pointers.
            fixed (byte* particlesDataPtr = layer.ParticlesData)
            {
                Particle15974472* particles;
                PhysicsEnvironmentContext* context;
                particles = (Particle15974472*)particlesDataPtr;

                // Gravity and wind scaled by the layer's scale live in a one-element stack context
                // that StepParticle reads for every particle this frame.
                context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                // Update state
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime has already added the frame time. True means the particle is
                    // still short of its target keyframe's start time, so it is integrated.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds) == true)
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }
                    else if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]) == false)
                    {
                        // No further keyframe: the last live particle is copied into this slot and
                        // i is decremented, so the moved particle is still aged this frame.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                        i--;
                    }
                    else
                    {
                        // Retargeted: the time added by ProcessLifeTime is taken back and i is
                        // decremented. The same particle is then reprocessed against its new
                        // keyframe without counting the frame twice.
                        particles[i].ElapsedTime -= timeInSeconds;
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // Remark: Emit existing particles
                keyFrames = layer.KeyFrames;
                emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity so that particles[ParticlesCount] never points
                // past the buffer.
                emitParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (emitParticleLimit > layer.Capacity)
                    emitParticleLimit = layer.Capacity;
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Queued particles spawn at the context's current position with delta 0. They
                    // are not stepped this frame. Whatever the limit prevents stays in
                    // EmitParticleCount for a later frame.
                    for (; emitterContext.EmitParticleCount > 0
                        && layer.ParticlesCount < emitParticleLimit; emitterContext.EmitParticleCount--)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, in layer.Emitter, keyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                    }
                }

                // Remark: Emit new particles
                emissionRateCap = environment.EmissionRate;
                // EmissionRate is used as seconds per particle. EmitCount accumulates time, and
                // each full interval yields one particle. A rate of 0 or less disables this pass.
                if (emissionRateCap > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        float currentElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (currentElapsedTime < 0)
                            continue;
                        // A Duration of -1 means no time limit. Otherwise the context stops
                        // emitting once its elapsed time passes Duration.
                        if (environment.Duration != -1f && currentElapsedTime > environment.Duration)
                            continue;

                        // With the default window of 0 to 1 the check is skipped. Otherwise
                        // emission is allowed only while the context's elapsed time lies between
                        // the given percentages of its LifeTime.
                        if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                        {
                            float firstEmitLifeTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float lastEmitLifeTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < firstEmitLifeTime || emitterContext.ElapsedTime > lastEmitLifeTime)
                                continue;
                        }

                        // Example: interval 0.1, stored 0.05, frame 0.16 gives 0.21. The first
                        // particle leaves 0.11 and is born 0.11 s ago, so its delta is 0.11/0.16.
                        // The second leaves 0.01, and 0.01 carries over.
                        float currentEmitCount = emitterContext.EmitCount + timeInSeconds;
                        while (currentEmitCount >= emissionRateCap
                            && layer.ParticlesCount < emitParticleLimit)
                        {
                            currentEmitCount -= emissionRateCap;
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], currentEmitCount * invertTimeInSeconds);
                            NextKeyFrame(random, in layer.Emitter, keyFrames, &particles[layer.ParticlesCount]);
                            // The new particle is aged and stepped by the time since its birth. If
                            // that already passes its target keyframe, ParticlesCount is not
                            // advanced and the slot is reused.
                            if (ProcessLifeTime(&particles[layer.ParticlesCount], keyFrames, currentEmitCount))
                            {
                                StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], currentEmitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        // Reached only when the particle limit stopped the loop. It drops the
                        // whole intervals that could not be spent, so the backlog stays under one
                        // interval.
                        if (currentEmitCount >= emissionRateCap)
                            currentEmitCount %= emissionRateCap;

                        emitterContext.EmitCount = currentEmitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and compares against the start of the keyframe at KeyFrameIndex, which
        /// NextKeyFrame has already advanced to the target. For example, LifeTime 2 with
        /// StartTimePercent 0.5 gives a boundary at 1 s.
        /// </summary>
        protected bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Both vectors are multiplied by scale so the forces match the layer's scale.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Applies one explicit step. Color and size move linearly by their deltas. Velocity is
        /// updated before position, so position uses the new velocity.
        /// </summary>
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            // Radial acceleration points along the normalized offset from EmitPosition, and
            // tangential acceleration along its perpendicular (y, -x). Both are skipped at an
            // exact zero offset, where there is no direction to normalize.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D radialAccel;
                Vector2D tangentialAccel;
                Vector2D.Normalize(in particle->Position, out radialAccel);
                tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);
                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;
                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;
                acceleration.X = radialAccel.X + tangentialAccel.X;
                acceleration.Y = radialAccel.Y + tangentialAccel.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            
            Vector2D magneticAccel;
            // Magnetic pull grows linearly with the distance from the particle's absolute position
            // to MagneticPoint. Air resistance is a drag proportional to the current velocity.
            magneticAccel.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAccel.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticAccel, out acceleration);
            
            Vector2D airResistance;
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts position directly and is not added to velocity, so it does not
            // accumulate as speed.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            
            // Render position is mixed toward BlendPosition by the fraction of life elapsed times
            // BlendAlphaMultiplier. This affects only RenderPosition, not the simulated Position.
            float blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);

            // t is the fraction of life elapsed, so a particle 0.5 s into a 2 s life takes the
            // Bézier point at t = 0.25 as an extra render offset.
            float t = particle->ElapsedTime / particle->LifeTime;
            Vector2D bezierPosition;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out bezierPosition);
            Vector2D.Add(in particle->RenderPosition, in bezierPosition, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to the next keyframe segment and sets per-second deltas. Each enabled
        /// property then reaches the next keyframe's spread value exactly at that keyframe's start
        /// time. It returns false only at the last keyframe when looping is off, there are fewer
        /// than two keyframes, or LifeTime is not positive.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;
                else
                {
                    // Looping restarts the particle's age and targets keyframe 1 from its current
                    // values.
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0f;
                }
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // This is the reciprocal of the time left until the next keyframe. Example: ColorA at
            // 1 targeting 0, with the next start at 0.5·2 = 1 s and age 0, gives a DeltaColorA of
            // -1 per second.
            float invertTime = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float random1;
            
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;
                // Target colors are multiplied by the particle's stored mask, so the mask tint
                // persists across keyframes. A property whose flag is clear gets a delta of 0 and
                // holds its value.
                float spreadColor = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (spreadColor + nextKeyFrame.ColorVariance.R * random1 - particle->ColorR) * invertTime;
            }
            else particle->DeltaColorR = 0;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;
                float spreadColor = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (spreadColor + nextKeyFrame.ColorVariance.G * random1 - particle->ColorG) * invertTime;
            }
            else particle->DeltaColorG = 0;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;
                float spreadColor = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (spreadColor + nextKeyFrame.ColorVariance.B * random1 - particle->ColorB) * invertTime;
            }
            else particle->DeltaColorB = 0;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;
                float spreadColor = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (spreadColor + nextKeyFrame.ColorVariance.A * random1 - particle->ColorA) * invertTime;
            }
            else particle->DeltaColorA = 0;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * random1 - particle->SizeX) * invertTime;
            }
            else particle->DeltaSizeX = 0;

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                random1 = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * random1 - particle->SizeY) * invertTime;
            }
            else particle->DeltaSizeY = 0;

            // The random value is drawn before the flag check, so one value is consumed on both
            // branches. Without the Frame flag, FrameSpeed is re-rolled from the emitter rather
            // than aimed at a keyframe frame.
            random1 = 1f - random.NextFloat() * 2f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * random1 - particle->Frame) * invertTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random1;
            }

            return true;
        }
    }
    // </Evtero.LayerUpdaterGenerator>
}
