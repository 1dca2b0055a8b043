/*
 * Runs one frame of a particle layer: it ages and moves live particles, handles those that reach a
 * keyframe, then spawns new particles from the layer's emitter contexts. Particles are raw structs
 * packed at the front of layer.ParticlesData. Each live particle is paired with an emitter context
 * in layer.BirthLayer at the same index, and Update copies the particle's position, velocity,
 * color and size into that context after each step. New particles get starting values and
 * variance, then rates toward their next keyframe, and are advanced frame by frame with simple
 * Euler physics. Emission comes from an initial burst count per context and a fixed interval in
 * seconds, limited by the particle limit and the layer capacity.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Spawning is shared across several methods: a new particle needs InitParticle, then
    /// NextKeyFrame (which fills its per-second rates), and only then StepParticle.
    /// </summary>
    public unsafe class LayerUpdater2130167277 : LayerUpdater
    {
        /// <summary>
        /// Update reads ParticlesData as an array of Particle16236616, so this size must match the
        /// struct used there.
        /// </summary>
        public override int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Fills every starting field of one particle from the emitter, keyframe 0 and the parent
        /// context. delta sets where along the context's last movement the particle spawns. The
        /// random draws each give base plus up to plus or minus its variance, given NextFloat
        /// values in [0,1).
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D offset, direction;

            ref Emitter emitter = ref layer.Emitter;

            // factor = 1 - 2r moves r from [0,1) into (-1,1]. For example, r = 0.25 gives 0.5, so
            // a LifeTime of 2 with variance 1 becomes 2.5.
            float factor = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * factor;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0 the
            // particle starts at the context's current position, and with delta 0.5 it starts
            // halfway back along its last movement, for example (10,0) and (0,0) give (5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D position);
            Vector2D.Multiply(in position, delta, out position);
            Vector2D.Add(in emitterContext.Position, in position, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out direction);

            // The same two random offsets later choose the color-mask pixel, so the sampled pixel
            // matches the particle's spot inside the position-variance rectangle.
            offset.X = random.NextFloat();
            direction.X += (offset.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            // The offset is measured from origin, so an emitter placed at origin adds nothing
            // here.
            direction.X += emitter.EmitterPosition.X - origin.X;

            offset.Y = random.NextFloat();
            direction.Y += (offset.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            direction.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, because Position is an offset from
            // EmitPosition and not a world point.
            particle->Position.X = transform.A * direction.X + transform.B * direction.Y;
            particle->Position.Y = transform.C * direction.X + transform.D * direction.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction reuses the spawn offset shifted by DirectionOrigin, so the particle heads
            // away from the point -DirectionOrigin through its spawn spot. With DirectionOrigin
            // zero it moves straight outward from the emitter center.
            direction.X += emitter.DirectionOrigin.X;
            direction.Y += emitter.DirectionOrigin.Y;
            // A zero vector is left as is instead of normalized, so the particle then gets no
            // speed from this term.
            if (direction.X != 0 || direction.Y != 0)
            {
                Vector2D.Normalize(in direction, out direction);
            }

            particle->Direction.X = transform.A * direction.X + transform.B * direction.Y;
            particle->Direction.Y = transform.C * direction.X + transform.D * direction.Y;

            // Speed scales the unit direction after the transform, so any scaling inside transform
            // also scales the speed.
            factor = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * factor;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * factor;

            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * factor;

            // The parent's velocity is added after the speed scaling. SpeedInheritance 0 ignores
            // the parent, and 1 carries its full velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // offset in [0,1) maps to pixel columns 0 to Width-1. For example, Width 64 and offset
            // 0.5 give x = 31. The pixel is read as 32 bits and each channel is scaled to 0..1.
            int x = (int)(offset.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(offset.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* argb = (uint*)emitter.ColorMaskImage;
            argb += x + y * emitter.ColorMaskImageSize.Width;
            Color color = *(Color*)argb;
            ColorF mask;
            mask.R = color.R * (1.0f / 255.0f);
            mask.G = color.G * (1.0f / 255.0f);
            mask.B = color.B * (1.0f / 255.0f);
            mask.A = color.A * (1.0f / 255.0f);

            factor = 1.0f - random.NextFloat() * 2.0f;
            // Keyframe color times mask, blended with the parent color by ColorInheritance, then
            // variance added unmasked. For example, own 1.0, mask 0.5, parent 0.2 and inheritance
            // 0.25 give 0.5*0.75 + 0.2*0.25 = 0.425. The mask is stored because NextKeyFrame
            // applies it to later targets too.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = mask.R;
            particle->ColorR *= mask.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * factor;

            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = mask.G;
            particle->ColorG *= mask.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * factor;

            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = mask.B;
            particle->ColorB *= mask.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * factor;

            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = mask.A;
            particle->ColorA *= mask.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * factor;

            // Size follows the color rule without a mask. RenderSize starts equal to Size, and
            // StepParticle keeps it that way.
            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * factor;
            particle->RenderSizeX = particle->SizeX;

            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * factor;
            particle->RenderSizeY = particle->SizeY;

            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * factor;

            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * factor;

            factor = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * factor;
        }

        /// <summary>
        /// frameTime is in milliseconds. There are three phases: step or retire the live particles,
        /// emit pending burst particles, then emit by rate. The order matters because new particles
        /// are appended after the live ones and only the first phase walks the array.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // For example, 16 ms becomes 0.016 s, and rcpTimeInSeconds (62.5) later turns leftover
            // time into the delta fraction for InitParticle.
            float timeInSeconds = frameTime * 0.001f;
            float rcpTimeInSeconds = 1.0f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (byte* pparticles = layer.ParticlesData)
            {
                Particle16236616* particle = (Particle16236616*)pparticles;
                Layer birthLayer = layer.BirthLayer;
                // One physics context holds the scaled gravity and wind. It is filled once and
                // shared by every StepParticle call this frame.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, in scale, context);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time first. Only a particle still short of
                    // its target keyframe is stepped and has its context refreshed.
                    if (ProcessLifeTime(&particle[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particle[i], timeInSeconds);
                    }
                    else
                    {
                        // When the last keyframe ends the particle, the last particle is copied
                        // into slot i and its paired birth context is removed at the same index.
                        // This keeps the array packed and keeps the index pairing used below.
                        if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[i]))
                        {
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particle[i] = particle[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time just added is taken back, so the retry adds it once
                            // against the new target. A looped particle (age reset to 0) thus ends
                            // at age 0.
                            particle[i].ElapsedTime -= timeInSeconds;
                        }
                        // i-- revisits this slot: after a removal it holds the moved-in particle,
                        // and after a keyframe change it holds the same particle with new rates.
                        i--;
                        continue;
                    }

                    ref EmitterContext dstEmitterContext = ref birthLayer.EmitterContexts[i];

                    // The old position is kept so InitParticle can spread a frame's spawns along
                    // the segment PrevPosition to Position.
                    dstEmitterContext.PrevPosition = dstEmitterContext.Position;

                    dstEmitterContext.Position = particle[i].RenderPosition;
                    dstEmitterContext.Direction = particle[i].Direction;
                    dstEmitterContext.Color.R = particle[i].ColorR;
                    dstEmitterContext.Color.G = particle[i].ColorG;
                    dstEmitterContext.Color.B = particle[i].ColorB;
                    dstEmitterContext.Color.A = particle[i].ColorA;
                    dstEmitterContext.Size.X = particle[i].RenderSizeX;
                    dstEmitterContext.Size.Y = particle[i].RenderSizeY;
                }

                // Prepare runs once per frame, before any Emit call made through InitParticle in
                // the two emission loops.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The cast to uint turns a negative limit into a huge value, so the capacity clamp
                // then applies. The clamp keeps writes at particle[ParticlesCount] inside the
                // buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Burst particles not made because the limit was reached stay counted in
                    // EmitParticleCount and are tried again next frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particle[layer.ParticlesCount], 0.0f);
                        // This moves the new particle from keyframe 0 to targeting keyframe 1 and
                        // fills its per-second rates. The particle is added whether or not this
                        // returns true.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

                        ref EmitterContext dstEmitterContext = ref birthLayer.AddEmitter();

                        dstEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so the child context's first movement
                        // segment has zero length.
                        dstEmitterContext.PrevPosition = dstEmitterContext.Position;
                        dstEmitterContext.Direction = particle[layer.ParticlesCount].Direction;
                        dstEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
                        dstEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
                        dstEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
                        dstEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
                        dstEmitterContext.Size.X = particle[layer.ParticlesCount].RenderSizeX;
                        dstEmitterContext.Size.Y = particle[layer.ParticlesCount].RenderSizeY;

                        dstEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        dstEmitterContext.EmitCount = 0.0f;

                        dstEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
                        // float.MinValue marks a context that lost the EmitProbability roll.
                        // Adding frame times never brings it back to zero, so it never emits by
                        // rate.
                        dstEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is the interval between particles. For example, with rate 0.05,
                // 0.03 carried over and a 0.04 frame, emitCount is 0.07: one particle spawns and
                // 0.02 is left.
                float emitRate = emitterEnvironment.EmissionRate; // seconds
                if (emitRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 means no time limit for the context's rate emission.
                        if (emitterEnvironment.Duration == -1.0f || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window is checked only when it differs from the full 0..1 range.
                            // For example, 0.2 and 0.8 with LifeTime 5 allow emission from 1 s to
                            // 4 s. Skipped frames also leave EmitCount unchanged, so time outside
                            // the window does not build up.
                            if(emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float start = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float end = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
                                {
                                    continue;
                                }
                            }
                            float emitCount = emitterContext.EmitCount + timeInSeconds;
                            while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emitRate;

                                // emitCount is now the time left after this spawn. Dividing it by
                                // the frame time places the particle that fraction back along the
                                // context's last movement. In the example above, 0.02 / 0.04 = 0.5
                                // puts it halfway.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particle[layer.ParticlesCount], emitCount * rcpTimeInSeconds);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

                                // The new particle is aged by the time left over, so particles
                                // spawned earlier in the frame have already moved further. If that
                                // time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext dstEmitterContext = ref birthLayer.AddEmitter();

                                    // PrevPosition is taken before the catch-up step, so the
                                    // child's first segment spans the movement made over the
                                    // leftover time.
                                    dstEmitterContext.PrevPosition = particle[layer.ParticlesCount].RenderPosition;

                                    StepParticle(layer.PhysicsEnvironment, context, &particle[layer.ParticlesCount], emitCount);

                                    dstEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
                                    dstEmitterContext.Direction = particle[layer.ParticlesCount].Direction;
                                    dstEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
                                    dstEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
                                    dstEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
                                    dstEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
                                    dstEmitterContext.Size.X = particle[layer.ParticlesCount].RenderSizeX;
                                    dstEmitterContext.Size.Y = particle[layer.ParticlesCount].RenderSizeY;

                                    dstEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The child's count starts one frame's time below the
                                    // leftover. When it adds a full frame, as this method does, it
                                    // gets back to the exact leftover.
                                    dstEmitterContext.EmitCount = emitCount - timeInSeconds;

                                    dstEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
                                    dstEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }
                            // This is reached only when the particle limit stopped emission. Whole
                            // intervals are dropped so no backlog builds up. For example, 0.35
                            // with rate 0.1 becomes 0.05.
                            if (emitCount >= emitRate)
                            {
                                emitCount %= emitRate;
                            }
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the target keyframe, which NextKeyFrame set. For example,
        /// LifeTime 2 and a target StartTimePercent of 0.5 return true until age 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by scale one component at a time, for example scale
        /// (2,1) doubles only the X parts.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// This is one explicit Euler step. Keyframe rates move color, size, rotation and frame.
        /// Forces then change velocity, and the new velocity moves the offset. Wind moves the
        /// position directly instead of adding to velocity. The render position gets two more
        /// adjustments that are not stored in Position.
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

            // Physics
            Vector2D gravity = Vector2D.Zero;
            // Radial and tangential forces are measured from EmitPosition, so a particle sitting
            // on it gets neither. The check also avoids normalizing a zero vector.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D radialAccenVector);
                // (Y, -X) is the radial unit vector turned a quarter turn, so positive
                // TangentialAccel pushes the particle around the emit point.
                Vector2D tangentialAcelVector = new Vector2D(radialAccenVector.Y, -radialAccenVector.X);

                radialAccenVector.X *= particle->RadialAccel;
                radialAccenVector.Y *= particle->RadialAccel;
                tangentialAcelVector.X *= particle->TangentialAccel;
                tangentialAcelVector.Y *= particle->TangentialAccel;

                gravity.X = radialAccenVector.X + tangentialAcelVector.X;
                gravity.Y = radialAccenVector.Y + tangentialAcelVector.Y;
            }

            gravity.X += context->Gravity.X;
            gravity.Y += context->Gravity.Y;

            // The pull grows with distance from MagneticPoint to the particle's unadjusted
            // position. A MagneticForce of 0 turns it off.
            Vector2D magnet = new Vector2D
            {
                X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce,
                Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce
            };
            Vector2D.Add(in gravity, in magnet, out gravity);

            // Drag is proportional to velocity and opposes it.
            Vector2D airResistance = new Vector2D
            {
                X = -particle->Direction.X * physicsEnvironment.AirResistance,
                Y = -particle->Direction.Y * physicsEnvironment.AirResistance
            };
            Vector2D.Add(in gravity, in airResistance, out gravity);

            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend toward BlendPosition grows with age as a fraction of LifeTime. Since it is
            // applied only to RenderPosition, the physics path itself is not changed.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            float t = particle->ElapsedTime / particle->LifeTime;
            // The curve point at the same age fraction is added as an extra render offset, so
            // every particle of the layer gets the same curve shift at the same age.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out Vector2D temp);
            Vector2D.Add(in particle->RenderPosition, in temp, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves a particle to its next keyframe target. For each property the leaving keyframe
        /// flags, it sets a per-second rate that reaches the target value exactly when the particle
        /// reaches that keyframe's start time. Unflagged properties are held still. It returns
        /// false only when the particle should be removed.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // On the last keyframe, the particle either dies or loops back to keyframe 0 with its
            // age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyFrame2 = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags mask = keyFrame2.UpdateFlags;
            
            // The flags came from the keyframe being left, while the target values come from the
            // one now indexed.
            particle->KeyFrameIndex++;

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            // The reciprocal of the time left to the target. For example, LifeTime 2, target
            // StartTimePercent 0.5 and age 0 give 1/1. A ColorA going from 1 to 0 then gets a rate
            // of -1 per second.
            float rcpDelta = 1.0f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float factor;
            if ((mask & ParticlesFlags.ColorR) != 0)
            {
                factor = 1.0f - random.NextFloat() * 2.0f;
                // The target color is scaled by the mask saved at spawn, so mask shading holds
                // through every keyframe. The variance term is not masked.
                float value = keyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (value + keyFrame.ColorVariance.R * factor - particle->ColorR) * rcpDelta;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((mask & ParticlesFlags.ColorG) != 0)
            {
                factor = 1.0f - random.NextFloat() * 2.0f;
                float value = keyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (value + keyFrame.ColorVariance.G * factor - particle->ColorG) * rcpDelta;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((mask & ParticlesFlags.ColorB) != 0)
            {
                factor = 1.0f - random.NextFloat() * 2.0f;
                float value = keyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (value + keyFrame.ColorVariance.B * factor - particle->ColorB) * rcpDelta;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((mask & ParticlesFlags.ColorA) != 0)
            {
                factor = 1.0f - random.NextFloat() * 2.0f;
                float value = keyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (value + keyFrame.ColorVariance.A * factor - particle->ColorA) * rcpDelta;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((mask & ParticlesFlags.SizeX) != 0)
            {
                factor = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * factor - particle->SizeX) * rcpDelta;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((mask & ParticlesFlags.SizeY) != 0)
            {
                factor = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (keyFrame.Size.Y + keyFrame.SizeVariance.Y * factor - particle->SizeY) * rcpDelta;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }

            if ((mask & ParticlesFlags.Rotate) != 0)
            {
                factor = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (keyFrame.Rotate + keyFrame.RotateVariance * factor - particle->Rotate) * rcpDelta;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            // This factor is drawn whether or not the Frame flag is set. Without the flag,
            // FrameSpeed is drawn again from the emitter's range instead of aiming at a target
            // frame.
            factor = 1.0f - random.NextFloat() * 2.0f;
            if ((mask & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * factor - particle->Frame) * rcpDelta;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * factor;
            }

            return true;
        }
    }
}
