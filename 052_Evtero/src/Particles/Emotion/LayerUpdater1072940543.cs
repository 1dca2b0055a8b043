/*
 * Runs one particle layer whose particles are raw structs in a byte buffer: each frame it ages and
 * moves existing particles, emits new ones as bursts and at a steady rate, and keeps emitter
 * contexts in a birth layer and a death layer in step with those particles. Update drives
 * everything. It calls ProcessLifeTime to test whether a particle is still inside its current
 * keyframe segment, NextKeyFrame to move it onto the next segment and compute per-second deltas
 * toward that keyframe's targets, and StepParticle to apply those deltas plus physics and
 * turbulence. InitParticle sets a new particle's starting state, and NextKeyFrame must follow it
 * before any step, since StepParticle only integrates deltas that NextKeyFrame sets. The physics
 * context is computed once per Update and shared by every particle stepped that frame.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Graphics;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1072940543 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets layer.ParticlesData as an array of
        /// this struct, so the buffer layout depends on it.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle15974472);
            }
        }

        /// <summary>
        /// Sets the starting state of the particle in the given slot from the emitter, the first
        /// keyframe and the spawning emitter context. delta is a fraction from 0 to 1 of the way
        /// back from the context's current position toward its previous one, so particles emitted
        /// within one frame spread along the emitter's path instead of bunching at its end. It
        /// leaves the per-second deltas unset; the caller runs NextKeyFrame next.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472 *particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            float weight;

            // Each weight maps NextFloat onto a signed factor; for a value in [0,1) it lies in
            // (-1,1], so base + variance * weight spreads around the base value. Example: LifeTime
            // 2, variance 0.5, NextFloat 0.25 gives weight 0.5 and a lifetime of 2.25.
            weight = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * weight;

            (*particle).KeyFrameIndex = 0;

            (*particle).ElapsedTime = 0.0f;

            Vector2D offset;

            // offset = (PrevPosition - Position) * delta. Example: Position (100,0), PrevPosition
            // (80,0) and delta 0.25 give EmitPosition (95,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out offset);
            Vector2D.Multiply(in offset, delta, out offset);

            Vector2D.Add(in emitterContext.Position, in offset, out (*particle).EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D renderPosition);

            // px and py are kept because the same values later pick the color mask pixel, tying a
            // particle's color to where it landed inside the variance box.
            float px = random.NextFloat();
            renderPosition.X += (px * 2.0f - 1.0f) * emitter.PositionVariance.X;
            // Shifts by the emitter's offset from origin, still in untransformed space.
            renderPosition.X += (emitter.EmitterPosition.X - origin.X);

            float py = random.NextFloat();
            renderPosition.Y += (py * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            renderPosition.Y += (emitter.EmitterPosition.Y - origin.Y);

            (*particle).Position.X = (transform.A * renderPosition.X + transform.B * renderPosition.Y);
            (*particle).Position.Y = (transform.C * renderPosition.X + transform.D * renderPosition.Y);

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            weight = 1.0f - random.NextFloat() * 2.0f;
            // Angle in degrees plus variance becomes a unit direction. Like the position, it
            // passes only through the 2x2 part of transform, with no translation; the absolute
            // placement comes from EmitPosition instead.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * weight), out float vx, out float vy);

            (*particle).Direction.X = (transform.A * vx + transform.B * vy);
            (*particle).Direction.Y = (transform.C * vx + transform.D * vy);

            weight = 1.0f - random.NextFloat() * 2.0f;

            // Speed with variance scales the unit direction into a velocity.
            float scalar = emitter.Speed + emitter.SpeedVariance * weight;

            (*particle).Direction.X *= scalar;
            (*particle).Direction.Y *= scalar;


            weight = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * weight;

            // After the accelerations, SpeedInheritance adds a share of the spawning context's
            // direction to the velocity: 0 ignores the parent's motion and 1 adds all of it.
            weight = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * weight;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Pixel index from px and py. Example: px 0.75 with width 101 gives x = 75; px in
            // [0,1) keeps x within 0..Width-1.
            int x = (int)(px * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(py * (emitter.ColorMaskImageSize.Height - 1));

            // The mask is read as 32-bit ARGB words in row-major order, Width words per row.
            uint *data = (uint*)emitter.ColorMaskImage;
            data += x + y * emitter.ColorMaskImageSize.Width;

            Color colorMask;
            colorMask.Argb = *data;

            ColorF colorMaskF;

            // Channels scale from 0..255 to 0..1.
            colorMaskF.R = colorMask.R * (1.0f / 255.0f);
            colorMaskF.G = colorMask.G * (1.0f / 255.0f);
            colorMaskF.B = colorMask.B * (1.0f / 255.0f);
            colorMaskF.A = colorMask.A * (1.0f / 255.0f);


            // Red, then green, blue and alpha below, follow one rule: first keyframe color times
            // mask, blended with the context color by ColorInheritance, then variance added. The
            // mask is stored so NextKeyFrame scales later targets the same way. Example: keyframe
            // R 1.0, mask 0.5, context R 0.8 and inheritance 0.25 give 0.5*0.75 + 0.2 = 0.575
            // before variance.
            weight = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;

            (*particle).ColorR *= colorMaskF.R;
            (*particle).ColorMaskR = colorMaskF.R; 

            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;

            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * weight;


            weight = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;

            (*particle).ColorG *= colorMaskF.G;
            (*particle).ColorMaskG = colorMaskF.G;

            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;

            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * weight;


            weight = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;

            (*particle).ColorB *= colorMaskF.B;
            (*particle).ColorMaskB = colorMaskF.B;

            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;

            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * weight;


            weight = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;

            (*particle).ColorA *= colorMaskF.A;
            (*particle).ColorMaskA = colorMaskF.A;

            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;

            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * weight;

               
            // Size follows the color rule without a mask; RenderSize starts equal to Size, and
            // StepParticle rebuilds it from Size on each step before adding turbulence.
            weight = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;

            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * weight;
            (*particle).RenderSizeX = (*particle).SizeX;

            weight = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;

            (*particle).SizeY = (*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * weight;
            (*particle).RenderSizeY = (*particle).SizeY;


            weight = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * weight;

            // This is only a starting value; NextKeyFrame overwrites FrameSpeed when it sets up
            // the first segment.
            weight = 1.0f - random.NextFloat() * 2.0f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * weight;
        }

        /// <summary>
        /// Advances the layer by one frame: ages and steps existing particles, turns expired ones
        /// into death-layer emitters, then emits new particles as bursts and at the emission rate.
        /// New particles are appended after the first loop, so none is stepped twice in one frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001 into the seconds used everywhere below, so 16 becomes
            // 0.016. invDeltaTime turns leftover emit time into the 0..1 delta that InitParticle
            // takes.
            float deltaTime = frameTime * 0.001f;
            float invDeltaTime = 1.0f / deltaTime;

            layer.ElapsedTime += deltaTime;

            // Pinning keeps the buffer in place while raw particle pointers into it are in use.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)data;

                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // Gravity and wind are scaled once per frame into this context and shared by every
                // StepParticle call, for live particles and for newly emitted ones alike.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];

                (*physicsEnvironmentContext).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                // ParticlesCount is read on each pass because removal shrinks it inside the loop.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle is still inside its current keyframe segment after
                    // adding deltaTime.
                    bool isAliveOrNotLoopback = ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime);

                    if (isAliveOrNotLoopback)
                    {
                        StepParticle(
                            in layer.PhysicsEnvironment,
                            physicsEnvironmentContext,
                            &particles[i],
                            deltaTime);
                    }
                    else
                    {
                        // The segment has ended: either move to the next keyframe or learn that
                        // the particle has expired.
                        Boolean nextKeyFrame = NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]);

                        if (!nextKeyFrame)
                        {
                            // The expired particle's birth-layer context is removed at index i,
                            // the same index the live path uses to find it.
                            birthLayer.RemoveEmitter(i);

                            // The death-layer emitter starts from the particle's last render
                            // state, with PrevPosition equal to Position so its first emissions do
                            // not spread along a path.
                            ref EmitterContext newEmitterContext = ref deathLayer.AddEmitter();

                            newEmitterContext.Position = particles[i].RenderPosition;
                            newEmitterContext.PrevPosition = newEmitterContext.Position;
                            newEmitterContext.Direction = particles[i].Direction;
                            newEmitterContext.Color.R = particles[i].ColorR;
                            newEmitterContext.Color.G = particles[i].ColorG;
                            newEmitterContext.Color.B = particles[i].ColorB;
                            newEmitterContext.Color.A = particles[i].ColorA;
                            newEmitterContext.Size.X = particles[i].RenderSizeX;
                            newEmitterContext.Size.Y = particles[i].RenderSizeY;

                            newEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            newEmitterContext.EmitCount = 0;
                            newEmitterContext.LifeTime = particles[i].LifeTime;
                            // float.MinValue keeps the new emitter's ElapsedTime below zero, and
                            // the rate loop skips a context below zero, which is how the emit
                            // probability is applied.
                            newEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                            // Removal moves the last particle into slot i, so particle order is
                            // not kept.
                            layer.ParticlesCount--;

                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes this frame's aging so that, when the same particle is re-run
                            // below, ProcessLifeTime adds deltaTime back and tests it against the
                            // new segment's end. If one frame crosses several keyframes, this
                            // repeats once for each.
                            particles[i].ElapsedTime -= deltaTime;
                        }

                        // Re-runs index i, which now holds either the moved-in last particle or
                        // the same particle on its next segment.
                        --i;

                        continue;
                    }

                    // Birth-layer contexts follow their particle by index. PrevPosition is saved
                    // before Position is overwritten so child emitters can spread their emissions
                    // along this frame's motion.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
                    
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

                // Called once per frame, before any Emit call made by InitParticle below.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // Emission stops at the smaller of ParticleLimit and Capacity; a negative
                // ParticleLimit wraps to a large uint in the cast and so falls back to Capacity.
                // Example: limit 500 and capacity 256 give 256.
                uint particleLimitCount = (uint)layer.EmitterEnvironment.ParticleLimit;

                particleLimitCount = (particleLimitCount > layer.Capacity ? layer.Capacity : particleLimitCount);

                // Burst emission: each context spends its EmitParticleCount budget, set when the
                // context was created, with delta 0 so every burst particle starts at the
                // context's current position.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimitCount)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);

                        // Sets the first segment's deltas; burst particles are neither aged nor
                        // stepped until the next frame.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Each new particle gets its own birth-layer context holding its start
                        // state and the birth layer's burst budget.
                        ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();

                        newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        newEmitterContext.PrevPosition = newEmitterContext.Position;
                        newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        newEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                        newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newEmitterContext.EmitCount = 0;
                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate acts as seconds between particles: time builds up in EmitCount and
                // one particle is made for each EmissionRate spent. A value of zero or less turns
                // rate emission off.
                float emitRate = emitterEnvironment.EmissionRate;

                if (emitRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        float elapsedTime;
                        
                        // ElapsedTime advances even for contexts outside their window. A context
                        // set to float.MinValue by a failed probability roll stays negative,
                        // because adding a frame's seconds to float.MinValue rounds back to it. A
                        // Duration of -1 means no end.
                        if ((elapsedTime = emitterContext.ElapsedTime += deltaTime) >= 0.0f &&
                            (elapsedTime <= emitterEnvironment.Duration || emitterEnvironment.Duration == -1))
                        {
                            // Optional window given as fractions of the context's LifeTime; with
                            // the defaults 0 and 1 the check is skipped. Leaving by continue also
                            // leaves EmitCount unchanged, so no time builds up outside the window.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float lower = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float upper = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < lower || emitterContext.ElapsedTime > upper)
                                {
                                    continue;
                                }
                            }

                            // Example: EmitCount 0.01, deltaTime 0.05 and rate 0.02 give 0.06 and
                            // three particles with leftovers 0.04, 0.02 and 0, hence deltas 0.8,
                            // 0.4 and 0; the earliest-born particle is placed nearest the previous
                            // position.
                            float emitCount = emitterContext.EmitCount + deltaTime;

                            while (emitCount >= emitRate && layer.ParticlesCount < particleLimitCount)
                            {
                                // emitCount now says how long before the end of this frame the
                                // particle was born.
                                emitCount -= emitRate;

                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * invDeltaTime);

                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that expired while catching up is not counted, and
                                // its slot is overwritten by the next emission.
                                if (kept)
                                { 
                                    ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();

                                    // PrevPosition is taken before stepping and Position after, so
                                    // the child context sees the particle's motion over its
                                    // leftover time.
                                    newEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    // Steps by the leftover time only, matching the aging
                                    // ProcessLifeTime applied above.
                                    StepParticle(
                                        in layer.PhysicsEnvironment,
                                        physicsEnvironmentContext,
                                        &particles[layer.ParticlesCount],
                                        emitCount);

                                    newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    newEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                                    newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Stored as the leftover minus one frame, so adding deltaTime
                                    // gives back the leftover time the particle has already lived.
                                    newEmitterContext.EmitCount = emitCount - deltaTime;
                                    newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                    layer.ParticlesCount++;
                                } 
                            }

                            // Only true when the particle limit stopped the loop; whole unused
                            // periods are dropped. Example: rate 0.1 and emitCount 0.35 keep 0.05.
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
        /// Adds the given seconds to the particle's age and reports whether it is still before the
        /// end of its current segment, which is the keyframe at KeyFrameIndex, since NextKeyFrame
        /// has already advanced to the segment's end keyframe. Example: LifeTime 2 and a
        /// StartTimePercent of 0.5 on that keyframe end the segment at 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            bool isAlive = (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;

            return isAlive;
        }

        /// <summary>
        /// Scales gravity and wind by scale into the shared per-frame context; StepParticle reads
        /// only these scaled copies.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext *context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
        }
        /// <summary>
        /// Integrates one particle over timeInSeconds: linear color, size and frame change from the
        /// deltas NextKeyFrame set, then forces into velocity, velocity and wind into position, and
        /// finally render-only effects. Position is an offset from EmitPosition, and RenderPosition
        /// and RenderSize are rebuilt from it on each call, so blend and turbulence never build up
        /// in the simulated state.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext *context, Particle15974472 *particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;

            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            Vector2D forceVector = Vector2D.Zero;

            Vector2D emitterContextVector;
            Vector2D emitterContextVector2;

            // Radial and tangential acceleration need a direction from the emit point, so they are
            // skipped when the offset is zero and normalizing would give no direction.
            if((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D force = default(Vector2D);

                Vector2D.Normalize(in (*particle).Position, out force);

                // (y, -x) is the normalized offset turned a quarter turn, which gives the
                // tangential direction.
                Vector2D product = new Vector2D(force.Y, -force.X);

                force.X *= (*particle).RadialAccel;
                force.Y *= (*particle).RadialAccel;

                product.X *= (*particle).TangentialAccel;
                product.Y *= (*particle).TangentialAccel;

                forceVector.X = force.X + product.X;
                forceVector.Y = force.Y + product.Y;
            }

            forceVector.X += context->Gravity.X;
            forceVector.Y += context->Gravity.Y;

            // Pulls toward MagneticPoint in proportion to the distance from the particle's
            // absolute position.
            emitterContextVector.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            emitterContextVector.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in forceVector, in emitterContextVector, out forceVector);

            // Air resistance opposes the current velocity in proportion to it.
            emitterContextVector2.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            emitterContextVector2.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;

            // Velocity is updated first and position then uses the new velocity; wind moves the
            // position directly and does not build up in velocity.
            Vector2D.Add(in forceVector, in emitterContextVector2, out forceVector);

            (*particle).Direction.X += forceVector.X * timeInSeconds;
            (*particle).Direction.Y += forceVector.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += context->Wind.X * timeInSeconds;
            (*particle).Position.Y += context->Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // The weight grows with the particle's age fraction scaled by BlendAlphaMultiplier,
            // and the blend is applied only to RenderPosition.
            float blendWeight = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, blendWeight, out (*particle).RenderPosition);

            // Turbulence map coordinates are the render position drifted by TurbulenceEvolution
            // over the layer's elapsed time, so the field moves even under a still particle.
            float noiseMapU = (*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime;
            float noiseMapV = (*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime;

            // Truncated and made non-negative, so negative coordinates mirror around zero.
            int noiseMapArealU = (int)noiseMapU;
            int noiseMapArealV = (int)noiseMapV;

            noiseMapArealU = noiseMapArealU < 0 ? -noiseMapArealU : noiseMapArealU;
            noiseMapArealV = noiseMapArealV < 0 ? -noiseMapArealV : noiseMapArealV;

            // Wraps into the map with mirrored repeat, where odd tiles are flipped. Example: width
            // 64 and u 70 give tile 1 and remainder 6, and since tile 1 is odd the index becomes 6
            // + (63 - 12) = 57.
            int noiseMapSectionCountU = noiseMapArealU / physicsEnvironment.TurbulenceMapImageSize.Width;
            int noiseMapSectionCountV = noiseMapArealV / physicsEnvironment.TurbulenceMapImageSize.Height;

            int noiseMapArealRepeatBoundedU = noiseMapArealU - noiseMapSectionCountU * physicsEnvironment.TurbulenceMapImageSize.Width;
            int noiseMapArealRepeatBoundedV = noiseMapArealV - noiseMapSectionCountV * physicsEnvironment.TurbulenceMapImageSize.Height;
            

            noiseMapArealRepeatBoundedU += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (noiseMapArealRepeatBoundedU << 1)) * (noiseMapSectionCountU & 1);
            noiseMapArealRepeatBoundedV += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (noiseMapArealRepeatBoundedV << 1)) * (noiseMapSectionCountV & 1);
            

            // Fade-in grows from 0 to 1 over TurbulenceFadeInTime seconds of particle age and then
            // stays at 1.
            float turbulenceFadeIn = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            turbulenceFadeIn = turbulenceFadeIn > 1.0f ? 1.0f : turbulenceFadeIn;
            byte *turbulenceMapData;
            
            turbulenceMapData = (byte *)physicsEnvironment.TurbulenceMapImage;

            Vector2D turbulenceVector;
            
            // One byte per texel, Width bytes per row; X reads row v and Y reads the vertically
            // flipped row, so the two axes take different samples.
            turbulenceVector.X = (turbulenceMapData + noiseMapArealRepeatBoundedU)[noiseMapArealRepeatBoundedV * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulenceVector.Y = (turbulenceMapData + noiseMapArealRepeatBoundedU)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - noiseMapArealRepeatBoundedV) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Maps a byte 0..255 to -1..1: 0 gives -1 and 255 gives 1.
            Vector2D.Multiply(in turbulenceVector, (1.0f / 255.0f) * 2.0f, out turbulenceVector);

            Vector2D.Subtract(in turbulenceVector, 1.0f, out turbulenceVector);
            Vector2D.Multiply(in turbulenceVector, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeIn, out Vector2D turbulence);
            Vector2D.Add(in (*particle).RenderPosition, in turbulence, out (*particle).RenderPosition);

            // Size jitter uses the same sample, and the result is clamped at zero because the
            // jitter can push a size negative.
            float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeIn;

            (*particle).RenderSizeX += turbulenceVector.X * turbulenceAffectSize;
            (*particle).RenderSizeX = (*particle).RenderSizeX < 0 ? 0.0f : (*particle).RenderSizeX;

            (*particle).RenderSizeY += turbulenceVector.Y * turbulenceAffectSize;
            (*particle).RenderSizeY = (*particle).RenderSizeY < 0 ? 0.0f : (*particle).RenderSizeY;
        }
        /// <summary>
        /// Moves the particle onto its next keyframe segment and sets per-second deltas so that
        /// StepParticle, applying them linearly, reaches the end keyframe's targets, with fresh
        /// variance, when the segment ends. Returns false, changing nothing, when the particle is
        /// on the last keyframe and cannot loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472 *particle)
        {
            // At the last keyframe a looping particle restarts at keyframe 0 with its clock reset;
            // otherwise it expires. A particle with no lifetime expires even with Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // Fewer than two keyframes leave no segment to loop over.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                {
                    return false;
                }

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyframeStart = ref keyframes[(*particle).KeyFrameIndex];

            // The start keyframe's flags decide which properties change over this segment.
            ParticlesFlags flags = keyframeStart.UpdateFlags;

            (*particle).KeyFrameIndex++;
            ref KeyFrame2 keyframeEnd = ref keyframes[(*particle).KeyFrameIndex];
            
            // Reciprocal of the time left until the end keyframe. Example: LifeTime 2, end
            // keyframe at 0.75 and elapsed 1 give 1 / 0.5 = 2.
            float interval = 1.0f / (keyframeEnd.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            if((flags & ParticlesFlags.ColorR) != 0)
            {
                float weight2 = 1.0f - random.NextFloat() * 2.0f;

                // The target is the end color times the particle's mask plus variance, and the
                // delta closes the gap over the remaining time. Example: ColorR 0.2, target 0.8
                // and interval 2 give 1.2 per second.
                float colorR = keyframeEnd.Color.R * (*particle).ColorMaskR;

                (*particle).DeltaColorR = (colorR + keyframeEnd.ColorVariance.R * weight2 - (*particle).ColorR) * interval;
            }
            else
            {
                (*particle).DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                float weight2 = 1.0f - random.NextFloat() * 2.0f;

                float colorG = keyframeEnd.Color.G * (*particle).ColorMaskG;

                (*particle).DeltaColorG = (colorG + keyframeEnd.ColorVariance.G * weight2 - (*particle).ColorG) * interval;
            }
            else
            {
                (*particle).DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                float weight2 = 1.0f - random.NextFloat() * 2.0f;

                float colorB = keyframeEnd.Color.B * (*particle).ColorMaskB;

                (*particle).DeltaColorB = (colorB + keyframeEnd.ColorVariance.B * weight2 - (*particle).ColorB) * interval;
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                float weight2 = 1.0f - random.NextFloat() * 2.0f;

                float colorA = keyframeEnd.Color.A * (*particle).ColorMaskA;

                (*particle).DeltaColorA = (colorA + keyframeEnd.ColorVariance.A * weight2 - (*particle).ColorA) * interval;
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }


            // Size targets ignore the mask; a cleared flag holds the value fixed over the segment.
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float weight2 = 1.0f - random.NextFloat() * 2.0f;

                (*particle).DeltaSizeX = (keyframeEnd.Size.X + keyframeEnd.SizeVariance.X * weight2 - (*particle).SizeX) * interval;
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                float weight2 = 1.0f - random.NextFloat() * 2.0f;

                (*particle).DeltaSizeY = (keyframeEnd.Size.Y + keyframeEnd.SizeVariance.Y * weight2 - (*particle).SizeY) * interval;
            }
            else
            {
                (*particle).DeltaSizeY = 0.0f;
            }

            {
                // Drawn whether or not Frame is set, so the random sequence advances the same
                // either way. Without the flag, frame speed is re-rolled from the emitter instead
                // of being aimed at the keyframe's frame.
                float weight2 = 1.0f - random.NextFloat() * 2.0f;


                if ((flags & ParticlesFlags.Frame) != 0)
                {
                    (*particle).FrameSpeed = (keyframeEnd.Frame + keyframeEnd.FrameVariance * weight2 - (*particle).Frame) * interval;
                }
                else
                {
                    (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * weight2;    
                }
            }

            return true;
        }
    }
}
