/*
 * Simulates one layer of particles stored as packed Particle14139464 records inside the layer's
 * byte buffer. Update first ages each live particle. One still inside its current keyframe is
 * moved by StepParticle, one that reaches a keyframe is retargeted by NextKeyFrame, and one past
 * its last keyframe is removed and turned into a new emitter context on the layer's death layer.
 * It then emits burst particles and, when EmissionRate is positive, timed particles from each
 * emitter context. InitParticle builds each new particle and NextKeyFrame gives it its first
 * keyframe targets. The particle count stays within the lower of ParticleLimit and Capacity.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2128070142 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the stride at which Update reads ParticlesData as an
        /// array of Particle14139464.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle14139464);

        /// <summary>
        /// Fills a fresh particle from the emitter settings, the first keyframe and the spawning
        /// emitter context. delta places it along the context's movement this frame: 0 puts it at
        /// Position, 1 at PrevPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer,
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464 * particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            // Each "1 - NextFloat() * 2" turns a random value t into a symmetric factor, so t =
            // 0.25 gives 0.5 and t = 0.75 gives -0.5, scaling the matching variance either way
            // around the base value.
            float temp = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D tempVector, emitterPoint;
            Vector2D deltaMovement;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,0),
            // PrevPosition (0,0) and delta 0.25 this gives (7.5,0), so particles emitted earlier
            // in the frame sit nearer where the emitter was.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out deltaMovement);
            Vector2D.Multiply(deltaMovement, delta, out deltaMovement);
            Vector2D.Add(emitterContext.Position, deltaMovement, out particle->EmitPosition);

            // Emit position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitterPoint);

            // This random value both jitters X inside PositionVariance and later picks the color
            // mask column, so a particle's mask color matches where it landed inside the variance
            // box. The Y value does the same for the row.
            tempVector.X = random.NextFloat();
            emitterPoint.X += (tempVector.X * 2 - 1) * emitter.PositionVariance.X;
            emitterPoint.X += emitter.EmitterPosition.X - origin.X;

            tempVector.Y = random.NextFloat();
            emitterPoint.Y += (tempVector.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitterPoint.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so the local offset is rotated and
            // scaled but never translated. Position stays relative to EmitPosition.
            particle->Position.X = transform.A * emitterPoint.X + transform.B * emitterPoint.Y;
            particle->Position.Y = transform.C * emitterPoint.X + transform.D * emitterPoint.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction                
            temp = 1 - random.NextFloat() * 2;
            // Angle and AngleVariance are in degrees. The unit vector is transformed like the
            // position offset, then scaled by speed below.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * temp), out float cs, out float ss);

            particle->Direction.X = transform.A * cs + transform.B * ss;
            particle->Direction.Y = transform.C * cs + transform.D * ss;

            // Speed
            temp = 1 - random.NextFloat() * 2;

            float speed = emitter.Speed + emitter.SpeedVariance * temp;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Radial accel
            temp = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * temp;

            // Tangential accel
            temp = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * temp;

            // The inherited emitter velocity is added after the transform, so it is not rotated or
            // scaled by it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps the 0..1 random values onto pixel indices 0..Width-1 and 0..Height-1. With a
            // width of 9 and a value of 0.5, the column is (int)(0.5 * 8) = 4.
            int colorMaskPixelX = (int)(tempVector.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorMaskPixelY = (int)(tempVector.Y * (emitter.ColorMaskImageSize.Height - 1));

            unsafe
            {
                // The mask image is read as row-major 32-bit ARGB pixels with a row stride of
                // Width pixels.
                uint* colorMaskPixels = (uint*)emitter.ColorMaskImage;
                colorMaskPixels += colorMaskPixelX + colorMaskPixelY * emitter.ColorMaskImageSize.Width;

                Color maskColorMark;
                maskColorMark.Argb = *colorMaskPixels;

                ColorF maskColor;
                // Byte channels are scaled to 0..1 so the mask multiplies keyframe colors
                // directly.
                maskColor.R = maskColorMark.R * (1 / 255f);
                maskColor.G = maskColorMark.G * (1 / 255f);
                maskColor.B = maskColorMark.B * (1 / 255f);
                maskColor.A = maskColorMark.A * (1 / 255f);

                // Color R
                temp = 1 - random.NextFloat() * 2;
                // Start color = keyframe 0 color times mask, blended toward the inherited context
                // color, plus variance. Color 1.0, mask 0.5, inheritance 0.25 and context 0.0 give
                // 0.5 * 0.75 = 0.375. The mask is kept on the particle so NextKeyFrame masks later
                // targets the same way.
                particle->ColorR = layer.KeyFrames[0].Color.R;
                particle->ColorMaskR = maskColor.R;
                particle->ColorR *= maskColor.R;
                particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
                particle->ColorR += layer.KeyFrames[0].ColorVariance.R * temp;

                // Color G
                temp = 1 - random.NextFloat() * 2;
                particle->ColorG = layer.KeyFrames[0].Color.G;
                particle->ColorMaskG = maskColor.G;
                particle->ColorG *= maskColor.G;
                particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
                particle->ColorG += layer.KeyFrames[0].ColorVariance.G * temp;

                // Color B
                temp = 1 - random.NextFloat() * 2;
                particle->ColorB = layer.KeyFrames[0].Color.B;
                particle->ColorMaskB = maskColor.B;
                particle->ColorB *= maskColor.B;
                particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
                particle->ColorB += layer.KeyFrames[0].ColorVariance.B * temp;

                // Color A
                temp = 1 - random.NextFloat() * 2;
                particle->ColorA = layer.KeyFrames[0].Color.A;
                particle->ColorMaskA = maskColor.A;
                particle->ColorA *= maskColor.A;
                particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
                particle->ColorA += layer.KeyFrames[0].ColorVariance.A * temp;

                // Size X         
                temp = 1 - random.NextFloat() * 2;
                // Size follows the same inheritance blend as color but takes no mask. RenderSizeX
                // is what a death emitter inherits.
                particle->SizeX = layer.KeyFrames[0].Size.X;
                particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp;
                particle->RenderSizeX = particle->SizeX;

                // Rotate
                temp = 1 - random.NextFloat() * 2;
                particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * temp;

                // Frame
                temp = 1 - random.NextFloat() * 2;
                particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * temp;

                // FrameSpeed
                temp = 1 - random.NextFloat() * 2;
                // NextKeyFrame, called right after InitParticle, replaces this speed unless the
                // first keyframe has no Frame flag. In that case it draws a fresh emitter speed.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
            }
        }

        /// <summary>
        /// frameTime is in milliseconds. 16 ms becomes 0.016 s, with an inverse of 62.5 used to
        /// turn leftover emission time into InitParticle's delta.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random,  in Vector2D origin,  in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * (1f / 1000f);
            float invTimeInSeconds = 1f / timeInSeconds;            
            layer.ElapsedTime += timeInSeconds;

            unsafe
            {
                // Pins the byte buffer so the particle pointers stay valid for the whole update.
                // Live particles occupy indices 0..ParticlesCount-1 without gaps.
                fixed (byte* BytePtr = layer.ParticlesData)
                {
                    Particle14139464* particles = (Particle14139464*)BytePtr;
                    Layer deathLayer = layer.DeathLayer;
                    PhysicsEnvironmentContext* physicsEnvironmentContext =
                            stackalloc PhysicsEnvironmentContext[1];
                    physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                    TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                    for (int i = 0; i < layer.ParticlesCount; i++)
                    {
                        // True while the particle's age is still before its current target
                        // keyframe's start time. Only then is it integrated for this frame.
                        if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                        {
                            StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, timeInSeconds);
                        }
                        else
                        {
                            // False means the particle has passed its last keyframe and will not
                            // loop back, so it dies and seeds an emitter on the death layer with
                            // its final position, velocity, color, size and lifetime.
                            if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                            {
                                ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                                emitterContext.Position = particles[i].RenderPosition;
                                emitterContext.PrevPosition = emitterContext.Position;
                                emitterContext.Direction = particles[i].Direction;
                                emitterContext.Color.R = particles[i].ColorR;
                                emitterContext.Color.G = particles[i].ColorG;
                                emitterContext.Color.B = particles[i].ColorB;
                                emitterContext.Color.A = particles[i].ColorA;
                                emitterContext.Size.X = particles[i].RenderSizeX;

                                // The death emitter's initial burst is emitted when the death
                                // layer runs its own burst loop.
                                emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                                emitterContext.EmitCount = 0;
                                emitterContext.LifeTime = particles[i].LifeTime;
                                // Emitters that fail the probability roll start at float.MinValue
                                // elapsed time. For any Duration the rate loop skips them below
                                // zero and they never rate-emit. Their initial burst count is
                                // still emitted.
                                emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ?
                                        0f : float.MinValue;

                                /* Swap */
                                layer.ParticlesCount -= 1;
                                // Swap-remove: the last live particle fills slot i, so particle
                                // order is not kept.
                                particles[i] = particles[layer.ParticlesCount];
                            }
                            else
                            {
                                // Taking the time back out lets the repeated ProcessLifeTime
                                // check, through i-- below, add it again. The age is unchanged and
                                // only the new target keyframe is tested, so a particle that
                                // crosses several keyframes in one frame is retargeted for each
                                // before it steps.
                                particles[i].ElapsedTime -= timeInSeconds;
                            }
                            // Revisits slot i, which now holds either the swapped-in particle or
                            // the retargeted one.
                            i--;
                        }
                    }

                    // Runs once per update, before any InitParticle call in this update uses the
                    // emitter function.
                    layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                    EmitterContext[] emitterContexts = layer.EmitterContexts;

                    // Casting to uint turns a negative ParticleLimit into a very large value,
                    // which the next line clamps to Capacity.
                    uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                    if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;

                    // Burst pass: each context emits its pending EmitParticleCount at its current
                    // Position (delta 0). Whatever the limit stops stays pending for the next
                    // update. Burst particles get keyframe targets but are not aged or stepped
                    // this frame.
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        /* emit */
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        while (emitterContext.EmitParticleCount > 0 &&
                                layer.ParticlesCount < particleLimit)
                        {
                            InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0f);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            layer.ParticlesCount += 1;

                            emitterContext.EmitParticleCount -= 1;
                        }
                    }

                    // Timed pass: EmissionRate is compared against accumulated seconds, so it acts
                    // as the time between two particles of one context.
                    ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                    float emissionRate = environment.EmissionRate;
                    if (emissionRate > 0)
                    {
                        for (int i = 0; i < layer.EmittersCount; i++)
                        {
                            ref EmitterContext emitterContext = ref emitterContexts[i];
                            // The context's age advances before any of the skip checks, so skipped
                            // contexts still age.
                            float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                            // A context that failed its probability roll never emits over time.
                            if (elapsedTime < 0)
                                continue;
                            // A Duration of -1 means emit for the whole life of the context.
                            if (environment.Duration != -1f && elapsedTime > environment.Duration)
                                continue;

                            // With the default window of 0 to 1 the check is skipped. Otherwise
                            // emission is limited to that fraction of the context's LifeTime. With
                            // LifeTime 2 and a window of 0.25 to 0.5, it emits only between 0.5 s
                            // and 1 s.
                            if (environment.StartEmitTimePercent != 0f ||
                                    environment.EndEmitTimePercent != 1f)
                            {
                                float beginEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < beginEmitTime ||
                                        emitterContext.ElapsedTime > endEmitTime)
                                    continue;
                            }

                            // EmitCount holds leftover seconds carried between updates, not a
                            // count. With a rate of 0.005, a frame of 0.016 and a carry of 0.002,
                            // interval is 0.018 and three particles are made with leftovers 0.013,
                            // 0.008 and 0.003.
                            float interval = emitterContext.EmitCount + timeInSeconds;
                            while (interval >= emissionRate &&
                                    layer.ParticlesCount < particleLimit)
                            {
                                interval -= emissionRate;
                                // The leftover time divided by the frame time places each particle
                                // back along the emitter's path by how long ago it was due.
                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, interval * invTimeInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, interval);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                // When not kept, the count is not raised and the slot is simply
                                // overwritten by the next emission.
                                if (kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext,
                                             particles + layer.ParticlesCount, interval);

                                    layer.ParticlesCount += 1;
                                }
                            }

                            // If the particle limit ended the loop early, whole unused intervals
                            // are dropped: 0.018 with a rate of 0.005 keeps only 0.003, so missed
                            // particles are not emitted in a later burst.
                            if (interval >= emissionRate)
                                interval %= emissionRate;
                            emitterContext.EmitCount = interval;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and reports whether it is still before the current
        /// target keyframe, whose start is a fraction of the particle's LifeTime. With LifeTime 2
        /// and StartTimePercent 0.5, the answer turns false once the age reaches 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales the layer's gravity and wind by the draw scale into the per-update context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. It applies the per-second deltas set by
        /// NextKeyFrame, then updates velocity from the forces before updating position with the
        /// new velocity. Finally it builds the render position from the emit point, the blend and
        /// the Bezier offset.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, 
            Particle14139464* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D forceVector = Vector2D.Zero;
            // Radial and tangential forces need a direction from the emit point, so a particle
            // sitting exactly on it gets none and the zero vector is never normalized.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D norm, radial, tangential;
                Vector2D.Normalize(particle->Position, out norm);
                radial = norm;

                // (y, -x) is the normalized offset turned a quarter turn, giving a push around the
                // emit point instead of away from it.
                tangential.X = norm.Y;
                tangential.Y = -norm.X;

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                forceVector.X = radial.X + tangential.X;
                forceVector.Y = radial.Y + tangential.Y;
            }

            forceVector.X += context->Gravity.X;
            forceVector.Y += context->Gravity.Y;

            Vector2D temp;
            // The magnetic pull grows with distance between MagneticPoint and the particle's
            // absolute position (EmitPosition + Position).
            temp.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            temp.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(forceVector, temp, out forceVector);
            // Air resistance opposes the current velocity in proportion to it.
            temp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            temp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(forceVector, temp, out forceVector);

            particle->Direction.X += forceVector.X * timeInSeconds;
            particle->Direction.Y += forceVector.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly each step and is not built into the velocity.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition + Position every step, so the blend and
            // Bezier offsets below do not build up across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // BlendPosition
            float blendAlpha = particle->ElapsedTime / particle->LifeTime *
                    physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendAlpha,
                    out particle->RenderPosition);

            // BezierCurve
            float interpolationT = particle->ElapsedTime / particle->LifeTime;
            Vector2D bezierPosition;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint,
                    physicsEnvironment.CPoint1, physicsEnvironment.CPoint2,
                    physicsEnvironment.EndPoint, interpolationT, out bezierPosition);
            Vector2D.Add(particle->RenderPosition, bezierPosition, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas that carry it from
        /// its current values to that keyframe's randomized targets by the keyframe's start time.
        /// Returns false only at the last keyframe when looping is off, there are fewer than two
        /// keyframes, or LifeTime is not positive.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // If we are also the end of lifetime return false
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;
                else
                {
                    // Otherwise loopback to first keyframe
                    particle->KeyFrameIndex = 0;
                    // After looping, the age restarts at 0 and the index becomes 1 below, so
                    // keyframe 0 is not replayed as a target.
                    particle->ElapsedTime = 0;
                }
            }

            ref KeyFrame2 lastKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe being left and decide which properties interpolate
            // toward the next one. Unflagged properties get a zero delta and hold their value.
            ParticlesFlags updateFlags = lastKeyFrame.UpdateFlags;
            particle->KeyFrameIndex += 1;

            float invCounts, temp, emitColorR, emitColorG, emitColorB, emitColorA;
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // invCounts is 1 over the seconds left until the new keyframe starts. ColorR 0.2 with
            // target 1.0, a start of 0.5 * 2 = 1.0 s and an age of 0.6 s gives 0.8 * 2.5 = 2 per
            // second.
            invCounts = 1f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                temp = 1 - random.NextFloat() * 2f;
                // Color targets are multiplied by the mask kept from InitParticle, so masked
                // particles stay tinted through every keyframe.
                emitColorR = keyframe.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (emitColorR + keyframe.ColorVariance.R * temp -
                    particle->ColorR) * invCounts;
            }
            else
                particle->DeltaColorR = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                temp = 1 - random.NextFloat() * 2f;
                emitColorG = keyframe.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (emitColorG + keyframe.ColorVariance.G * temp -
                        particle->ColorG) * invCounts;
            }
            else
                particle->DeltaColorG = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                temp = 1 - random.NextFloat() * 2f;
                emitColorB = keyframe.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (emitColorB + keyframe.ColorVariance.B * temp -
                        particle->ColorB) * invCounts;
            }
            else
                particle->DeltaColorB = 0.0f;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                temp = 1 - random.NextFloat() * 2f;
                emitColorA = keyframe.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (emitColorA + keyframe.ColorVariance.A * temp -
                        particle->ColorA) * invCounts;
            }
            else
                particle->DeltaColorA = 0.0f;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                temp = 1 - random.NextFloat() * 2f;
                particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * temp -
                        particle->SizeX) * invCounts;
            }
            else
                particle->DeltaSizeX = 0.0f;
            
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (keyframe.Rotate + keyframe.RotateVariance * temp -
                        particle->Rotate) * invCounts;
            }
            else
                particle->DeltaRotate = 0.0f;

            // Drawn before the flag test, so the particle's random draws follow the same count and
            // order either way.
            temp = 1 - random.NextFloat() * 2;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed is set to reach the keyframe's frame on time.
                // Without it, it returns to the emitter's speed with fresh variance.
                particle->FrameSpeed = (keyframe.Frame + keyframe.FrameVariance * temp -
                    particle->Frame) * invCounts;
            }
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;

            return true;
        }
    }
}
