/*
 * Advances one emotion particle layer by one frame. It ages and moves the layer's particles,
 * retires those that run out of keyframes, and emits new ones from each emitter context. The
 * particles are a packed array of Particle5750856 inside layer.ParticlesData. Update pins that
 * array, passes each live particle through ProcessLifeTime, StepParticle and NextKeyFrame, and
 * then fills the free slots at the end with InitParticle. Each particle gets a context in the
 * birth layer when it is emitted, and that context is refreshed every frame. A dying particle
 * hands its final state to a new context in the death layer. NextKeyFrame turns the gap to the
 * next keyframe into per-second rates, and StepParticle applies those rates, so NextKeyFrame must
 * run first.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Updater for layers whose particle buffer holds Particle5750856 records. Every method works
    /// on raw pointers into that buffer, so the record layout and ParticleSize must agree.
    /// </summary>
    public class LayerUpdater1045939695 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle in layer.ParticlesData. Update reinterprets that byte array
        /// as Particle5750856 records, so this must match the struct's real size.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle5750856); }
        }

        /// <summary>
        /// Fills a fresh particle slot from the emitter settings, keyframe 0 and the emitting
        /// context. Callers then call NextKeyFrame to set the per-second rates. The random draws
        /// happen in a fixed order, so reordering them changes every particle produced from a given
        /// seed. Each rand is 1 - 2v for the drawn value v, so v = 0.25 gives 0.5 and v = 0.75
        /// gives -0.5. The variance is therefore applied on both sides of the base value.
        /// </summary>
        protected unsafe void InitParticle(
            Evtero.Utils.XorshiftRandom random,
            Layer          layer,
            ref EmitterContext emitterContext,
            in Vector2D     origin,
            in Matrix2D     transform,
            Particle5750856* particle,
            float          delta)
        {
            ref Emitter emitter = ref layer.Emitter;

            // Base parameters
            float rand = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            Vector2D emitterOffset;
            // delta here is a fraction of the frame, not a time. EmitPosition = Position + delta *
            // (PrevPosition - Position), so 0 puts the particle at the context's current position
            // and 1 puts it at last frame's position. With a leftover of 0.17s in a 0.25s frame,
            // delta is 0.68, which places the particle about two thirds of the way back along the
            // context's movement.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterOffset);
            Vector2D.Multiply(in emitterOffset, delta, out emitterOffset);
            Vector2D.Add(in emitterContext.Position, in emitterOffset, out (*particle).EmitPosition);

            // Border position and variance
            Vector2D particleOffset;
            // The emitter function gives the base offset from the emit point. Update calls Prepare
            // on it once per frame before any particle is emitted.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out particleOffset);
            
            // Uniform jitter of up to ±PositionVariance per axis, plus the emitter's own position
            // relative to origin. The result is then mapped through the 2x2 part of transform into
            // Position, which stays relative to EmitPosition.
            Vector2D current;
            current.X = random.NextFloat();
            particleOffset.X += (current.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            particleOffset.X += emitter.EmitterPosition.X - origin.X;

            current.Y = random.NextFloat();
            particleOffset.Y += (current.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            particleOffset.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * particleOffset.X + transform.B * particleOffset.Y;
            (*particle).Position.Y = transform.C * particleOffset.X + transform.D * particleOffset.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // The launch direction points from -DirectionOrigin through the offset. With
            // DirectionOrigin at zero and an offset of (3,4), the direction is (0.6,0.8), so
            // particles fly straight out from the emit point.
            particleOffset.X += emitter.DirectionOrigin.X;
            particleOffset.Y += emitter.DirectionOrigin.Y;
            // A zero vector is not normalized. The direction stays zero, so the particle moves
            // only by speed inheritance and forces.
            if (particleOffset.X != 0.0f || particleOffset.Y != 0.0f)
            {
                Vector2D.Normalize(in particleOffset, out particleOffset);
            }

            // Basic direction
            (*particle).Direction.X = transform.A * particleOffset.X + transform.B * particleOffset.Y;
            (*particle).Direction.Y = transform.C * particleOffset.X + transform.D * particleOffset.Y;

            // Direction is scaled by speed after the transform, so Direction holds a velocity in
            // units per second. Any scale in transform also scales that velocity.
            rand = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * rand;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // Radial accel
            rand = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;

            // Tangential accel
            rand = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;

            // Direction inheritance
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Color
            rand = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * rand;

            // Each channel draws its own rand, so the channels vary independently. Each channel
            // blends keyframe 0 toward the context color by ColorInheritance before adding
            // variance. With a keyframe value of 1.0, a context value of 0.0 and an inheritance of
            // 0.25, the base is 0.75.
            rand = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * rand;

            // Size
            rand = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
            (*particle).RenderSizeX = (*particle).SizeX;

            // Rotation
            rand = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rand;

            // Frame
            rand = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rand;

            // Frame speed
            rand = 1.0f - random.NextFloat() * 2.0f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }

        /// <summary>
        /// frameTime is in milliseconds. The method first updates or retires the live particles,
        /// then emits an initial burst from each context, then emits at the emission rate. The
        /// initial burst and the rate pass both write at index ParticlesCount, so they depend on
        /// the live particles having been compacted first.
        /// </summary>
        public override unsafe void Update( Layer layer, Evtero.Utils.XorshiftRandom random,
            in Vector2D     origin,
            in Matrix2D     transform,
            in Vector2D     scale,
            float           frameTime )
        {
            // convert to seconds
            float timeInSeconds = frameTime * 0.001f;

            // This is the inverse of the frame length, used to turn a leftover emission time into
            // the frame fraction that InitParticle interpolates with.
            float delta = 1.0f / timeInSeconds;

            // Increase Layer lifetime
            layer.ElapsedTime += timeInSeconds;

            // The particle byte buffer is pinned for the whole update, because every helper
            // receives pointers into it.
            fixed ( byte* pParticlesData = layer.ParticlesData )
            {
                Particle5750856* pParticles = (Particle5750856*) pParticlesData;
                // The birth layer holds one context per particle of this layer, refreshed each
                // frame. The death layer receives a context whenever a particle ends.
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // Update Layer physics environment context
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are scaled once per frame into the stack context, so
                // StepParticle uses the scaled values while the other physics parameters are read
                // unscaled.
                TransformPhysicsParameters( in layer.PhysicsEnvironment, in scale, physicsContext );

                // In particles ...
                for ( int index = 0; index < layer.ParticlesCount; index++ )
                {
                    // Process particle lifetime ...
                    if ( ProcessLifeTime( &pParticles[index], layer.KeyFrames, timeInSeconds ) )
                    {
                        // Update particle ...
                        StepParticle( in layer.PhysicsEnvironment, physicsContext, &pParticles[index], timeInSeconds );
                    }
                    else
                    {
                        // Process particle keyframe ...
                        if( !NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &pParticles[index] ) )
                        {
                            // after particle death
                            birthLayer.RemoveEmitter( index );

                            // add death emitter
                            ref EmitterContext ctx = ref deathLayer.AddEmitter();
                            // The death context starts where the particle ends and gets its color,
                            // size, direction and lifetime. PrevPosition equals Position, so
                            // particles emitted by the death context do not interpolate along a
                            // path.
                            ctx.Position        = pParticles[index].RenderPosition;
                            ctx.PrevPosition    = ctx.Position;
                            ctx.Direction       = pParticles[index].Direction;
                            ctx.Color.R         = pParticles[index].ColorR;
                            ctx.Color.G         = pParticles[index].ColorG;
                            ctx.Color.B         = pParticles[index].ColorB;
                            ctx.Color.A         = pParticles[index].ColorA;
                            ctx.Size.X          = pParticles[index].RenderSizeX;
                            ctx.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            ctx.EmitCount         = 0.0f;
                            ctx.LifeTime          = pParticles[index].LifeTime;
                            // The emission probability is rolled once per context. A failed roll
                            // sets ElapsedTime to float.MinValue, which frame times cannot bring
                            // back above zero. Such a context still emits its
                            // InitialParticleCount, because the burst loop does not check
                            // ElapsedTime.
                            ctx.ElapsedTime       = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                            layer.ParticlesCount--;
                            // Swap-remove: the last particle fills the hole, which changes
                            // particle order. When index is already the last slot, the particle is
                            // copied onto itself.
                            pParticles[index] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            pParticles[index].ElapsedTime -= timeInSeconds;
                        }

                        // The slot at index now holds the particle moved in from the end, or the
                        // same particle on its next keyframe, so it is processed again. In the
                        // second case its time was already added and is taken back above, so
                        // ProcessLifeTime adds the frame time only once.
                        index--;
                        continue;
                    }

                    // after update particle
                    ref EmitterContext birthCtx = ref birthLayer.EmitterContexts[index];
                    birthCtx.PrevPosition   = birthCtx.Position;
                    birthCtx.Position       = pParticles[index].RenderPosition;
                    birthCtx.Direction      = pParticles[index].Direction;
					birthCtx.Color.R 		= pParticles[index].ColorR;
					birthCtx.Color.G 		= pParticles[index].ColorG;
					birthCtx.Color.B 		= pParticles[index].ColorB;
					birthCtx.Color.A 		= pParticles[index].ColorA;
                    birthCtx.Size.X         = pParticles[index].RenderSizeX;
                }

                // prepare emitter environment
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // emitters are this layer's own contexts. They may belong to a parent particle, a
                // root or a death event.
                EmitterContext[] emitters = layer.EmitterContexts;
                float emissionRate = layer.EmitterEnvironment.EmissionRate;

                // Both emit loops write at pParticles[ParticlesCount] until this limit is reached,
                // so the limit is capped at layer.Capacity.
                uint particleLimit = (uint) layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;

                // emit initial count
                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    // ctx is a ref, so changes to EmitParticleCount and EmitCount are stored in
                    // the context itself.
                    ref EmitterContext ctx = ref emitters[emitterIndex];
                    
                    // The initial burst places every particle at the context's current position
                    // (fraction 0) and does not age or step them this frame. If the limit stops
                    // the burst early, the rest of EmitParticleCount waits for a later frame.
                    while(ctx.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle( random, layer, ref ctx, origin, transform, &pParticles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount] );
                        
                        // The new birth context starts with PrevPosition equal to Position because
                        // the particle has not moved yet.
                        ref EmitterContext birthCtx = ref birthLayer.AddEmitter();
                        birthCtx.Position       = pParticles[layer.ParticlesCount].RenderPosition;
                        birthCtx.PrevPosition   = birthCtx.Position;
                        birthCtx.Direction      = pParticles[layer.ParticlesCount].Direction;
                        birthCtx.Color.R 		= pParticles[layer.ParticlesCount].ColorR;
						birthCtx.Color.G 		= pParticles[layer.ParticlesCount].ColorG;
						birthCtx.Color.B 		= pParticles[layer.ParticlesCount].ColorB;
						birthCtx.Color.A 		= pParticles[layer.ParticlesCount].ColorA;
                        birthCtx.Size.X         = pParticles[layer.ParticlesCount].RenderSizeX;
                        // Each birth context gets its own burst size and its own probability roll
                        // from the birth layer's settings.
                        birthCtx.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthCtx.EmitCount      = 0.0f;
                        birthCtx.LifeTime       = pParticles[layer.ParticlesCount].LifeTime;
                        birthCtx.ElapsedTime    = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                        // The count is raised only after the birth context is filled, because
                        // every line above addresses the new particle as
                        // pParticles[ParticlesCount].
                        layer.ParticlesCount++;
                        ctx.EmitParticleCount--;
                    }
                }

                // emit by emission rate
                if(emissionRate > 0.0f)
                {
                    // emissionRate is seconds per particle. EmitCount carries the unspent time.
                    // With a rate of 0.1, a carried 0.02 and a 0.25s frame, the total is 0.27. Two
                    // particles are emitted with leftovers of 0.17 and 0.07, and 0.07 carries
                    // over.
                    for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        // Evaluate emission rate ...
                        ref EmitterContext ctx = ref emitters[emitterIndex];

                        // Contexts age here even if the later checks skip emission.
                        ctx.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if ( ctx.ElapsedTime < 0 ) continue;

                        // loopback
                        if ( layer.EmitterEnvironment.Duration == -1.0f || ctx.ElapsedTime <= layer.EmitterEnvironment.Duration)
                        {
                            // The window check is skipped only for the full 0..1 window. Otherwise
                            // a context emits only between those fractions of its own LifeTime.
                            // The continue also skips storing EmitCount, so time outside the
                            // window is not carried over.
                            if ( layer.EmitterEnvironment.StartEmitTimePercent != 0.0f ||
                                layer.EmitterEnvironment.EndEmitTimePercent   != 1.0f )
                            {
                                float emitBeginTime = layer.EmitterEnvironment.StartEmitTimePercent * ctx.LifeTime;
                                float emitEndTime = layer.EmitterEnvironment.EndEmitTimePercent * ctx.LifeTime;
                                if (ctx.ElapsedTime < emitBeginTime || ctx.ElapsedTime > emitEndTime) continue;
                            }

                            // evaluate emit particle count ...
                            float emitCount = ctx.EmitCount + timeInSeconds;
                            // emitCount is reduced before InitParticle, so it holds how long ago
                            // within this frame the particle was due. The first particle of a
                            // burst gets the largest leftover and the position farthest back
                            // toward PrevPosition.
                            while(emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;

                                InitParticle(random, layer, ref ctx, origin, transform, &pParticles[ layer.ParticlesCount ], emitCount * delta );
                                NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount] );
                                // The new particle is aged by the leftover time so it matches
                                // particles emitted earlier in the frame. If that time passes a
                                // keyframe, the particle moves on to its next keyframe as a live
                                // particle does, and it is not counted only when NextKeyFrame ends
                                // it.
                                bool kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount] ))
                                    kept = ProcessLifeTime(&pParticles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if ( kept )
                                {
                                    ref EmitterContext birthCtx = ref birthLayer.AddEmitter();
                                    // PrevPosition is taken before the catch-up step, so the birth
                                    // context covers the movement done in the leftover time.
                                    birthCtx.PrevPosition   = pParticles[layer.ParticlesCount].RenderPosition;

                                    StepParticle( in layer.PhysicsEnvironment, physicsContext, &pParticles[layer.ParticlesCount], emitCount );

                                    birthCtx.Position       = pParticles[layer.ParticlesCount].RenderPosition;
                                    birthCtx.Direction      = pParticles[layer.ParticlesCount].Direction;
                                    birthCtx.Color.R 		= pParticles[layer.ParticlesCount].ColorR;
                                    birthCtx.Color.G 		= pParticles[layer.ParticlesCount].ColorG;
                                    birthCtx.Color.B 		= pParticles[layer.ParticlesCount].ColorB;
                                    birthCtx.Color.A 		= pParticles[layer.ParticlesCount].ColorA;
                                    birthCtx.Size.X         = pParticles[layer.ParticlesCount].RenderSizeX;
                                    birthCtx.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // This is the leftover time minus the frame time, so adding
                                    // the next frame's time to it gives back the current leftover.
                                    birthCtx.EmitCount      = emitCount - timeInSeconds;
                                    birthCtx.LifeTime       = pParticles[layer.ParticlesCount].LifeTime;
                                    birthCtx.ElapsedTime    = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                                    // The count rises only for kept particles. A discarded one is
                                    // overwritten by the next InitParticle in the same slot.
                                    layer.ParticlesCount++;
                                }
                            }

                            // This is reached only when the particle limit stopped the loop. It
                            // drops whole missed intervals, so a leftover of 0.35 at a rate of 0.1
                            // becomes 0.05 instead of a backlog.
                            if ( emitCount >= emissionRate )
                            {
                                emitCount %= emissionRate;
                            }

                            ctx.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's total age and reports whether it is still before the
        /// start time of its current target keyframe, which NextKeyFrame has already advanced to.
        /// With LifeTime 2 and a target start of 0.5, the particle stays live until its age reaches
        /// 1.0s. Age is not reset between keyframes, only when a looping particle restarts.
        /// </summary>
        protected unsafe bool ProcessLifeTime
        (
            Particle5750856*  particle,
            KeyFrame2[]    keyFrames,
            float          timeInSeconds
        )
        {
            // Accumulate particle time ...
            (*particle).ElapsedTime += timeInSeconds;

            // Check particle life time
            return ((*particle).ElapsedTime < (keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime));
        }

        /// <summary>
        /// Writes the scale-multiplied gravity and wind into the per-frame context. Magnetic force,
        /// air resistance and blending in StepParticle stay unscaled.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment     environment
                                                        , in Vector2D              scale
                                                        , PhysicsEnvironmentContext *context )
        {
            // Zoom physics parameter
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds with explicit Euler steps. It applies the
        /// keyframe rates to color, size, rotation and frame. It builds an acceleration from the
        /// radial, tangential, gravity, magnetic and drag terms, updates velocity before position,
        /// adds wind directly to position, and finally derives RenderPosition.
        /// </summary>
        protected unsafe void StepParticle
        (
            in PhysicsEnvironment  physicsEnvironment,
            PhysicsEnvironmentContext*  context,
            Particle5750856*  particle,
            float           timeInSeconds
        )
        {
            // Update color
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            // Update size
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;

            // Update rotate
            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            // Update frame
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Radial and tangential terms use the particle's offset from its emit point, so they
            // stay zero while the particle is exactly at that point, where no normal exists.
            Vector2D accel = Vector2D.Zero;

            if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
            {
                Vector2D normal;
                Vector2D.Normalize(in (*particle).Position, out normal);

                // This is the normal rotated by -90 degrees, so a normal of (1,0) gives a tangent
                // of (0,-1). A positive TangentialAccel therefore pushes the particle one way
                // around the emit point.
                Vector2D tangential = new Vector2D(normal.Y, -normal.X);

                normal.X *= (*particle).RadialAccel;
                normal.Y *= (*particle).RadialAccel;

                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;

                accel.X = normal.X + tangential.X;
                accel.Y = normal.Y + tangential.Y;
            }

            // Add in the gravity
            accel.X += (*context).Gravity.X;
            // Gravity uses the scaled value from the context, not the raw PhysicsEnvironment
            // value.
            accel.Y += (*context).Gravity.Y;

            // Add in the magnetic force
            Vector2D aclMagnetic;
            // The pull grows with the distance from the particle's absolute position (EmitPosition
            // + Position) to MagneticPoint.
            aclMagnetic.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X)
                * physicsEnvironment.MagneticForce;
            aclMagnetic.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y)
                * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in aclMagnetic, out accel);

            // Add in the air resistance
            Vector2D aclAirResist;
            // Drag is proportional to the current velocity and opposes it.
            aclAirResist.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            aclAirResist.Y = -(*particle).Direction.Y* physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in aclAirResist, out accel);

            // Adjust the direction based on what happened with the acceleration
            (*particle).Direction.X += accel.X * timeInSeconds;
            (*particle).Direction.Y += accel.Y * timeInSeconds;

            // Adjust the position based on the direction and the wind
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

            // Calculate vertex position.
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Blend position
            float blend = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // blend grows with age. With age 1, LifeTime 2 and a multiplier of 0.5, blend is 0.25.
            // Only RenderPosition is mixed toward BlendPosition, so Position and the physics are
            // not affected.
            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, blend, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates so that each flagged
        /// value reaches the new keyframe's target, plus a variance term, at that keyframe's start
        /// time. It returns false when a non-looping particle has no keyframe left, and Update
        /// treats that as death.
        /// </summary>
        protected unsafe bool NextKeyFrame
        (
            Evtero.Utils.XorshiftRandom random,
            in Emitter          emitter,
            KeyFrame2[]        keyframes,
            Particle5750856* particle
        )
        {
            // The length check also prevents reading keyframes[1] when there is only one keyframe,
            // or reading past the end of an empty array.
            if ((*particle).KeyFrameIndex >= (keyframes.Length - 1))
            {
                // When the last keyframe is reached, a non-looping particle, or one with no
                // lifetime, returns false and its caller treats that as death. A looping particle
                // restarts at keyframe 0 with elapsed time reset, so it lives on through the same
                // keyframes.
                if(!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f) return false;

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }

            // The flags come from the keyframe being left, before the index is incremented. They
            // select which properties animate toward the next keyframe.
            ref KeyFrame2 keyframe = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags flags = keyframe.UpdateFlags;

            (*particle).KeyFrameIndex++;
            float delta;
            float rand;
            float final;

            ref KeyFrame2 nextKeyframe = ref keyframes[(*particle).KeyFrameIndex];
            // This is the inverse of the time left until the next keyframe. With LifeTime 2, a
            // start of 0.5 and an age of 0.2, 0.8s remain and delta is 1.25. A color going from
            // 0.2 to 1.0 then changes by 1.0 per second.
            delta = 1.0f / (nextKeyframe.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            // Calc dx/dt of color
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                // Variance is drawn again at each keyframe, so each segment aims at its own
                // randomized target.
                rand = 1.0f - random.NextFloat() * 2.0f;
                final = nextKeyframe.Color.R;
                (*particle).DeltaColorR = (final + nextKeyframe.ColorVariance.R * rand - (*particle).ColorR) * delta;
            }
            else
            {
                (*particle).DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                final = nextKeyframe.Color.G;
                (*particle).DeltaColorG = (final + nextKeyframe.ColorVariance.G * rand - (*particle).ColorG) * delta;
            }
            else
            {
                (*particle).DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                final = nextKeyframe.Color.B;
                (*particle).DeltaColorB = (final + nextKeyframe.ColorVariance.B * rand - (*particle).ColorB) * delta;
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                final = nextKeyframe.Color.A;
                (*particle).DeltaColorA = (final + nextKeyframe.ColorVariance.A * rand - (*particle).ColorA) * delta;
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }

            // Calc dx/dt of size
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * rand - (*particle).SizeX) * delta;
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }

            // Calc rotate
            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaRotate = (nextKeyframe.Rotate + nextKeyframe.RotateVariance * rand - (*particle).Rotate) * delta;
            }
            else
            {
                (*particle).DeltaRotate = 0.0f;
            }

            // Calc frame speed
            rand = 1.0f - random.NextFloat() * 2.0f;
            // This rand is drawn whether or not the Frame flag is set. Without the flag,
            // FrameSpeed is drawn again from the emitter's base speed and variance instead of
            // aiming at the keyframe's frame.
            if ((flags & (ParticlesFlags.Frame)) != 0)
            {
                (*particle).FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * rand - (*particle).Frame) * delta;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }

            return true;
        }
    }
}
