/*
 * Advances one particle layer per frame over a raw byte buffer that is read as an array of
 * Particle13877320 records. Update turns the frame time into seconds and moves each live particle
 * with StepParticle. When ProcessLifeTime reports that a keyframe target was reached, NextKeyFrame
 * either sets new per-second rates toward the following keyframe or ends the particle. An ended
 * particle opens a context on DeathLayer and is removed by swapping in the last particle.
 * Afterwards each emitter context first emits its pending burst count, then time-based emission
 * adds particles up to the layer limit; every new particle goes through InitParticle and then
 * NextKeyFrame, so KeyFrameIndex always names the keyframe being approached.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1054066174 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads layer.ParticlesData with this same
        /// stride, so the buffer and the count must agree with it.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// Fills a fresh particle slot from the emitter settings, keyframe 0 and the emitting
        /// context; delta is the share of the frame still left after this emission, used to place
        /// the particle between the context's previous and current position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            float v;
            {
                // Each v drawn this way lies in (-1, 1], so every value below is base plus or
                // minus up to its variance; e.g. LifeTime 2 with variance 0.5 and v -0.5 gives
                // 1.75 seconds.
                v = (1.0f - random.NextFloat() * 2f);
                (*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * v);
            }
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;
            {
                Vector2D vec;
                // EmitPosition = Position + (PrevPosition - Position) * delta: with delta 0.75 the
                // particle starts three quarters of the way back along the path the context moved
                // this frame, matching when within the frame it was emitted.
                vec.Subtract32(emitterContext.PrevPosition, emitterContext.Position);
                vec.Multiply32(vec, delta);
                (*particle).EmitPosition.Add32(emitterContext.Position, vec);
            }
            // The two random values kept here drive both the position jitter and the color mask
            // lookup below, so a particle's mask color matches where in the jitter range it
            // landed.
            Vector2D operation; // operation holder
            Vector2D pos;
            {
                // Offset from the shape-specific emitter function, then uniform jitter within plus
                // or minus PositionVariance per axis, then the emitter offset relative to origin.
                layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out pos);
                operation.X = random.NextFloat();
                pos.X += (operation.X * 2f - 1f) * emitter.PositionVariance.X;
                pos.X += emitter.EmitterPosition.X - origin.X;
                operation.Y = random.NextFloat();
                pos.Y += (operation.Y * 2f - 1f) * emitter.PositionVariance.Y;
                pos.Y += emitter.EmitterPosition.Y - origin.Y;
                // Only the 2x2 part of transform is applied, so Position stays an offset relative
                // to EmitPosition rather than an absolute point.
                float px = pos.X, py = pos.Y;
                (*particle).Position.X = transform.A * px + transform.B * py;
                (*particle).Position.Y = transform.C * px + transform.D * py;
            }
            {
                (*particle).RenderPosition.Add32((*particle).EmitPosition, (*particle).Position);
            }
            {
                float rotationX, rotationY;
                {
                    // Launch angle in degrees with variance becomes a unit direction, which is
                    // turned by the same 2x2 transform as the position and then scaled by speed.
                    v = (1.0f - random.NextFloat() * 2f);
                    float rad = MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * v));
                    MathHelper.CosSin(rad, out rotationX, out rotationY);
                    float px = rotationX, py = rotationY;
                    rotationX = transform.A * px + transform.B * py;
                    rotationY = transform.C * px + transform.D * py;
                }
                v = (1.0f - random.NextFloat() * 2f);
                float speed = emitter.Speed + (emitter.SpeedVariance * v);
                (*particle).Direction.X = rotationX * speed;
                (*particle).Direction.Y = rotationY * speed;
            }
            // Radial and tangential accelerations are picked once here and stay fixed;
            // StepParticle applies them relative to the particle's offset from its emit point.
            v = (1.0f - random.NextFloat() * 2f);
            (*particle).RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * v);
            v = (1.0f - random.NextFloat() * 2f);
            (*particle).TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * v);
            // speed
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // color mask
            int maskColorIndexX = (int)(operation.X * (emitter.ColorMaskImageSize.Width - 1));
            // The jitter random in [0, 1) picks a texel in the color mask; e.g. operation.X 0.5
            // with Width 64 gives column 31, and the row is picked the same way from operation.Y.
            int maskColorIndexY = (int)(operation.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask is read as packed 32-bit ARGB pixels laid out row by row with a stride of
            // Width pixels.
            uint* pColor = (uint*)emitter.ColorMaskImage;
            pColor += maskColorIndexX + maskColorIndexY * emitter.ColorMaskImageSize.Width;
            Color color;
            color.Argb = *pColor;
            ColorF colorMask;
            // Each byte channel is scaled by InverseByteF; the mask factors are stored on the
            // particle so NextKeyFrame can apply the same mask to later keyframe targets.
            colorMask.R = color.R * Color.InverseByteF;
            colorMask.G = color.G * Color.InverseByteF;
            colorMask.B = color.B * Color.InverseByteF;
            colorMask.A = color.A * Color.InverseByteF;
            // color
            v = (1.0f - random.NextFloat() * 2f);
            // ColorR
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = colorMask.R;
            (*particle).ColorR *= colorMask.R;
            (*particle).ColorR = ((*particle).ColorR * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * v;
            // Each channel is keyframe 0 color times mask, blended with the context color by
            // ColorInheritance, plus variance; e.g. R 1.0, mask 0.5, inheritance 0.25 and context
            // R 0.8 give 0.5 * 0.75 + 0.8 * 0.25 = 0.575 before variance.
            v = (1.0f - random.NextFloat() * 2f);
            // ColorG
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = colorMask.G;
            (*particle).ColorG *= colorMask.G;
            (*particle).ColorG = ((*particle).ColorG * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * v;
            v = (1.0f - random.NextFloat() * 2f);
            // ColorB
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = colorMask.B;
            (*particle).ColorB *= colorMask.B;
            (*particle).ColorB = ((*particle).ColorB * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * v;
            v = (1.0f - random.NextFloat() * 2f);
            // ColorA
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = colorMask.A;
            (*particle).ColorA *= colorMask.A;
            (*particle).ColorA = ((*particle).ColorA * (1.0f - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * v;
            // Size uses the same inheritance blend as color but without a mask; RenderSizeX starts
            // equal to SizeX and StepParticle keeps them equal.
            v = (1.0f - random.NextFloat() * 2f);
            // size
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = ((*particle).SizeX * (1.0f - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * v;
            (*particle).RenderSizeX = (*particle).SizeX;
            v = (1.0f - random.NextFloat() * 2f);
            // frame
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * v;
            // FrameSpeed set here holds only until NextKeyFrame runs right after emission and may
            // replace it with a rate toward the next keyframe's frame.
            v = (1.0f - random.NextFloat() * 2f);
            // frame speed
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
        }

        /// <summary>
        /// frameTime is in milliseconds; scale feeds only gravity and wind, while origin and
        /// transform are passed on to InitParticle for new particles.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float deltaSec = frameTime * 0.001f;
            // Converts leftover emission time into a share of the frame for InitParticle's
            // position interpolation.
            float invertDeltaSec = 1.0f / deltaSec;
            {
                layer.ElapsedTime += deltaSec;
            }
            // Pins the managed particle buffer so it can be walked with a typed pointer for the
            // whole update, including the appends made by emission.
            fixed (byte* pparticle = layer.ParticlesData)
            {
                Particle13877320* particle = (Particle13877320*)pparticle;
                Layer deathLayer = layer.DeathLayer;
                // One per-frame context holds the layer time and the gravity and wind scaled by
                // scale; it is shared by every StepParticle call below, including those for new
                // particles.
                PhysicsEnvironmentContext* physContext = stackalloc PhysicsEnvironmentContext[1];
                {
                    physContext->ElapsedTime = layer.ElapsedTime;
                    TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physContext);
                }
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // False means the particle has reached the start time of its current keyframe
                    // target; it then either advances to the next keyframe or dies. After an
                    // advance the same slot is processed again through i--, with deltaSec taken
                    // back first so ProcessLifeTime adds it only once within this frame.
                    if (ProcessLifeTime(particle + i, layer.KeyFrames, deltaSec))
                    {
                        // The particle is still before its keyframe target, so it is integrated
                        // for the whole frame.
                        StepParticle(layer.PhysicsEnvironment, physContext, particle + i, deltaSec);
                    }
                    else
                    {
                        // try next key-frame
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle + i))
                        {
                            // emit a child death emitter
                            {
                                // The ending particle seeds a new context on the death layer with
                                // its render position, velocity, color, size and lifetime, so
                                // child effects start where and how it ended.
                                ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                                emitterContext.Position = particle[i].RenderPosition;
                                // PrevPosition equals Position so InitParticle's interpolation
                                // places every child of this context at one point.
                                emitterContext.PrevPosition = emitterContext.Position;
                                emitterContext.Direction = particle[i].Direction;
                                emitterContext.Color.R = particle[i].ColorR;
                                emitterContext.Color.G = particle[i].ColorG;
                                emitterContext.Color.B = particle[i].ColorB;
                                emitterContext.Color.A = particle[i].ColorA;
                                emitterContext.Size.X = particle[i].RenderSizeX;
                                // The initial burst is emitted through the EmitParticleCount loop
                                // below, which does not check the probability roll made on the
                                // next line.
                                emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                                emitterContext.EmitCount = 0.0f;
                                emitterContext.LifeTime = particle[i].LifeTime;
                                // use emit probability as initial elapsedTime
                                emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                            }
                            // remove dead particle
                            // swap particle with last particle
                            // Last particle would be next updated
                            layer.ParticlesCount--;
                            // The count is lowered first so the index names the last live
                            // particle; if i was already last, the record copies onto itself and
                            // the loop then ends.
                            particle[i] = particle[layer.ParticlesCount];
                        }
                        else
                        {
                            // Together with the i-- below, the slot is handled again; a swapped-in
                            // record has not been updated yet this frame.
                            particle[i].ElapsedTime -= deltaSec;
                        }
                        // update i-th particle, which is not updated(last) particle
                        i--;
                    }
                }
                {
                    // The emitter function is prepared once per update, before any Emit call that
                    // InitParticle makes.
                    layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                    EmitterContext[] emitterContexts = layer.EmitterContexts;
                    // The configured limit is clamped to Capacity so the count never passes the
                    // number of slots the layer reports.
                    uint maxParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                    if (maxParticleLimit > layer.Capacity)
                        maxParticleLimit = layer.Capacity;
                    // Burst counts, such as those set on death contexts, are spent first at delta
                    // 0 and with no time step, placing those particles exactly at the context
                    // position.
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        // child emitter should emit first
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticleLimit)
                        {
                            InitParticle(random, layer, ref emitterContext, origin, transform, particle + layer.ParticlesCount, 0f);
                            // Sets KeyFrameIndex to the first target keyframe and computes
                            // per-second rates toward it.
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount);
                            layer.ParticlesCount++;
                            emitterContext.EmitParticleCount--;
                        }
                    }
                    // emit
                    ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                    // EmissionRate is compared with accumulated seconds, so it acts as the
                    // interval in seconds between particles of one context.
                    float emitRate = emitterEnvironment.EmissionRate;
                    if (emitRate > 0.0f)
                    {
                        for (int i = 0; i < layer.EmittersCount; i++)
                        {
                            ref EmitterContext emitterContext = ref emitterContexts[i];
                            // Advances the context's own clock; a context that lost its emit
                            // probability roll starts at float.MinValue and stays negative.
                            float emitterContextElapsedTime = (emitterContext.ElapsedTime += deltaSec);
                            // A context that failed its probability roll never emits over time.
                            if (emitterContextElapsedTime < 0) continue;
                            // enabled
                            if (emitterEnvironment.Duration != -1.0f && emitterContextElapsedTime > emitterEnvironment.Duration) continue;
                            // The lifetime window check is skipped only for the full 0..1 range;
                            // e.g. start 0.2, end 0.8 and LifeTime 5 allow emission only from 1 to
                            // 4 seconds.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime) continue;
                            }
                            // EmitCount carries leftover seconds between frames; e.g. rate 0.25,
                            // stored 0.125 and deltaSec 0.5 give 0.625, which emits at leftovers
                            // 0.375 and 0.125 and keeps 0.125.
                            float emitCount = emitterContext.EmitCount + deltaSec;
                            while (emitCount >= emitRate && layer.ParticlesCount < maxParticleLimit)
                            {
                                emitCount -= emitRate;
                                // Each particle is born with emitCount seconds of the frame still
                                // ahead, and it is advanced by exactly that time before being
                                // counted.
                                InitParticle(random, layer, ref emitterContext, origin, transform, particle + layer.ParticlesCount, emitCount * invertDeltaSec);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount);
                                // A particle whose leftover time already reaches its first
                                // keyframe target is not counted, so its slot is reused by the
                                // next emission.
                                if (ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, emitCount))
                                {
                                    StepParticle(layer.PhysicsEnvironment, physContext, particle + layer.ParticlesCount, emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // Reached only when the particle limit stopped the loop; the backlog
                            // is cut below one interval, e.g. 0.625 with rate 0.25 becomes 0.125,
                            // so no burst follows once room frees up.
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
        /// Adds time and tests it against the target of the keyframe being approached; e.g.
        /// LifeTime 2 and StartTimePercent 0.5 give a target of 1.0 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            float lifeTime = keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
            return (*particle).ElapsedTime < lifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled per axis by scale once per update rather than per particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            context->Gravity.Scale32(scale, environment.Gravity);
            context->Wind.Scale32(scale, environment.Wind);
        }

        /// <summary>
        /// Explicit Euler step: color, size and frame follow the per-second rates set by
        /// NextKeyFrame, then acceleration updates velocity before velocity moves the position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
            // Radial and tangential terms need a direction from the emit point, so a particle
            // sitting exactly on it gets neither, which also avoids normalizing a zero vector.
            Vector2D acceleration = Vector2D.Zero;
            if ((*particle).Position.X != 0f || (*particle).Position.Y != 0f)
            {
                Vector2D posVector;
                posVector.Normalize((*particle).Position);
                {
                    // (Y, -X) is the radial direction turned a quarter turn, so tangential
                    // acceleration swirls the particle around its emit point.
                    Vector2D lhVector = new Vector2D(posVector.Y, -posVector.X);
                    posVector.X *= (*particle).RadialAccel;
                    posVector.Y *= (*particle).RadialAccel;
                    lhVector.X *= (*particle).TangentialAccel;
                    lhVector.Y *= (*particle).TangentialAccel;
                    acceleration.X = posVector.X + lhVector.X;
                    acceleration.Y = posVector.Y + lhVector.Y;
                }
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            Vector2D tempAccel;
            // Magnetic pull grows with the distance from the particle's absolute position,
            // EmitPosition plus Position, to MagneticPoint.
            tempAccel.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            tempAccel.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            acceleration.Add32(acceleration, tempAccel);
            // Air resistance opposes the current velocity in proportion to its size.
            tempAccel.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            tempAccel.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            acceleration.Add32(acceleration, tempAccel);

            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += context->Wind.X * timeInSeconds;
            (*particle).Position.Y += context->Wind.Y * timeInSeconds;
            (*particle).RenderPosition.Add32((*particle).EmitPosition, (*particle).Position);
            // Blend factor grows with elapsed share of lifetime; e.g. ElapsedTime 0.5, LifeTime 2
            // and multiplier 1 give 0.25, applied only to the render position so physics keeps its
            // own path.
            float blendAlphaPercent = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, blendAlphaPercent, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Moves the particle to the next keyframe target and computes per-second rates for
        /// reaching it; false means the particle has passed its last keyframe and is finished.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            {
                int keyFrameIndex = (*particle).KeyFrameIndex;
                if (keyFrameIndex >= keyframes.Length - 1)
                {
                    // Looping needs Loopback set, at least two keyframes and a positive lifetime;
                    // it restarts at keyframe 0 with elapsed time zero.
                    if(!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f)
                    {
                        // Done.
                        return false;
                    }
                    else
                    {
                        // Loopback
                        (*particle).KeyFrameIndex = 0;
                        (*particle).ElapsedTime = 0f;
                    }
                }
            }
            ref KeyFrame2 currentKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // Which properties animate is taken from the keyframe being left, while the target
            // values come from the next one.
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;
            (*particle).KeyFrameIndex++;
            float v1, invTime, currentValue;
            ref KeyFrame2 nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // Remaining seconds until the next keyframe's start; e.g. ColorR 0.2 toward a target
            // of 1.0 with 0.5 seconds left gives DeltaColorR 1.6 per second.
            invTime = 1.0f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                v1 = 1.0f - random.NextFloat() * 2;
                // Targets are multiplied by the particle's stored mask so the animated color stays
                // tinted by its mask texel.
                currentValue = nextKeyFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = ((currentValue + nextKeyFrame.ColorVariance.R * v1) - (*particle).ColorR) * invTime;
            }
            else
            {
                (*particle).DeltaColorR = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                v1 = 1.0f - random.NextFloat() * 2;
                currentValue = nextKeyFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = ((currentValue + nextKeyFrame.ColorVariance.G * v1) - (*particle).ColorG) * invTime;
            }
            else
            {
                (*particle).DeltaColorG = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                v1 = 1.0f - random.NextFloat() * 2;
                currentValue = nextKeyFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = ((currentValue + nextKeyFrame.ColorVariance.B * v1) - (*particle).ColorB) * invTime;
            }
            else
            {
                (*particle).DeltaColorB = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                v1 = 1.0f - random.NextFloat() * 2;
                currentValue = nextKeyFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = ((currentValue + nextKeyFrame.ColorVariance.A * v1) - (*particle).ColorA) * invTime;
            }
            else
            {
                (*particle).DeltaColorA = 0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                v1 = 1.0f - random.NextFloat() * 2;
                (*particle).DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * v1) - (*particle).SizeX) * invTime;
            }
            else
            {
                (*particle).DeltaSizeX = 0f;
            }
            // Drawn whether or not the Frame flag is set, so each call draws the same count of
            // random values.
            v1 = 1.0f - random.NextFloat() * 2f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * v1) - (*particle).Frame) * invTime;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v1;
            }
            return true;
        }
    }
}
