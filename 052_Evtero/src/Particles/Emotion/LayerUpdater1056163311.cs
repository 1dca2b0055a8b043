/*
 * Advances one particle layer by one frame and spawns its new particles, keeping particles as
 * unmanaged structs inside the layer's byte buffer. Update ages each live particle with
 * ProcessLifeTime and moves it with StepParticle while it is between keyframes. When a particle
 * reaches a keyframe, NextKeyFrame either sets new per-second rates or ends it; an ended particle
 * is swap-removed and handed to the death layer as a new emitter context. Each live particle is
 * paired with the birth-layer emitter context at its own index, which is refreshed every frame so
 * child layers can emit from it. New particles come from this layer's emitter contexts, first as
 * bursts and then at a fixed time interval, and InitParticle sets their starting state.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1056163311 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets layer.ParticlesData as an array of Particle15974472, so this size is
        /// the stride of that buffer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle15974472);

        /// <summary>
        /// Fills one new particle from the emitter settings, keyframe 0 and the parent emitter
        /// context. delta chooses where along the context's last move the particle is born. The
        /// caller then calls NextKeyFrame to set the rates toward keyframe 1.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
                                      in Vector2D origin, in Matrix2D transform,
                                      Particle15974472* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            Vector2D tmp = default, tmp2;

            // Maps NextFloat from 0..1 onto 1..-1, so each variance below is applied as a
            // symmetric plus or minus offset.
            float offsetRatio = 1f - random.NextFloat() * 2f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * offsetRatio;

            // The particle starts at keyframe 0 with no age; per-second rates are set later by
            // NextKeyFrame, not here.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 gives the
            // current position and 1 the previous one. For example, Position (10,0), PrevPosition
            // (0,0) and delta 0.25 give (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp);
            Vector2D.Multiply(in tmp, delta, out tmp);
            Vector2D.Add(in emitterContext.Position, in tmp, out particle->EmitPosition);

            // The emitter function supplies the shape offset in emitter space, before any
            // transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out tmp2);

            // These two random values are kept in tmp because they also pick the color-mask pixel
            // below, so a particle's position jitter and its mask color are linked.
            tmp.X = random.NextFloat();
            tmp2.X += (tmp.X * 2f - 1f) * emitter.PositionVariance.X;
            tmp2.X += emitter.EmitterPosition.X - origin.X;
            tmp.Y = random.NextFloat();
            tmp2.Y += (tmp.Y * 2f - 1f) * emitter.PositionVariance.Y;
            tmp2.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies only the 2x2 part of the transform (rotation, scale or skew). The offset is
            // relative to EmitPosition, so no translation is needed.
            particle->Position.X = transform.A * tmp2.X + transform.B * tmp2.Y;
            particle->Position.Y = transform.C * tmp2.X + transform.D * tmp2.Y;

            // RenderPosition is the world position that child layers and the death layer copy.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The direction is the untransformed offset shifted by DirectionOrigin, so particles
            // head away from the point at minus DirectionOrigin in emitter space.
            tmp2.X += emitter.DirectionOrigin.X;
            tmp2.Y += emitter.DirectionOrigin.Y;
            // Normalizing a zero vector would divide by zero; a zero direction is left at zero, so
            // this particle starts with no velocity of its own.
            if(tmp2.X != 0 || tmp2.Y != 0)
            {
                Vector2D.Normalize(in tmp2, out tmp2);
            }

            particle->Direction.X = transform.A * tmp2.X + transform.B * tmp2.Y;
            particle->Direction.Y = transform.C * tmp2.X + transform.D * tmp2.Y;

            // Direction holds velocity from here on: a unit vector times speed in units per
            // second.
            offsetRatio = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * offsetRatio;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            offsetRatio = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * offsetRatio;

            offsetRatio = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * offsetRatio;

            // Added after the speed scaling, so the inherited parent velocity is not multiplied by
            // this particle's speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Uses the position jitter randoms (0..1) as texture coordinates, truncated to a
            // pixel. Width 64 and tmp.X 0.5 give column 31. The image is read as row-major 32-bit
            // ARGB values.
            int maskX = (int)(tmp.X * (emitter.ColorMaskImageSize.Width - 1));
            int maskY = (int)(tmp.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* colors = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
            colors += maskX + maskY * emitter.ColorMaskImageSize.Width;
            Color color;
            color.Argb = *colors;
            ColorF colorF;
            // Multiplying by 1/255 turns each byte channel into the 0..1 range.
            colorF.R = color.R * 0.003921569f;
            colorF.G = color.G * 0.003921569f;
            colorF.B = color.B * 0.003921569f;
            colorF.A = color.A * 0.003921569f;

            offsetRatio = 1f - random.NextFloat() * 2f;
            // Each channel is keyframe 0's color times the mask, mixed with the parent's color by
            // ColorInheritance, then varied. For example, own 0.8, parent 0.4 and inheritance 0.25
            // give 0.8*0.75 + 0.4*0.25 = 0.7. The mask is kept so NextKeyFrame can tint later
            // keyframe targets the same way.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorF.R;
            particle->ColorR *= colorF.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * offsetRatio;
            offsetRatio = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorF.G;
            particle->ColorG *= colorF.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * offsetRatio;
            offsetRatio = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorF.B;
            particle->ColorB *= colorF.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * offsetRatio;
            offsetRatio = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorF.A;
            particle->ColorA *= colorF.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * offsetRatio;
            offsetRatio = 1f - random.NextFloat() * 2f;
            // Size uses the same inheritance mix as color but no mask. RenderSize starts equal to
            // Size because StepParticle copies it forward.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * offsetRatio;
            particle->RenderSizeX = particle->SizeX;
            offsetRatio = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * offsetRatio;
            particle->RenderSizeY = particle->SizeY;
            offsetRatio = 1f - random.NextFloat() * 2f;
            // Frame and FrameSpeed drive the sprite frame, which StepParticle advances by
            // FrameSpeed per second.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * offsetRatio;
            offsetRatio = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * offsetRatio;
        }

        /// <summary>
        /// Runs one frame for the layer: updates or retires the live particles, then emits bursts,
        /// then emits at the timed rate. The birth layer's emitter contexts must stay index-aligned
        /// with this layer's particles, because they are read back by index i.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random,
                                      in Vector2D origin, in Matrix2D transform, in Vector2D scale,
                                      float frameTime)
        {
            // frameTime is in milliseconds. multiplier converts a leftover time in seconds into a
            // fraction of this frame, which InitParticle uses as its delta.
            float timeInSeconds = frameTime * 0.001f;
            float multiplier = 1f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            fixed(byte* particlesData = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)particlesData;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                // The scaled gravity and wind are computed once per frame here and shared by every
                // StepParticle call below.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);
                // ParticlesCount can shrink inside the loop, so it is re-read on every pass.
                for(int i=0;i< layer.ParticlesCount;i++)
                {
                    // True while the particle has not reached the start time of its current target
                    // keyframe; only then is it moved.
                    if(ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + i, timeInSeconds);
                    }
                    else
                    {
                        // False means there is no next keyframe and no loop, so the particle dies.
                        if(!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            // Drops the particle's paired birth context and opens a death-layer
                            // context at the particle's final state. That context gets the death
                            // layer's initial burst count.
                            birthLayer.RemoveEmitter(i);
                            ref EmitterContext deathEmitterContext = ref deathLayer.AddEmitter();
                            deathEmitterContext.Position = particles[i].RenderPosition;
                            deathEmitterContext.PrevPosition = deathEmitterContext.Position;
                            deathEmitterContext.Direction = particles[i].Direction;
                            deathEmitterContext.Color.R = particles[i].ColorR;
                            deathEmitterContext.Color.G = particles[i].ColorG;
                            deathEmitterContext.Color.B = particles[i].ColorB;
                            deathEmitterContext.Color.A = particles[i].ColorA;
                            deathEmitterContext.Size.X = particles[i].RenderSizeX;
                            deathEmitterContext.Size.Y = particles[i].RenderSizeY;
                            deathEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            deathEmitterContext.EmitCount = 0f;
                            deathEmitterContext.LifeTime = particles[i].LifeTime;
                            // float.MinValue keeps ElapsedTime negative after any frame time is
                            // added, so a context that fails this roll emits only its initial
                            // burst.
                            deathEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                            // Swap-remove: the last particle moves into slot i. For example, with
                            // 5 particles and i 1, particle 4 moves to slot 1 and the count
                            // becomes 4.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time ProcessLifeTime just added, because the retry
                            // below adds it again; without this the particle would age twice this
                            // frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Re-runs slot i: either the particle that was swapped in, which has not
                        // been processed yet, or the same particle under its new keyframe.
                        i--;
                        continue;
                    }
                    // Mirrors the live particle into its paired birth context so child layers emit
                    // from where it now is.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
                    // Keeping the old position lets the child layer spread its births along this
                    // frame's movement through InitParticle's delta.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].RenderSizeX;
                    emitterContext.Size.Y = particles[i].RenderSizeY;
                }
                // Called before any InitParticle in this frame, since both emit loops call the
                // emitter function through it.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitters = layer.EmitterContexts;
                // The limit is capped at Capacity, so writing at index ParticlesCount stays inside
                // the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if(particleLimit > layer.Capacity) particleLimit = layer.Capacity;
                for(int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref EmitterContext emitterContext = ref emitters[emitterIndex];
                    // Bursts: each context emits its pending EmitParticleCount at once. If the
                    // limit is reached, the remaining count stays on the context and is emitted in
                    // a later frame.
                    while(emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // delta 0 puts burst particles at the context's current position.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        ref EmitterContext emitterContext2 = ref birthLayer.AddEmitter();
                        emitterContext2.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitterContext2.PrevPosition = emitterContext2.Position;
                        emitterContext2.Direction = particles[layer.ParticlesCount].Direction;
                        emitterContext2.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterContext2.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterContext2.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterContext2.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterContext2.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        emitterContext2.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        // Each new particle gets its own birth context with the birth layer's
                        // initial burst count and its own probability roll.
                        emitterContext2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext2.EmitCount = 0;
                        emitterContext2.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        emitterContext2.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as seconds per particle, not particles per second: time is
                // collected in EmitCount and one particle is emitted for each full interval.
                float emissionRate = emitterEnvironment.EmissionRate;
                if(emissionRate > 0)
                {
                    for(int emitterIndex = 0;emitterIndex < layer.EmittersCount;emitterIndex++)
                    {
                        ref EmitterContext emitterContext = ref emitters[emitterIndex];
                        // Contexts whose roll failed hold float.MinValue, which stays negative
                        // here.
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if(elapsedTime < 0) continue;
                        // Duration -1 means the context keeps emitting for as long as it lives.
                        if(emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The window check is skipped for the default 0..1 window. Otherwise
                            // emission is allowed only between the given fractions of the
                            // context's LifeTime, for example 0.2..0.5 of 2 s gives 0.4..1.0 s.
                            if(emitterEnvironment.StartEmitTimePercent != 0f ||
                               emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                // Skipping here also leaves EmitCount unchanged, so time outside
                                // the window does not build up into a later burst.
                                if(emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }
                            // For example, EmitCount 0.005, rate 0.01 and a 0.016 s frame give
                            // 0.021, which emits two particles and leaves 0.001.
                            float emitCount = emitterContext.EmitCount + timeInSeconds;
                            while(emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                // The leftover time is how long ago in this frame the particle was
                                // born. In the example above, the first particle keeps 0.011 s,
                                // and delta 0.011/0.016 = 0.6875 places it that far back toward
                                // PrevPosition.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitCount * multiplier);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                // Ages the new particle by its leftover time and steps it once, so
                                // particles born within one frame do not bunch together. If that
                                // time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if(kept)
                                {
                                    ref EmitterContext emitterContext2 = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the catch-up step and Position
                                    // after it, so the child context sees the particle's movement
                                    // over its leftover time.
                                    emitterContext2.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(in layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, emitCount);
                                    emitterContext2.Position = particles[layer.ParticlesCount].RenderPosition;
                                    emitterContext2.Direction = particles[layer.ParticlesCount].Direction;
                                    emitterContext2.Color.R = particles[layer.ParticlesCount].ColorR;
                                    emitterContext2.Color.G = particles[layer.ParticlesCount].ColorG;
                                    emitterContext2.Color.B = particles[layer.ParticlesCount].ColorB;
                                    emitterContext2.Color.A = particles[layer.ParticlesCount].ColorA;
                                    emitterContext2.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    emitterContext2.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    emitterContext2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Offset by minus one frame, so once a full frame of time is
                                    // added this equals the particle's own leftover age,
                                    // emitCount.
                                    emitterContext2.EmitCount = emitCount - timeInSeconds;
                                    emitterContext2.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    emitterContext2.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                                    layer.ParticlesCount++;
                                }
                            }
                            // Reached only when the particle limit stopped the loop. Whole
                            // intervals are dropped so the backlog does not burst out later. For
                            // example, 0.035 % 0.01 leaves 0.005.
                            if(emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and compares its age with the current target keyframe's start, which
        /// is StartTimePercent * LifeTime. For example, 0.5 * 2 s = 1 s, so an age of 0.9 s returns
        /// true and 1.1 s returns false.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales the environment's gravity and wind by the layer scale into the per-frame context,
        /// leaving the shared PhysicsEnvironment unchanged.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds with explicit Euler steps: first the linear
        /// keyframe rates, then forces into velocity, then velocity and wind into position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
                                      PhysicsEnvironmentContext* context,
                                      Particle15974472* particle, float timeInSeconds)
        {
            // These rates come from NextKeyFrame, so after the full interval each value arrives at
            // the target keyframe's value.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D force = Vector2D.Zero;
            Vector2D tmp = default;

            // Radial and tangential accelerations act relative to the offset from EmitPosition. A
            // zero offset has no direction, so both are skipped.
            if(particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out tmp);
                // (y, -x) is the offset rotated by 90 degrees, giving the tangential direction.
                Vector2D perpAccel = new Vector2D(tmp.Y, -tmp.X);
                tmp.X *= particle->RadialAccel;
                tmp.Y *= particle->RadialAccel;
                perpAccel.X *= particle->TangentialAccel;
                perpAccel.Y *= particle->TangentialAccel;
                force.X = tmp.X + perpAccel.X;
                force.Y = tmp.Y + perpAccel.Y;
            }

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;
            // The magnetic pull is proportional to the particle's distance from MagneticPoint in
            // world space, like a spring.
            tmp.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            tmp.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in force, in tmp, out force);

            // Air resistance is a drag proportional to the current velocity and opposite to it.
            tmp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            tmp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in force, in tmp, out force);

            // Velocity is updated before position, so the new velocity moves the particle in this
            // same step.
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts the position directly and is not stored in Direction, so drag never
            // slows it and child layers do not inherit it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blending affects only RenderPosition, not Position, so it does not feed back into
            // the physics. The pull grows with age; for example, at half the lifetime with
            // multiplier 1 the ratio is 0.5.
            float blendRatio = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendRatio, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates that reach that
        /// keyframe's values when its start time comes. Returns false when the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            if(particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // At the last keyframe the particle ends unless Loopback is on, there are at least
                // two keyframes and LifeTime is positive.
                if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                // Looping restarts age and index but keeps the current color and size, so the next
                // rates start from where the particle is now.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which channels change over the coming
            // interval; a channel whose flag is clear is held with a zero rate.
            ParticlesFlags prevUpdateFlags = prevKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            float time, offsetRatio, offset, keyFrameColor3, keyFrameColor2, keyFrameColor1, keyFrameColor0;

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // time is the reciprocal of the seconds left until the new keyframe. For example,
            // LifeTime 2 s, StartTimePercent 0.5 and age 0.25 s give 1/0.75. ColorR going from 0.2
            // to 0.8 then gets a rate of 0.6/0.75 = 0.8 per second.
            time = 1f / (currentKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if(((prevUpdateFlags & ParticlesFlags.ColorR)) != 0)
            {
                offsetRatio = 1f - random.NextFloat() * 2f;
                // The target color is tinted by the particle's own mask color, as keyframe 0 was
                // in InitParticle.
                keyFrameColor0 = currentKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (keyFrameColor0 + currentKeyFrame.ColorVariance.R * offsetRatio - particle->ColorR) * time;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }
            if(((prevUpdateFlags & ParticlesFlags.ColorG)) != 0)
            {
                offsetRatio = 1f - random.NextFloat() * 2f;
                keyFrameColor1 = currentKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (keyFrameColor1 + currentKeyFrame.ColorVariance.G * offsetRatio - particle->ColorG) * time;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }
            if(((prevUpdateFlags & ParticlesFlags.ColorB)) != 0)
            {
                offsetRatio = 1f - random.NextFloat() * 2f;
                keyFrameColor2 = currentKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (keyFrameColor2 + currentKeyFrame.ColorVariance.B * offsetRatio - particle->ColorB) * time;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }
            if(((prevUpdateFlags & ParticlesFlags.ColorA)) != 0)
            {
                offsetRatio = 1f - random.NextFloat() * 2f;
                keyFrameColor3 = currentKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (keyFrameColor3 + currentKeyFrame.ColorVariance.A * offsetRatio - particle->ColorA) * time;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if(((prevUpdateFlags & ParticlesFlags.SizeX)) != 0)
            {
                offsetRatio = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (currentKeyFrame.Size.X + currentKeyFrame.SizeVariance.X * offsetRatio - particle->SizeX) * time;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }
            if(((prevUpdateFlags & ParticlesFlags.SizeY)) != 0)
            {
                offsetRatio = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (currentKeyFrame.Size.Y + currentKeyFrame.SizeVariance.Y * offsetRatio - particle->SizeY) * time;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }

            // Drawn before the branch, so both paths use exactly one random value here.
            offsetRatio = 1f - random.NextFloat() * 2f;
            if(((prevUpdateFlags & ParticlesFlags.Frame)) != 0)
            {
                particle->FrameSpeed = (currentKeyFrame.Frame + currentKeyFrame.FrameVariance * offsetRatio - particle->Frame) * time;
            }
            else
            {
                // When frame interpolation is off, the speed goes back to the emitter's base frame
                // speed with a new random variance.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * offsetRatio;
            }

            return true;
        }
    }
}
