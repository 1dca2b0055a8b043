/*
 * Advances one particle layer by one frame, holding its particles as fixed-size records in the
 * layer's raw byte buffer. Live particles are aged first: each either takes a physics step or
 * moves to its next key frame, and it is removed when it has no next key frame. Afterwards each
 * emitter context first spends its pending burst count, then emits at a fixed interval, through
 * InitParticle followed by NextKeyFrame. Every particle is mirrored into the birth layer's emitter
 * context at the same index, so that layer can emit from it. NextKeyFrame must run after
 * InitParticle, because it sets the per-second deltas that StepParticle applies.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1071105517 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads layer.ParticlesData as a packed array of
        /// these records.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle14139464);
        /// <summary>
        /// Fills the record at particle; delta picks where along this frame's emitter path the
        /// particle starts, so 0 gives the current position and 1 gives PrevPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D position;
            Vector2D randomPosition;

            ref var emitter = ref layer.Emitter;

            // Maps a draw r to 1 - 2r, so r = 0 gives 1, r = 0.5 gives 0 and r = 1 gives -1; this
            // is used as a signed factor on each variance below.
            var randomValue = 1.0f - random.NextFloat() * 2.0f;

            // With LifeTime 2 and LifeTimeVariance 0.5, the result lies between 1.5 and 2.5
            // seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitPosition;
            // EmitPosition = Position + (PrevPosition - Position) * delta; with delta 0.25, the
            // particle starts a quarter of the way back along the segment.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPosition);
            Vector2D.Multiply(in emitPosition, delta, out emitPosition);
            Vector2D.Add(in emitterContext.Position, in emitPosition, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

            // The two draws are kept in randomPosition because they later pick the color mask
            // pixel, so a particle's jitter and its mask color come from the same draw.
            randomPosition.X = random.NextFloat();
            position.X += (randomPosition.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            randomPosition.Y = random.NextFloat();
            position.Y += (randomPosition.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the linear part A, B, C, D is applied and no translation, because Position is
            // an offset from EmitPosition and not an absolute point.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The launch direction is the untransformed offset shifted by DirectionOrigin. A zero
            // result skips Normalize and stays zero, so the particle then moves only by inherited
            // emitter motion.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            if (position.X != 0.0f || position.Y != 0.0f)
            {
                Vector2D.Normalize(in position, out position);
            }

            // The transform is applied after normalization, so a scaling transform also scales the
            // launch speed.
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            var scalar = emitter.Speed + emitter.SpeedVariance * randomValue;
            particle->Direction.X *= scalar;
            particle->Direction.Y *= scalar;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomValue;

            // Adds the emitter's own velocity, scaled by SpeedInheritance, on top of the launch
            // velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps the stored draws onto pixel indices; with Width 64 and a draw of 0.5, x =
            // (int)(0.5 * 63) = 31.
            int x = (int)(randomPosition.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(randomPosition.Y * (emitter.ColorMaskImageSize.Height - 1));

            // The mask is read as row-major 32-bit pixels, so the index is x + y * Width.
            var colors = (uint*)emitter.ColorMaskImage;
            colors += x + y * emitter.ColorMaskImageSize.Width;

            Color color;
            color.Argb = *colors;

            ColorF colorScale;
            // Converts each byte to 0..1, so 255 gives 1.0 and 128 gives about 0.502.
            colorScale.R = color.R * (1.0f / 255.0f);
            colorScale.G = color.G * (1.0f / 255.0f);
            colorScale.B = color.B * (1.0f / 255.0f);
            colorScale.A = color.A * (1.0f / 255.0f);

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Each channel is the first key frame's color times the mask, blended with the
            // emitter's color by ColorInheritance, plus variance. With key R 1.0, mask 0.5,
            // inheritance 0.25 and emitter R 0.8, the result is 0.5 * 0.75 + 0.8 * 0.25 = 0.575
            // before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask factor is stored because NextKeyFrame multiplies every later target color
            // by it.
            particle->ColorMaskR = colorScale.R;
            particle->ColorR *= colorScale.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorScale.G;
            particle->ColorG *= colorScale.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorScale.B;
            particle->ColorB *= colorScale.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorScale.A;
            particle->ColorA *= colorScale.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // Only the X size is kept. RenderSizeX is a separate copy because StepParticle adds
            // turbulence to it without changing the interpolated SizeX.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;
            particle->RenderSizeX = particle->SizeX;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;
            // This rate holds until NextKeyFrame sets FrameSpeed again.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
        }
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, so a 16 ms frame gives delta 0.016 s.
            float delta = frameTime * 0.001f;
            // Used to turn leftover emission time into a fraction of this frame for InitParticle.
            float reciprocalDelta = 1.0f / delta;
            layer.ElapsedTime += delta;

            // Pins the byte array so the particle pointers stay valid for the whole update.
            fixed (byte* pParticlesBytes = layer.ParticlesData)
            {
                var pParticles = (Particle14139464*)pParticlesBytes;

                var birthLayer = layer.BirthLayer;
                // Holds this frame's scaled gravity, scaled wind and layer age; it lives only for
                // this call and is shared by every StepParticle call.
                var physicsEnvironmetnContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmetnContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmetnContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds delta and reports whether the particle is still before
                    // its current target key frame.
                    if (ProcessLifeTime(pParticles + i, layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmetnContext, pParticles + i, delta);
                    }
                    else
                    {
                        // The particle has passed its key frame. If NextKeyFrame cannot continue,
                        // the last particle is copied into slot i; otherwise delta is taken back
                        // so the revisit adds it again and tests it against the new key frame.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pParticles + i))
                        {
                            // Removed together with the particle, because
                            // birthLayer.EmitterContexts[i] is read as the partner of particle i.
                            birthLayer.RemoveEmitter(i);

                            layer.ParticlesCount--;
                            pParticles[i] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            pParticles[i].ElapsedTime -= delta;
                        }

                        // Revisits slot i, which now holds the moved-in last particle or the same
                        // particle at its new key frame.
                        i--;

                        continue;
                    }

                    ref var birthEmitterContext = ref birthLayer.EmitterContexts[i];
                    // The old Position becomes PrevPosition, so the birth layer can place its
                    // particles along this frame's path.
                    birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                    birthEmitterContext.Position = pParticles[i].RenderPosition;
                    birthEmitterContext.Direction = pParticles[i].Direction;
                    birthEmitterContext.Color.R = pParticles[i].ColorR;
                    birthEmitterContext.Color.G = pParticles[i].ColorG;
                    birthEmitterContext.Color.B = pParticles[i].ColorB;
                    birthEmitterContext.Color.A = pParticles[i].ColorA;
                    birthEmitterContext.Size.X = pParticles[i].RenderSizeX;
                }

                // Runs once, before any Emit call this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // The emission limit can never exceed the buffer capacity, so writes at pParticles
                // + ParticlesCount stay inside ParticlesData.
                var emitterParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (emitterParticleLimit > layer.Capacity)
                {
                    emitterParticleLimit = layer.Capacity;
                }

                // Pending burst particles are born at the emitter's current position (delta 0) and
                // are not aged or stepped this frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 &&
                        layer.ParticlesCount < emitterParticleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, pParticles + layer.ParticlesCount, 0.0f);

                        // The result is ignored; the call sets the deltas toward the next key
                        // frame.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount);

                        ref var birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = pParticles[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so the first emission from this context
                        // has no path to spread along.
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = pParticles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = pParticles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = pParticles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = pParticles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = pParticles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = pParticles[layer.ParticlesCount].RenderSizeX;

                        // Children start with the birth layer's initial burst. A failed
                        // EmitProbability roll sets ElapsedTime to float.MinValue, which keeps the
                        // context negative.
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0.0f;
                        birthEmitterContext.LifeTime = pParticles[layer.ParticlesCount].LifeTime;
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        // The count goes up only after the record is written, because pParticles +
                        // ParticlesCount addresses the slot being filled.
                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;

                // emissionRate is seconds per particle. With 0.05 and delta 0.016, the accumulator
                // reads 0.016, 0.032, 0.048, then 0.064, which emits one particle and leaves
                // 0.014.
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        // Age advances even for contexts that end up skipped below.
                        float elapsedTime = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 means the context emits without a time limit.
                        if (emitterEnvironment.Duration != -1.0f && elapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // The window is a fraction of the context's LifeTime; with LifeTime 2,
                        // start 0.25 and end 0.75, emission happens between 0.5 s and 1.5 s.
                        // Outside the window EmitCount is not updated, so no time builds up.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                            emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startTime ||
                                emitterContext.ElapsedTime > endTime)
                            {
                                continue;
                            }
                        }

                        float emitCount = emitterContext.EmitCount + delta;

                        while (emitCount >= emissionRate &&
                            layer.ParticlesCount < emitterParticleLimit)
                        {
                            // After the subtraction, emitCount is how long ago within this frame
                            // the particle was due.
                            emitCount -= emissionRate;

                            // The leftover as a fraction of the frame moves the start point back
                            // toward PrevPosition; 0.014 / 0.016 = 0.875 starts it near the
                            // previous position.
                            InitParticle(random, layer, ref emitterContext, origin, transform, pParticles + layer.ParticlesCount, emitCount * reciprocalDelta);

                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(pParticles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pParticles + layer.ParticlesCount))
                                kept = ProcessLifeTime(pParticles + layer.ParticlesCount, layer.KeyFrames, 0);
                            // A particle that is not kept leaves ParticlesCount unchanged, so the
                            // next emission reuses its slot.
                            if (kept)
                            {
                                ref var birthEmitterContext = ref birthLayer.AddEmitter();
                                // PrevPosition is taken before the leftover step and Position
                                // after it, so the child sees the particle's path over that time.
                                birthEmitterContext.PrevPosition = pParticles[layer.ParticlesCount].RenderPosition;
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmetnContext, pParticles + layer.ParticlesCount, emitCount);
                                birthEmitterContext.Position = pParticles[layer.ParticlesCount].RenderPosition;
                                birthEmitterContext.Direction = pParticles[layer.ParticlesCount].Direction;
                                birthEmitterContext.Color.R = pParticles[layer.ParticlesCount].ColorR;
                                birthEmitterContext.Color.G = pParticles[layer.ParticlesCount].ColorG;
                                birthEmitterContext.Color.B = pParticles[layer.ParticlesCount].ColorB;
                                birthEmitterContext.Color.A = pParticles[layer.ParticlesCount].ColorA;
                                birthEmitterContext.Size.X = pParticles[layer.ParticlesCount].RenderSizeX;

                                birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Starts the child's accumulator at leftover minus delta; with
                                // 0.014 and 0.016 it starts at -0.002, so adding one frame's delta
                                // gives the leftover.
                                birthEmitterContext.EmitCount = emitCount - delta;
                                birthEmitterContext.LifeTime = pParticles[layer.ParticlesCount].LifeTime;
                                birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }

                        // Reached when the particle limit stopped the loop. Whole intervals are
                        // dropped, so 0.23 with rate 0.05 becomes 0.03, and a capped layer does
                        // not burst once slots free up.
                        if (emitCount >= emissionRate)
                        {
                            emitCount = emitCount % emissionRate;
                        }

                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }
        /// <summary>
        /// The threshold uses the current KeyFrameIndex, which after NextKeyFrame is the target key
        /// frame. With LifeTime 2 and StartTimePercent 0.5, the result stays true while ElapsedTime
        /// &lt; 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Scales the environment's gravity and wind by the layer's scale into the per-frame
        /// context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Advances one particle by timeInSeconds. Color, size and rotation change linearly by
        /// their per-second deltas, and motion uses velocity first, then position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;

            // The radial direction is the unit offset from EmitPosition, and (y, -x) is
            // perpendicular to it; a zero offset gives no radial or tangential push.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D normal;

                Vector2D.Normalize(particle->Position, out normal);

                Vector2D tangent = new Vector2D(normal.Y, -normal.X);

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;

                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;

                acceleration.X = normal.X + tangent.X;
                acceleration.Y = normal.Y + tangent.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D magnetic;
            // The pull is proportional to the distance from MagneticPoint, measured before
            // blending and turbulence move the render position.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(acceleration, magnetic, out acceleration);

            Vector2D airResistance;
            // A drag proportional to velocity and opposed to it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(acceleration, airResistance, out acceleration);

            // Velocity is updated before position, so this step's acceleration already moves the
            // particle. Wind then shifts the position directly without changing velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend grows with age. At age 1 of a 2 second life with multiplier 1, blendScalar
            // is 0.5, which mixes halfway toward BlendPosition.
            float blendScalar = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendScalar, out particle->RenderPosition);

            // The turbulence sample point drifts over the layer's age by TurbulenceEvolution and
            // is truncated to whole pixels.
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Mirror tiling: the absolute coordinate is split into a tile index and a local
            // coordinate, and odd tiles are flipped. With Width 100, x = 250 gives tile 2 and x =
            // 50; x = 130 gives tile 1 and 30 + (99 - 60) = 69.
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            int ix = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int iy = y / physicsEnvironment.TurbulenceMapImageSize.Height;

            x -= ix * physicsEnvironment.TurbulenceMapImageSize.Width;
            y -= iy * physicsEnvironment.TurbulenceMapImageSize.Height;

            x += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (x << 1)) * (ix & 1);
            y += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (y << 1)) * (iy & 1);

            // Ramps turbulence from 0 to full over TurbulenceFadeInTime seconds of the particle's
            // age.
            var turbulenceFadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceFadeIn > 1.0f)
            {
                turbulenceFadeIn = 1.0f;
            }

            var bytes = (byte*)physicsEnvironment.TurbulenceMapImage;

            Vector2D turbulence;
            // One byte per pixel: X comes from row y and Y from the vertically mirrored row in the
            // same column.
            turbulence.X = (bytes + x)[y * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulence.Y = (bytes + x)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - y) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Maps a byte to -1..1, so 0 gives -1, 255 gives 1 and 128 gives about 0.004.
            Vector2D.Multiply(turbulence, 2.0f / 255.0f, out turbulence);
            Vector2D.Subtract(turbulence, 1.0f, out turbulence);

            Vector2D.Multiply(turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeIn, out Vector2D turbulencePosition);
            Vector2D.Add(particle->RenderPosition, turbulencePosition, out particle->RenderPosition);

            // Only X turbulence changes the rendered size, and the result is clamped at zero.
            float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeIn;
            particle->RenderSizeX += turbulence.X * turbulenceAffectSize;
            if (particle->RenderSizeX < 0.0f)
            {
                particle->RenderSizeX = 0.0f;
            }
        }
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // At the last key frame, loopback restarts from frame 0 with elapsed time reset;
            // otherwise false means the particle has expired. A particle with no lifetime expires
            // even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref var fromKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the key frame being left decide which properties move toward the next
            // one.
            var updateFlags = fromKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float lifeTime;
            float randomValue;

            ref var toKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // lifeTime is the reciprocal of the seconds left until the target key frame. Each
            // delta is (target - current) * lifeTime, so the value reaches its target on time.
            // With LifeTime 2, target 0.5 and ElapsedTime 0.2, the time left is 0.8 s; R from 0.2
            // to 0.6 then moves at 0.5 per second.
            lifeTime = 1.0f / (toKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                // The target color is scaled by the particle's own mask factor, as its start color
                // was.
                var colorValue = toKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (colorValue + toKeyFrame.ColorVariance.R * randomValue - particle->ColorR) * lifeTime;
            }
            else
            {
                // A cleared flag holds the channel at its current value until the next key frame.
                particle->DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                var colorValue = toKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (colorValue + toKeyFrame.ColorVariance.G * randomValue - particle->ColorG) * lifeTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }


            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                var colorValue = toKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (colorValue + toKeyFrame.ColorVariance.B * randomValue - particle->ColorB) * lifeTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }


            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                var colorValue = toKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (colorValue + toKeyFrame.ColorVariance.A * randomValue - particle->ColorA) * lifeTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }


            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (toKeyFrame.Size.X + toKeyFrame.SizeVariance.X * randomValue - particle->SizeX) * lifeTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                randomValue = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (toKeyFrame.Rotate + toKeyFrame.RotateVariance * randomValue - particle->Rotate) * lifeTime;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            // A single draw serves both branches.
            randomValue = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag set, FrameSpeed becomes the rate that reaches the target
                // frame on time; otherwise it is drawn again from the emitter.
                particle->FrameSpeed = (toKeyFrame.Frame + toKeyFrame.FrameVariance * randomValue - particle->Frame) * lifeTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
            }

            return true;
        }
    }
}
