/*
 * Advances one particle layer per frame. Raw particle records are aged through keyframes and moved
 * by physics, and ended ones are removed by moving the last record into their slot. New particles
 * then come from this layer's emitter contexts, first as a pending burst and then at a fixed time
 * interval. Each particle has an emitter context at the same index in the birth layer, which
 * Update refreshes from the particle so the particle can itself emit. InitParticle seeds a record
 * from the emitter and keyframe 0, NextKeyFrame sets per-second deltas toward the next keyframe,
 * ProcessLifeTime detects reaching that keyframe and StepParticle applies deltas, forces, blending
 * and a mirrored turbulence map.
 */
using System;
using System.Drawing;
using System.Numerics;
using Evtero.Utils;
using static Evtero.Utils.MathHelper;
namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1062716925 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update pins layer.ParticlesData and treats it as a
        /// contiguous array of these, indexed up to ParticlesCount.
        /// </summary>
        public override int ParticleSize => sizeof(Particle5750856);
        /// <summary>
        /// Each random draw r is mapped to 1 - 2r (r = 0.25 gives 0.5), so every Variance field
        /// acts as a half-width around its base value. The draws are taken in a fixed order, so
        /// reordering them changes which value each property receives from the same generator
        /// state. delta is the fraction of the frame to move back along the emitting context's
        /// path.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D temp, position;
            ref Emitter emitter = ref layer.Emitter;

            float value = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D movementOffset;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 spawns at
            // the context's current position, 1 at its previous one and 0.5 halfway, spreading
            // particles emitted in one frame along the context's movement.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out movementOffset);
            Vector2D.Multiply(in movementOffset, delta, out movementOffset);
            Vector2D.Add(in emitterContext.Position, in movementOffset, out particle->EmitPosition);

            // The emitter function supplies the shape offset; jitter and the emitter's placement
            // relative to origin are added to it before the transform.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            temp.X = random.NextFloat();
            position.X += (temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            temp.Y = random.NextFloat();
            position.Y += (temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so the offset is rotated and scaled
            // but not translated; Position stays relative to EmitPosition and RenderPosition is
            // their sum.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


            value = 1.0f - random.NextFloat() * 2.0f;

            // Angle and AngleVariance are in degrees; the unit direction goes through the same
            // matrix as the position, so any scale in the transform also scales the speed.
            CosSin(ToRadians(emitter.Angle + emitter.AngleVariance * value), out float c, out float s);

            particle->Direction.X = transform.A * c + transform.B * s;
            particle->Direction.Y = transform.C * c + transform.D * s;

            value = 1.0f - random.NextFloat() * 2.0f;

            float speed = emitter.Speed + emitter.SpeedVariance * value;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            value = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;

            // Inherited velocity is added after the speed scaling, so SpeedInheritance is affected
            // by neither Speed nor the transform.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;



            value = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Keyframe color is blended with the context's color by ColorInheritance before
            // variance is added: inheritance 0.25, keyframe R 1 and context R 0 give 0.75. G, B, A
            // and size follow the same pattern.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * value;

            value = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * value;

            value = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * value;

            value = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;

            value = 1.0f - random.NextFloat() * 2.0f;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;
            // StepParticle rebuilds RenderSizeX from SizeX on every step and then adds turbulence.
            particle->RenderSizeX = particle->SizeX;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * value;

            value = 1.0f - random.NextFloat() * 2.0f;
            // Both emission paths in Update call NextKeyFrame right after InitParticle, and
            // NextKeyFrame overwrites this frame speed.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
        }
        /// <summary>
        /// frameTime is multiplied by 0.001 to give delta, the time unit all per-second rates use;
        /// 16 gives 0.016.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float delta = frameTime * 0.001f;
            float deltaInverse = 1.0f / delta;

            layer.ElapsedTime += delta;

            // The buffer stays pinned through all three phases because particle pointers are used
            // in each of them.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
            Particle5750856* particles = (Particle5750856*)particlesPtr;

            Layer birthLayer = layer.BirthLayer;

            // Scaled gravity and wind sit in this one stack slot, shared by every StepParticle
            // call this frame, including catch-up steps of new particles.
            PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
            physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

            //  Step all particles
            //
            for (int i = 0; i < layer.ParticlesCount; i++)
            {
                // ProcessLifeTime adds delta and reports whether the particle is still before its
                // target keyframe; only then is it integrated.
                if (ProcessLifeTime(particles + i, layer.KeyFrames, delta) == true)
                {
                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, delta);
                }
                else
                {
                    // A false result ends the particle. In either branch the same index is
                    // processed again after i--, and the context refresh below runs on that retry.
                    // The loop reads birthLayer.EmitterContexts[i] for particles[i], so the birth
                    // layer's add and remove calls must keep that index pairing.
                    if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i) == false)
                        //  delete endpoint emitter
                        //
                        {
                        // delete dynamic emitter
                        birthLayer.RemoveEmitter(i);
                        // The last particle has not been visited yet because the loop runs upward,
                        // so moving it into slot i lets the retry process it. If i was the last
                        // slot, the record is copied onto itself and the loop ends.
                        layer.ParticlesCount--;

                        // fill hole
                        particles[i] = particles[layer.ParticlesCount];
                        }
                    else
                    {
                        // Undoes this frame's aging so that the retry, which adds delta again,
                        // leaves the net elapsed time unchanged while comparing against the new
                        // target keyframe. After a loopback the time was set to 0, so it goes to
                        // -delta and back to 0.
                        particles[i].ElapsedTime -= delta;
                    }

                    // resume stepping from this point
                    i--;
                    continue;
                }

                //  Update dynamic emitter
                //  It will be destroyed when emission will end
                //
                ref EmitterContext emitterContext0 = ref birthLayer.EmitterContexts[i];

                // Copies the stepped particle into its birth-layer context; PrevPosition keeps
                // last frame's position for the interpolation in InitParticle.
                emitterContext0.PrevPosition = emitterContext0.Position;
                emitterContext0.Position = particles[i].RenderPosition;
                emitterContext0.Direction = particles[i].Direction;
                emitterContext0.Color.R = particles[i].ColorR;
                emitterContext0.Color.G = particles[i].ColorG;
                emitterContext0.Color.B = particles[i].ColorB;
                emitterContext0.Color.A = particles[i].ColorA;
                emitterContext0.Size.X = particles[i].RenderSizeX;
            }

            //  Initialize new emitters element for particle instance emitting
            //
            layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

            EmitterContext[] emitterContexts = layer.EmitterContexts;
            // The cap is the smaller of ParticleLimit and the buffer's Capacity; both emission
            // phases stop once ParticlesCount reaches it.
            uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

            if (particleLimit > layer.Capacity)
                particleLimit = layer.Capacity;

            // Burst phase: each context emits its pending EmitParticleCount at once with delta 0,
            // so these particles all spawn at the context's current position. If the cap stops it,
            // the rest of the count waits for a later frame.
            for (int i = 0; i < layer.EmittersCount; i++)
            {
                ref EmitterContext emitterInstance = ref emitterContexts[i];

                while (emitterInstance.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                {
                    InitParticle(random, layer, ref emitterInstance, in origin, in transform, particles + layer.ParticlesCount, 0.0f);
                    // The particle is added whatever NextKeyFrame returns.
                    NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                    // Every added particle gets a new birth-layer context, which keeps the index
                    // pairing the particle loop relies on.
                    ref EmitterContext emitterContext1 = ref birthLayer.AddEmitter();

                    emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
                    // PrevPosition equals Position, so the child's first interpolated emission has
                    // no movement to spread along.
                    emitterContext1.PrevPosition = emitterContext1.Position;
                    emitterContext1.Direction = particles[layer.ParticlesCount].Direction;
                    emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
                    emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
                    emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
                    emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;
                    emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;

                    emitterContext1.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                    emitterContext1.EmitCount = 0.0f;
                    emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;
                    // A passed EmitProbability roll starts the child's timer at 0; a failed one
                    // sets float.MinValue, which the timed-emission check skips.
                    emitterContext1.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                    layer.ParticlesCount++;
                    emitterInstance.EmitParticleCount--;
                }
            }

            //  Emit new particles
            //
            ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
            // EmissionRate is the time between two particles: the accumulated time is spent in
            // steps of this size.
            float emissionRate = environment.EmissionRate;

            // A rate of zero or less turns timed emission off.
            if (emissionRate > 0.0f)
            {
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterInstance = ref emitterContexts[i];
                    float time;

                    emitterInstance.ElapsedTime += delta;
                    // A context that failed its probability roll never emits over time.
                    if (emitterInstance.ElapsedTime < 0) continue;

                    // A Duration of -1 means no limit; otherwise a context stops once its
                    // ElapsedTime passes Duration.
                    if (!(environment.Duration != -1.0f && (time = emitterInstance.ElapsedTime) > environment.Duration))
                    {
                        // The start and end percentages limit emission to a window of the
                        // context's LifeTime, and the defaults 0 and 1 skip the check. LifeTime 2
                        // with 0.25 and 0.5 emits only while ElapsedTime is between 0.5 and 1.0.
                        if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                        {
                            float emit1 = environment.StartEmitTimePercent * emitterInstance.LifeTime;
                            float emit2 = environment.EndEmitTimePercent * emitterInstance.LifeTime;

                            if (emitterInstance.ElapsedTime < emit1 || emitterInstance.ElapsedTime > emit2)
                                continue;
                        }

                        // After each subtraction, time is how long before the frame's end that
                        // particle is born. Example: rate 0.01, EmitCount 0.005 and delta 0.016
                        // give 0.021; the first particle keeps 0.011 (fraction 0.6875 to
                        // InitParticle), the second 0.001 (fraction 0.0625).
                        time = emitterInstance.EmitCount + delta;

                        while (time >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            time -= emissionRate;

                            //  Init particle
                            //
                            InitParticle(random, layer, ref emitterInstance, in origin, in transform, particles + layer.ParticlesCount, time * deltaInverse);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that time passes a
                            // keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, time);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept == true)
                            {
                                ref EmitterContext emitterContext1 = ref birthLayer.AddEmitter();

                                // PrevPosition is taken before the catch-up step and Position
                                // after it, so the child context sees the particle's movement over
                                // its leftover time.
                                emitterContext1.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                // Integrating over the leftover time lines the new particle up
                                // with particles already stepped this frame.
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, time);
                                emitterContext1.Position = particles[layer.ParticlesCount].RenderPosition;
                                emitterContext1.Direction = particles[layer.ParticlesCount].Direction;
                                emitterContext1.Color.R = particles[layer.ParticlesCount].ColorR;
                                emitterContext1.Color.G = particles[layer.ParticlesCount].ColorG;
                                emitterContext1.Color.B = particles[layer.ParticlesCount].ColorB;
                                emitterContext1.Color.A = particles[layer.ParticlesCount].ColorA;
                                emitterContext1.Size.X = particles[layer.ParticlesCount].RenderSizeX;

                                emitterContext1.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Stores the leftover minus this frame's delta; in the example
                                // above, 0.011 - 0.016 gives -0.005.
                                emitterContext1.EmitCount = time - delta;
                                emitterContext1.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                emitterContext1.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }

                        // This is reached only when the cap stopped the loop. Whole intervals that
                        // could not be spent are dropped, so 0.035 with rate 0.01 keeps 0.005 and
                        // no backlog bursts out later.
                        if (time >= emissionRate)
                        {
                            time %= emissionRate;
                        }

                        emitterInstance.EmitCount = time;
                    }
                }
            }
            }
        }
        /// <summary>
        /// Returns true while the particle is before the start of keyframes[KeyFrameIndex], the
        /// target set by NextKeyFrame. With LifeTime 2 and a target StartTimePercent of 0.5, it
        /// returns true until ElapsedTime reaches 1.0.
        /// </summary>
        protected bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
        }
        /// <summary>
        /// Gravity and wind are multiplied by scale once per Update; StepParticle uses every other
        /// physics field unscaled.
        /// </summary>
        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            // Keyframe deltas are applied linearly, so each property reaches its target at the
            // keyframe's start time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // Rebuilding RenderSizeX from SizeX on each step keeps the turbulence size offset
            // below from piling up across steps.
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            // Radial and tangential acceleration follow the direction of the offset from
            // EmitPosition; a particle exactly at its emit point gets neither, so a zero-length
            // vector is never normalized.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D normPosition);

                // Radial pushes along that direction and tangential along it turned a quarter
                // turn, (y, -x).
                acceleration.X = normPosition.X * particle->RadialAccel + normPosition.Y * particle->TangentialAccel;
                acceleration.Y = normPosition.Y * particle->RadialAccel - normPosition.X * particle->TangentialAccel;
            }

            Vector2D.Add(in acceleration, in context->Gravity, out acceleration);

            Vector2D magneticAcceleration;
            // The magnetic pull grows with the distance from the unblended position to
            // MagneticPoint, like a spring; air resistance then opposes velocity in proportion to
            // it.
            magneticAcceleration.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticAcceleration.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in magneticAcceleration, out acceleration);

            Vector2D speedResistance;
            speedResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            speedResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in speedResistance, out acceleration);

            // Velocity changes first and the new velocity moves the position; wind shifts the
            // position directly and never enters the velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition and Position, so blending and turbulence
            // affect only drawing, never the simulated position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with the share of life used: ElapsedTime 1, LifeTime 2 and
            // multiplier 0.5 give 0.25.
            float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);

            // The sample point drifts with the layer's elapsed time along TurbulenceEvolution and
            // is truncated to whole texels.
            int xCoord = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int yCoord = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            //  Mirrored sampling outside of texture
            xCoord = xCoord < 0 ? -xCoord : xCoord;
            yCoord = yCoord < 0 ? -yCoord : yCoord;

            int uSign, vSign, uAbs, vAbs;
            // The quotient is the tile index and the remainder the texel in that tile; odd tiles
            // flip to Width - 1 - u. With Width 64, x = 70 is tile 1, remainder 6, texel 57; x =
            // -10 becomes texel 10 of tile 0.
            uSign = xCoord / physicsEnvironment.TurbulenceMapImageSize.Width;
            vSign = yCoord / physicsEnvironment.TurbulenceMapImageSize.Height;
            uAbs = xCoord - uSign * physicsEnvironment.TurbulenceMapImageSize.Width;
            vAbs = yCoord - vSign * physicsEnvironment.TurbulenceMapImageSize.Height;

            uAbs += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (uAbs << 1)) * (uSign & 1);
            vAbs += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (vAbs << 1)) * (vSign & 1);

            // Turbulence ramps in linearly over TurbulenceFadeInTime and then holds at full
            // strength; a fade-in of 0.5 at elapsed 0.25 gives 0.5.
            float fadeFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeFactor > 1.0f)
                fadeFactor = 1.0f;

            // The map is read as one byte per texel, rows of Width; X comes from texel (u, v) and
            // Y from the vertically mirrored row in the same column.
            byte* buffer = (byte*)((IntPtr)physicsEnvironment.TurbulenceMapImage).ToPointer();
            Vector2D offsetFactor;
            offsetFactor.X = buffer[vAbs * physicsEnvironment.TurbulenceMapImageSize.Width + uAbs];
            offsetFactor.Y = buffer[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - vAbs) * physicsEnvironment.TurbulenceMapImageSize.Width + uAbs];
            // After the scaling and the subtraction of 1, a byte of 0 gives -1, so the offset can
            // point either way.
            Vector2D.Multiply(in offsetFactor, 0.007843138f, out offsetFactor);
            Vector2D.Subtract(in offsetFactor, 1.0f, out offsetFactor);

            Vector2D offset;
            Vector2D.Multiply(in offsetFactor, physicsEnvironment.TurbulenceAffectPosition * fadeFactor, out offset);
            Vector2D.Add(in particle->RenderPosition, in offset, out particle->RenderPosition);

            float sizeOffset = physicsEnvironment.TurbulenceAffectSize * fadeFactor;
            // Size turbulence uses only the X sample, and the result is clamped so the render size
            // is never negative.
            particle->RenderSizeX += offsetFactor.X * sizeOffset;
            particle->RenderSizeX = particle->RenderSizeX < 0.0f ? 0.0f : particle->RenderSizeX;
        }
        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas so each flagged
        /// property reaches its randomized target at that keyframe's start time. It returns false
        /// only at the last keyframe without a loop, leaving the particle untouched.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // At the last keyframe there is no next target. Loopback restarts from keyframe 0 with
            // elapsed time reset. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                else
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0.0f;
                }
            }

            ref KeyFrame2 keyframe0 = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left choose which properties animate in this
            // segment; the others get zero deltas and hold their values.
            ParticlesFlags flags = keyframe0.UpdateFlags;

            particle->KeyFrameIndex++;

            float value, baseValue;
            ref KeyFrame2 keyframe1 = ref keyframes[particle->KeyFrameIndex];
            // This is one over the seconds left until the target. Example: ColorA is 1 and the
            // target is 0 at 0.5 of LifeTime 2 with elapsed 0. The inverse is 1 and DeltaColorA is
            // -1, reaching 0 at 1.0.
            float elapsedTimeInverse = 1.0f / (keyframe1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                baseValue = keyframe1.Color.R;
                particle->DeltaColorR = (baseValue + keyframe1.ColorVariance.R * value - particle->ColorR) * elapsedTimeInverse;
            }
            else
                particle->DeltaColorR = 0.0f;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                baseValue = keyframe1.Color.G;
                particle->DeltaColorG = (baseValue + keyframe1.ColorVariance.G * value - particle->ColorG) * elapsedTimeInverse;
            }
            else
                particle->DeltaColorG = 0.0f;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                baseValue = keyframe1.Color.B;
                particle->DeltaColorB = (baseValue + keyframe1.ColorVariance.B * value - particle->ColorB) * elapsedTimeInverse;
            }
            else
                particle->DeltaColorB = 0.0f;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                baseValue = keyframe1.Color.A;
                particle->DeltaColorA = (baseValue + keyframe1.ColorVariance.A * value - particle->ColorA) * elapsedTimeInverse;
            }
            else
                particle->DeltaColorA = 0.0f;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyframe1.Size.X + keyframe1.SizeVariance.X * value - particle->SizeX) * elapsedTimeInverse;
            }
            else
                particle->DeltaSizeX = 0.0f;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                value = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (keyframe1.Rotate + keyframe1.RotateVariance * value - particle->Rotate) * elapsedTimeInverse;
            }
            else
                particle->DeltaRotate = 0.0f;

            // This value is drawn whatever the Frame flag, and either branch uses it.
            value = 1.0f - random.NextFloat() * 2.0f;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed becomes the rate that reaches the target
                // frame; without it, the emitter's speed is randomized again at each keyframe.
                particle->FrameSpeed = (keyframe1.Frame + keyframe1.FrameVariance * value - particle->Frame) * elapsedTimeInverse;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
            }

            return true;
        }
    }
}
