/*
 * Advances one layer's particles each frame and emits new ones from its emitter contexts, working
 * directly on the layer's byte buffer reinterpreted as Particle16236616 records. Update first ages
 * each live particle: it steps the particle's physics while it is inside a keyframe span, and
 * otherwise calls NextKeyFrame to begin the next span or to remove the particle. It then emits
 * particles, first each context's pending EmitParticleCount and then rate-driven spawns that carry
 * leftover time between frames. InitParticle seeds a particle from the emitter and keyframe 0,
 * NextKeyFrame sets per-second deltas toward the next keyframe, and StepParticle integrates them
 * along with the forces.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2130167276 : LayerUpdater
    {
            /// <summary>
            /// Byte stride of one record in layer.ParticlesData; every pointer cast in Update
            /// assumes this size.
            /// </summary>
            public unsafe override int ParticleSize { get { return sizeof(Particle16236616); } }
        /// <summary>
        /// Fills one particle slot in place. delta here is not time but an interpolation fraction
        /// between the context's current position (0) and its previous position (1). The two random
        /// values in emitPos pick both the position jitter and the color-mask pixel, so the two
        /// stay correlated.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            {
                // Refs let the fields be read without copying the structs; emitter_ is the layer's
                // Emitter, not the EmitterEnvironment used in Update.
                ref EmitterContext emitterContext_ = ref emitterContext;
                ref Vector2D position_ = ref emitterContext_.Position;
                ref Vector2D prevPosition_ = ref emitterContext_.PrevPosition;
                ref Emitter emitter_ = ref layer.Emitter;

                float coord;
                Vector2D emitPos, particlePos;

                /* setup particles */

                {
                    // This expression maps NextFloat r to 1 - 2r, so r of 0.25 gives 0.5 and r
                    // spanning 0..1 gives 1..-1; every variance below is scaled by such a
                    // symmetric factor.
                    coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                    (*particle).LifeTime = emitter_.LifeTime + emitter_.LifeTimeVariance * coord;
                }

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;

                {
                    Vector2D shift;
                    // EmitPosition = Position + (PrevPosition - Position) * delta; with Position
                    // (10,0), PrevPosition (0,0) and delta 0.25 it is (7.5,0), spreading one
                    // frame's spawns along the path the context moved.
                    Vector2D.Subtract(in prevPosition_, in position_, out shift);
                    Vector2D.Multiply(in shift, delta, out shift);
                    Vector2D.Add(in position_, in shift, out (*particle).EmitPosition);
                }

                // The emitter function returns a local offset, then random jitter of up to plus or
                // minus PositionVariance and the emitter's offset from origin are added before the
                // transform.
                layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out particlePos);
                // emitPos.X is kept for the mask lookup below; 2r - 1 turns it into a factor
                // between -1 and 1.
                emitPos.X = random.NextFloat();
                particlePos.X += ((emitPos.X * 2.0f - 1.0f) * emitter_.PositionVariance.X);
                particlePos.X += (emitter_.EmitterPosition.X - origin.X);
                emitPos.Y = random.NextFloat();
                particlePos.Y += ((emitPos.Y * 2.0f - 1.0f) * emitter_.PositionVariance.Y);
                particlePos.Y += (emitter_.EmitterPosition.Y - origin.Y);

                (*particle).Position.X = transform.A * particlePos.X + transform.B * particlePos.Y;
                (*particle).Position.Y = transform.C * particlePos.X + transform.D * particlePos.Y;

                (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
                (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

                /* Direction */

                Vector2D particleDir, diff;
                // The direction is taken from the untransformed local offset shifted by
                // DirectionOrigin. A zero vector is left unnormalized, so it stays zero and only
                // the inherited speed can move such a particle.
                particleDir.X = particlePos.X + emitter_.DirectionOrigin.X;
                particleDir.Y = particlePos.Y + emitter_.DirectionOrigin.Y;
                if (particleDir.X != 0.0f || particleDir.Y != 0.0f)
                {
                    Vector2D.Normalize(in particleDir, out particleDir);
                }

                (*particle).Direction.X = transform.A * particleDir.X + transform.B * particleDir.Y;
                (*particle).Direction.Y = transform.C * particleDir.X + transform.D * particleDir.Y;

                {
                    coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();

                    {
                        // After this scaling Direction holds a velocity rather than a unit vector,
                        // and StepParticle integrates it as such.
                        float speed = emitter_.Speed + emitter_.SpeedVariance * coord;
                        (*particle).Direction.X *= speed;
                        (*particle).Direction.Y *= speed;
                    }

                    {
                        coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                        (*particle).RadialAccel = emitter_.RadialAccel + emitter_.RadialAccelVariance * coord;
                    }

                    {
                        coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                        (*particle).TangentialAccel = emitter_.TangentialAccel + emitter_.TangentialAccelVariance * coord;
                    }

                    {
                        (*particle).Direction.X += emitterContext_.Direction.X * emitter_.SpeedInheritance;
                        (*particle).Direction.Y += emitterContext_.Direction.Y * emitter_.SpeedInheritance;
                    }
                }

                /* Color */

                {
                    /* Get mask color */
                    int coordX, coordY;
                    {
                        // Mask pixel coordinates come from the same random values as the position
                        // jitter; with Width 64 and emitPos.X 0.5 the column is (int)31.5 = 31.
                        // The address is row-major and assumes ColorMaskImage holds Width*Height
                        // Color values.
                        coordX = (int)(emitPos.X*((emitter_.ColorMaskImageSize.Width)-1.0f));
                        coordY = (int)(emitPos.Y*((emitter_.ColorMaskImageSize.Height)-1.0f));
                    }
                    Color* colorMaskAddress = (Color*)emitter_.ColorMaskImage + coordX + coordY * emitter_.ColorMaskImageSize.Width;
                    ColorF secondaryMask;
                    {
                        Color mask = *colorMaskAddress;
                        // Multiplying by this factor scales channel values so 255 becomes about
                        // 1.0, the range of the keyframe colors it multiplies.
                        secondaryMask.R = mask.R * 0.003921568627451f;
                        secondaryMask.G = mask.G * 0.003921568627451f;
                        secondaryMask.B = mask.B * 0.003921568627451f;
                        secondaryMask.A = mask.A * 0.003921568627451f;
                    }

                    {
                        // The mask is stored per particle so NextKeyFrame applies it to later
                        // keyframe targets too. Trace: color 1.0, mask 0.5, inheritance 0.25 and
                        // context color 0.8 give 0.5*0.75 + 0.8*0.25 = 0.575 before variance.
                        coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                        (*particle).ColorR = layer.KeyFrames[0].Color.R;
                        (*particle).ColorMaskR = secondaryMask.R;
                        (*particle).ColorR *= secondaryMask.R;
                        (*particle).ColorR = (*particle).ColorR * (1.0f - emitter_.ColorInheritance) + (emitterContext_.Color.R) * emitter_.ColorInheritance;
                        (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * coord;
                    }

                    {
                        coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                        (*particle).ColorG = layer.KeyFrames[0].Color.G;
                        (*particle).ColorMaskG = secondaryMask.G;
                        (*particle).ColorG *= secondaryMask.G;
                        (*particle).ColorG = (*particle).ColorG * (1.0f - emitter_.ColorInheritance) + (emitterContext_.Color.G) * emitter_.ColorInheritance;
                        (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * coord;
                    }

                    {
                        coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                        (*particle).ColorB = layer.KeyFrames[0].Color.B;
                        (*particle).ColorMaskB = secondaryMask.B;
                        (*particle).ColorB *= secondaryMask.B;
                        (*particle).ColorB = (*particle).ColorB * (1.0f - emitter_.ColorInheritance) + (emitterContext_.Color.B) * emitter_.ColorInheritance;
                        (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * coord;
                    }

                    {
                        coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                        (*particle).ColorA = layer.KeyFrames[0].Color.A;
                        (*particle).ColorMaskA = secondaryMask.A;
                        (*particle).ColorA *= secondaryMask.A;
                        (*particle).ColorA = (*particle).ColorA * (1.0f - emitter_.ColorInheritance) + (emitterContext_.Color.A) * emitter_.ColorInheritance;
                        (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * coord;
                    }
                }

                {
                    // Size blends keyframe 0 with the context's size by SizeInheritance but,
                    // unlike color, takes no mask; RenderSize starts equal to the simulated size.
                    coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                    (*particle).SizeX = layer.KeyFrames[0].Size.X;
                    (*particle).SizeX = (*particle).SizeX * (1.0f - emitter_.SizeInheritance) + (emitterContext_.Size.X) * emitter_.SizeInheritance;
                    (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * coord;
                    (*particle).RenderSizeX = (*particle).SizeX;
                }

                {
                    coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                    (*particle).SizeY = layer.KeyFrames[0].Size.Y;
                    (*particle).SizeY = (*particle).SizeY * (1.0f - emitter_.SizeInheritance) + (emitterContext_.Size.Y) * emitter_.SizeInheritance;
                    (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * coord;
                    (*particle).RenderSizeY = (*particle).SizeY;
                }

                {
                    coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                    (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * coord;
                }

                {
                    coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                    (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * coord;
                }

                {
                    // This FrameSpeed is only a seed; the first NextKeyFrame call replaces it.
                    coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                    (*particle).FrameSpeed = emitter_.FrameSpeed + emitter_.FrameSpeedVariance * coord;
                }
            }
        }

        /// <summary>
        /// Order matters: live particles are aged before new ones are emitted, so particles spawned
        /// this frame are aged only by their own leftover time and not by the full delta again.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so 16 gives delta 0.016 seconds; invDelta turns
            // leftover seconds back into a fraction of this frame.
            float delta = frameTime * (0.001f);
            float invDelta = 1.0f / delta;

            layer.ElapsedTime += delta;

            // The buffer is pinned only for this block, so particle pointers must not outlive it.
            fixed(byte* particlesData = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)particlesData;

                // Gravity and wind are scaled once per frame into this stack context and shared by
                // every StepParticle call below.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                (*physicsContext).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                /* updatae particle */
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still before its current keyframe's start time
                    // and is simply integrated for delta.
                    if (ProcessLifeTime((particles + i), layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, particles + i, delta);
                    }
                    else
                    {
                        // On false the last particle is moved into this slot and the count
                        // shrinks, so particle order is not preserved.
                        if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, (particles + i)))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The particle entered a new keyframe span; its age is rolled back by
                            // delta because i-- reprocesses it and ProcessLifeTime adds delta
                            // again. After a Loopback reset, 0 - delta + delta brings it back to
                            // 0.
                            particles[i].ElapsedTime -= delta;
                        }
                        // Revisits this index, either for the particle moved in from the end or
                        // for the same particle, which may cross several keyframes in one frame.
                        i--;
                    }
                }

                /* emit particles */
                {
                    // Prepare runs once per frame before any Emit call made through InitParticle.
                    layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                    ref EmitterContext[] emitterContexts_ = ref layer.EmitterContexts;
                    // The effective cap is the smaller of the environment's ParticleLimit and the
                    // layer's Capacity, so writes stay within the buffer.
                    uint particlesCapacity = (uint)layer.EmitterEnvironment.ParticleLimit;
                    if (particlesCapacity > layer.Capacity)
                    {
                        particlesCapacity = layer.Capacity;
                    }

                    /* initialization particles */
                    for(int emitterContextIndex = 0; emitterContextIndex < layer.EmittersCount; emitterContextIndex++)
                    {
                        // Pending burst particles are placed at the context's current position
                        // (fraction 0) and are not aged. Any that do not fit under the cap remain
                        // in EmitParticleCount for later frames.
                        ref EmitterContext emitterContext = ref emitterContexts_[emitterContextIndex];

                        /* refreshing particles */
                        while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesCapacity)
                        {
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, (particles + layer.ParticlesCount), 0.0f);
                            // The return value is not checked here, so the particle is counted
                            // whatever NextKeyFrame returns.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, (particles + layer.ParticlesCount));
                            layer.ParticlesCount++;
                            emitterContext.EmitParticleCount--;
                        }
                    }

                    ref EmitterEnvironment emitter_ = ref layer.EmitterEnvironment;
                    // EmissionRate is used as the time between spawns: each spawn consumes this
                    // many seconds of accumulated time, and zero or less disables timed emission.
                    float emitInterval = emitter_.EmissionRate;
                    /* spawn particles */
                    if (emitInterval > 0.0f)
                    {
                        for (int emitterContextIndex = 0; emitterContextIndex < layer.EmittersCount; emitterContextIndex++)
                        {
                            ref EmitterContext emitterContext = ref emitterContexts_[emitterContextIndex];

                            float elapsedTime = (emitterContext.ElapsedTime += delta);
                            // A context that failed its probability roll never emits over time.
                            if (elapsedTime < 0) continue;
                            // A Duration of -1 means the context emits without time limit;
                            // otherwise it stops once its elapsed time passes Duration.
                            if (!(emitter_.Duration != -1.0f && (elapsedTime > emitter_.Duration)))
                            {
                                /* limit emit time */
                                if (emitter_.StartEmitTimePercent != 0.0f || emitter_.EndEmitTimePercent != 1.0f)
                                {
                                    // The window is a fraction of the context's LifeTime: LifeTime
                                    // 2 with 0.25 and 0.5 allows emission from 0.5 s to 1.0 s.
                                    // Skipping leaves EmitCount unchanged, so time outside the
                                    // window is not accumulated.
                                    float startTime = emitter_.StartEmitTimePercent * emitterContext.LifeTime;
                                    float endTime = emitter_.EndEmitTimePercent * emitterContext.LifeTime;
                                    if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                    {
                                        continue;
                                    }
                                }

                                /* support time*/
                                float supportTime = emitterContext.EmitCount + delta;

                                // EmitCount carries leftover seconds between frames. Trace with
                                // interval 0.01, carry 0.01 and delta 0.016: supportTime 0.026
                                // spawns with 0.016 left (fraction 1.0, at PrevPosition), then
                                // with 0.006 left (fraction 0.375), and stops with 0.006 carried.
                                while (supportTime >= emitInterval && layer.ParticlesCount < particlesCapacity)
                                {
                                    supportTime = supportTime - emitInterval;
                                    // Earlier spawns have more leftover time, so they sit nearer
                                    // the previous position and are aged further below.
                                    float timeInterpolationValue = supportTime * invDelta;

                                    /* refreshing particles */
                                    InitParticle(random, layer, ref emitterContext, in origin, in transform, (particles + layer.ParticlesCount), timeInterpolationValue);
                                    NextKeyFrame(random, layer.Emitter, layer.KeyFrames, (particles + layer.ParticlesCount));

                                    // The new particle is aged by its leftover time. If that passes
                                    // a keyframe, it moves on to its next keyframe as a live
                                    // particle does, and it is not counted only when NextKeyFrame
                                    // ends it.
                                    bool kept = ProcessLifeTime((particles + layer.ParticlesCount), layer.KeyFrames, supportTime);
                                    while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, (particles + layer.ParticlesCount)))
                                        kept = ProcessLifeTime((particles + layer.ParticlesCount), layer.KeyFrames, 0);
                                    if(kept)
                                    {
                                        // The spawn is integrated over its leftover time; if it
                                        // was not kept, the count is not raised and the next spawn
                                        // overwrites the slot.
                                        StepParticle(layer.PhysicsEnvironment, physicsContext, (particles + layer.ParticlesCount), supportTime);
                                        layer.ParticlesCount++;
                                    }
                                }

                                // Reached only when the cap stopped spawning; whole intervals are
                                // dropped so blocked time does not pile up, for example 0.035 %
                                // 0.01 leaves 0.005.
                                if (supportTime >= emitInterval)
                                {
                                    supportTime = supportTime % emitInterval;
                                }
                                emitterContext.EmitCount = supportTime;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still short of the keyframe it
        /// is moving toward. KeyFrameIndex names that target keyframe: with LifeTime 2 and
        /// StartTimePercent 0.5, this stays true until the age reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Scaling here keeps StepParticle free of the scale parameter; the results are written
            // into the shared context.
            Vector2D.Multiply(scale, environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(scale, environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Color, size and rotation change linearly by the deltas NextKeyFrame set, and Frame
        /// advances by FrameSpeed. Velocity is updated before position, so each position step uses
        /// the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            /* Compute new particle state */
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Radial and tangential acceleration use Position, the offset from EmitPosition, so
            // they push away from or around the spawn point. A zero offset has no direction and
            // gets neither.
            Vector2D residual = Vector2D.Zero;

            /* These calculations are based on radius 1 */
            if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
            {
                Vector2D radial, tangential;

                Vector2D.Normalize((*particle).Position, out radial);
                // (y, -x) is the radial direction turned a quarter turn, perpendicular to it.
                tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= (*particle).RadialAccel;
                radial.Y *= (*particle).RadialAccel;

                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;

                residual.X = radial.X + tangential.X;
                residual.Y = radial.Y + tangential.Y;
            }

            residual.X += (*context).Gravity.X;
            residual.Y += (*context).Gravity.Y;

            Vector2D r1;
            // Magnetic pull grows with the distance from the particle's absolute position
            // (EmitPosition + Position) to MagneticPoint.
            r1.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            r1.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(residual, r1, out residual);

            Vector2D t;
            // Air resistance opposes the current velocity in proportion to its size.
            t.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            t.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(residual, t, out residual);

            (*particle).Direction.X += residual.X * timeInSeconds;
            (*particle).Direction.Y += residual.Y * timeInSeconds;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            /* Apply gravitational blend */
            {
                // The blend toward BlendPosition and the Bezier path offset are applied only to
                // RenderPosition, which is rebuilt from EmitPosition + Position each step, so they
                // do not build up across frames. Both are weighted by the age fraction ElapsedTime
                // / LifeTime.
                float gravityBlend = ((*particle).ElapsedTime / (*particle).LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
                Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, gravityBlend, out (*particle).RenderPosition);
            }

            /* Apply gravitational path */
            {
                float turn = ((*particle).ElapsedTime / (*particle).LifeTime);
                Vector2D gravityPathCoord;
                Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, turn, out gravityPathCoord);
                Vector2D.Add((*particle).RenderPosition, gravityPathCoord, out (*particle).RenderPosition);
            }
        }

        /// <summary>
        /// Moves the particle to the next keyframe and sets per-second deltas that reach that
        /// keyframe's values exactly when its start time arrives.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // On the last key frame, the particle either restarts from frame 0 with its age reset,
            // or returns false so that the caller removes it. A particle with no lifetime ends
            // even with Loopback.
            if((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // On loopback only the index and age reset; color, size and rotation keep their
                // current values and head toward keyframe 1 from there.
                if (emitter.Loopback && keyframes.Length >= 2 && (*particle).LifeTime > 0.0f)
                {
                    (*particle).KeyFrameIndex = 0;
                    (*particle).ElapsedTime = 0.0f;
                }
                else// destory particle
                {
                    return false;
                }
            }

            ref KeyFrame2 curFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The flags of the keyframe being left decide which properties change over the coming
            // span; any property without its flag gets delta 0 and holds its value.
            ParticlesFlags flags = curFrame.UpdateFlags;
            (*particle).KeyFrameIndex++;

            float invStepTime;
            float coord;
            float data;
            ref KeyFrame2 nextFrame = ref keyframes[(*particle).KeyFrameIndex];
            // This is the inverse of the time left until the next keyframe. With LifeTime 2,
            // StartTimePercent 0.5 and age 0.2 it is 1/0.8 = 1.25, so a color going from 0.2 to
            // 0.6 changes by 0.5 per second.
            invStepTime = 1.0f / (nextFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                // Color targets reuse the mask sampled at spawn; size targets below use the raw
                // keyframe values plus variance.
                data = nextFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = ((data + nextFrame.ColorVariance.R * coord) - (*particle).ColorR) * invStepTime;
            }
            else
            {
                (*particle).DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                data = nextFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = ((data + nextFrame.ColorVariance.G * coord) - (*particle).ColorG) * invStepTime;
            }
            else
            {
                (*particle).DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                data = nextFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = ((data + nextFrame.ColorVariance.B * coord) - (*particle).ColorB) * invStepTime;
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                data = nextFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = ((data + nextFrame.ColorVariance.A * coord) - (*particle).ColorA) * invStepTime;
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                (*particle).DeltaSizeX = ((nextFrame.Size.X + nextFrame.SizeVariance.X * coord) - (*particle).SizeX) * invStepTime;
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                (*particle).DeltaSizeY = ((nextFrame.Size.Y + nextFrame.SizeVariance.Y * coord) - (*particle).SizeY) * invStepTime;
            }
            else
            {
                (*particle).DeltaSizeY = 0.0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
                (*particle).DeltaRotate = ((nextFrame.Rotate + nextFrame.RotateVariance * coord) - (*particle).Rotate) * invStepTime;
            }
            else
            {
                (*particle).DeltaRotate = 0.0f;
            }

            // This value is drawn whether or not the Frame flag is set. Without the flag,
            // FrameSpeed reverts to the emitter's speed with variance instead of aiming at a
            // target frame.
            coord = 1.0f + (-1.0f - (1.0f))*random.NextFloat();
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = ((nextFrame.Frame + nextFrame.FrameVariance * coord) - (*particle).Frame) * invStepTime;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * coord;
            }

            return true;
        }
    }
}
