/*
 * Advances one particle layer by one frame: it ages and moves the existing particles, spawns new
 * ones from the layer's emitter contexts, and gives each new particle a matching emitter context
 * on the birth layer so that a child layer can emit from it. Update drives the work.
 * ProcessLifeTime checks whether a particle is still inside its current key-frame segment,
 * StepParticle integrates a particle that stays inside it, and NextKeyFrame computes per-second
 * deltas toward the next key frame or reports that the particle has ended. Particles live in
 * layer.ParticlesData as packed Particle16236616 records, and particle i is paired with
 * birthlayer.EmitterContexts[i]. Every add or remove therefore touches both. InitParticle must run
 * before NextKeyFrame on a new particle, because the deltas are measured from the starting values
 * it writes.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2130167293 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets the layer's byte buffer as an array of Particle16236616, so the
        /// stride it indexes with is exactly this size.
        /// </summary>
        public unsafe override int ParticleSize
        {  
            get
            {
                return sizeof(Particle16236616);
            }
        }

        /// <summary>
        /// Writes every field of a fresh particle from three sources: the layer's emitter, the
        /// first key frame and the spawning emitter context. Each randomized value is base +
        /// variance * rand, with rand = 1 - 2 * NextFloat(). The delta argument places the particle
        /// along the path the emitter context moved this frame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
             Vector2D texCoords;
             Vector2D position;
            ref var emitter = ref layer.Emitter;

            // Worked example: LifeTime 2, LifeTimeVariance 0.5 and a draw of 0.25 give rand 0.5,
            // so the particle lives 2.25 seconds.
            var rand = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            {
                Vector2D offsetPos;

                // EmitPosition = Position + (PrevPosition - Position) * delta. A delta of 0 starts
                // the particle at the context's current position, and 1 starts it at the previous
                // one. Example: Position (10,0), PrevPosition (0,0), delta 0.25 gives (7.5,0).
                // Update passes 0 for burst spawns and a fraction of the frame for rate spawns.
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out offsetPos);
                Vector2D.Multiply(in offsetPos, delta, out offsetPos);
                Vector2D.Add(in emitterContext.Position, in offsetPos, out particle->EmitPosition);
            }

            {
                // The emitter function yields a local offset, which is then jittered and shifted
                // relative to origin before the transform is applied.
                layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

                {
                    // The two jitter draws are kept in texCoords and reused below to pick the
                    // color-mask pixel. A particle's mask color therefore depends on where inside
                    // the variance box it landed.
                    texCoords.X = random.NextFloat();
                    position.X += (texCoords.X * 2f - 1f) * emitter.PositionVariance.X; //amplitude minus one to plus one
                    position.X += emitter.EmitterPosition.X - origin.X;
                    texCoords.Y = random.NextFloat();
                    position.Y += (texCoords.Y * 2f - 1f) * emitter.PositionVariance.Y; //amplitude minus one to plus one
                    position.Y += emitter.EmitterPosition.Y - origin.Y;
                }

                // Only the 2x2 linear part of the transform (A, B, C, D) is applied. Position
                // stays relative to EmitPosition, and RenderPosition is always their sum.
                particle->Position.X = transform.A * position.X + transform.B * position.Y;
                particle->Position.Y = transform.C * position.X + transform.D * position.Y;

                particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            }

            rand = 1.0f - random.NextFloat() * 2.0f;
            // The angle is taken in degrees, turned into a unit vector, rotated by the same
            // transform as the position and then scaled by the randomized speed.
            var angle = MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand);
            MathHelper.CosSin(angle, out var x, out var y);

            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            rand = 1.0f - random.NextFloat() * 2.0f;
            var speed = emitter.Speed + emitter.SpeedVariance * rand;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;

            // The context's velocity is added after the speed scaling, weighted by
            // SpeedInheritance. A value of 0 keeps the particle's own velocity unchanged.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The draws pick a pixel by truncation. With Width 64 and a draw of 0.5 the column is
            // (int)(0.5 * 63) = 31.
            var colorMaskPosX = (int)(texCoords.X * (emitter.ColorMaskImageSize.Width - 1));
            var colorMaskPosY = (int)(texCoords.Y * (emitter.ColorMaskImageSize.Height - 1));
            // ColorMaskImage is read as the address of row-major 32-bit ARGB pixels, Width pixels
            // per row.
            var colorPtr = (uint*)(nint)(emitter.ColorMaskImage);
            colorPtr += colorMaskPosX + colorMaskPosY * emitter.ColorMaskImageSize.Width;
            var tmpColor = new Color { Argb = *colorPtr };
            // Each byte channel is normalized to 0..1, so the mask multiplies colors rather than
            // replacing them.
            var colorMask = new ColorF
            {
                R = tmpColor.R / 255.0f,
                G = tmpColor.G / 255.0f,
                B = tmpColor.B / 255.0f,
                A = tmpColor.A / 255.0f,
            };

            rand = 1.0f - random.NextFloat() * 2.0f;
            // Each channel takes the first key frame's color, multiplies it by the mask, lerps
            // toward the context color by ColorInheritance and adds variance. Example: color 1,
            // mask 0.5, inheritance 0.25, context 0.8 gives 0.5 * 0.75 + 0.2 = 0.575 before
            // variance. The mask is stored so NextKeyFrame can scale later targets by it.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            // Size follows the same blend without a mask. RenderSize is copied now because the new
            // emitter context reads it before the particle is ever stepped.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
            particle->RenderSizeX = particle->SizeX;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rand;
            particle->RenderSizeY = particle->SizeY;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            // Frame starts from the first key frame. FrameSpeed comes from the emitter here, and
            // NextKeyFrame may replace it.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }

        /// <summary>
        /// frameTime is in milliseconds and is turned into seconds. inv converts leftover seconds
        /// into the fraction of this frame that InitParticle uses to interpolate spawn positions.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var delta = frameTime * 0.001f;
            var inv = 1.0f / delta;

            // The layer clock is advanced before it is copied into the physics context used by
            // every StepParticle call this frame.
            layer.ElapsedTime += delta;

            // The buffer stays pinned for the whole method because both the step loop and the
            // spawning code write through this pointer.
            fixed (byte* ptr = layer.ParticlesData)
            {
                var particle = (Particle16236616*)ptr;

                var birthlayer = layer.BirthLayer;

                // A single stack context holds gravity and wind scaled once per frame and is
                // shared by all particles, including the ones spawned below.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // A particle still inside its segment is stepped. Otherwise NextKeyFrame either
                // ends it or moves it into the next segment. In both cases --i reprocesses the
                // same slot. When the segment changes, the delta just added is taken back first,
                // so ProcessLifeTime re-adds it against the new boundary. Example: age 0.95,
                // boundary 1.0, delta 0.1 gives 1.05, which fails. After the frame advances the
                // age is back to 0.95 and the check is retried. After a loop restart the age
                // becomes -delta and returns to 0.
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    if (ProcessLifeTime(&particle[i], layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &particle[i], delta);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[i]))
                        {
                            // The birth-layer emitter at the same index is removed together with
                            // the particle.
                            birthlayer.RemoveEmitter(i);

                            --layer.ParticlesCount;
                            // This is a swap-remove: the last particle moves into slot i and order
                            // is not kept. The moved particle is handled next because of --i.
                            particle[i] = particle[layer.ParticlesCount];
                        }
                        else
                        {
                            particle[i].ElapsedTime -= delta;
                        }

                        --i;

                        continue;
                    }

                    // A surviving particle publishes its state to its paired birth-layer context
                    // so child emitters follow it. The old position is kept as PrevPosition for
                    // InitParticle's interpolation.
                    ref var emitterContext = ref birthlayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particle[i].RenderPosition;
                    emitterContext.Direction = particle[i].Direction;
                    emitterContext.Color.R = particle[i].ColorR;
                    emitterContext.Color.G = particle[i].ColorG;
                    emitterContext.Color.B = particle[i].ColorB;
                    emitterContext.Color.A = particle[i].ColorA;
                    emitterContext.Size.X = particle[i].RenderSizeX;
                    emitterContext.Size.Y = particle[i].RenderSizeY;
                }

                // Prepare runs once per frame, before any Emit call from either spawning loop.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // The configured limit is clamped to the layer's capacity, so ParticlesCount never
                // grows past layer.Capacity in either spawning loop.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                // Burst emission spawns each context's pending EmitParticleCount with a delta of 0
                // until the limit is hit. Any remainder stays pending for later frames. These
                // particles are not stepped this frame.
                for (int i = 0; i < layer.EmittersCount; ++i)
                {
                    ref var emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particle[layer.ParticlesCount], 0.0f);
                        // This sets the deltas toward key frame 1. Its result is not checked here.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

                        // The new child context starts with PrevPosition equal to Position, so its
                        // first interpolation covers no distance. Its EmitParticleCount is the
                        // burst the child layer will spawn from it.
                        ref var newEmitterContext = ref birthlayer.AddEmitter();
                        newEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
                        newEmitterContext.PrevPosition = newEmitterContext.Position;
                        newEmitterContext.Direction = particle[layer.ParticlesCount].Direction;
                        newEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
                        newEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
                        newEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
                        newEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
                        newEmitterContext.Size.X = particle[layer.ParticlesCount].RenderSizeX;
                        newEmitterContext.Size.Y = particle[layer.ParticlesCount].RenderSizeY;
                        newEmitterContext.EmitParticleCount = birthlayer.EmitterEnvironment.InitialParticleCount;
                        newEmitterContext.EmitCount = 0.0f;
                        newEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
                        // A child emitter that fails the probability roll starts at float.MinValue
                        // elapsed time, which is below zero, so the rate loop skips it and it
                        // never emits by rate.
                        newEmitterContext.ElapsedTime = random.NextFloat() <= birthlayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        ++layer.ParticlesCount;
                        --emitterContext.EmitParticleCount;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate acts as seconds per particle: the accumulator gains delta and loses
                // EmissionRate for each spawn. Example: rate 0.02, stored 0.005 and delta 0.016
                // make 0.021. One particle is spawned and 0.001 carries over.
                var emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0.0f) // <= 0 - no emission
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        // The context's clock advances even on frames where Duration or the emit
                        // window keeps it from emitting.
                        var elapsedTime = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        if (emitterEnvironment.Duration != -1) // -1 - infinity emission
                        {
                            // Past Duration the context skips emitting entirely, and its EmitCount
                            // is left as it was.
                            if (elapsedTime > emitterEnvironment.Duration)
                                continue;
                        }

                        // The emit window is a fraction of the context's LifeTime. Example:
                        // LifeTime 2, start 0.25, end 0.5 lets the context emit only between 0.5 s
                        // and 1.0 s of its age.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            var startPercentTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endPercentTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startPercentTime || emitterContext.ElapsedTime > endPercentTime)
                            {
                                continue;
                            }
                        }

                        var emitCount = emitterContext.EmitCount + delta;
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            // After the subtraction, emitCount is how long before the frame's end
                            // this particle would have been born. An earlier spawn has a larger
                            // remainder and starts closer to PrevPosition. Example: delta 0.016,
                            // rate 0.005, remainder 0.011 gives fraction 0.6875.
                            emitCount -= emissionRate;

                            InitParticle(random, layer, ref emitterContext, origin, transform, &particle[layer.ParticlesCount], emitCount * inv);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

                            // The new particle is aged by its remainder. If that crosses segment
                            // boundaries, frames advance with no extra time until it fits or ends.
                            // An ended particle is not counted, so the next spawn reuses its slot.
                            bool kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref var newEmitterContext = ref birthlayer.AddEmitter();
                                // PrevPosition is recorded before the catch-up step and Position
                                // after it, so the child context sees the path moved during the
                                // remainder.
                                newEmitterContext.PrevPosition = particle[layer.ParticlesCount].RenderPosition;
                                StepParticle(layer.PhysicsEnvironment, context, &particle[layer.ParticlesCount], emitCount);
                                newEmitterContext.Position = particle[layer.ParticlesCount].RenderPosition;
                                newEmitterContext.Direction = particle[layer.ParticlesCount].Direction;
                                newEmitterContext.Color.R = particle[layer.ParticlesCount].ColorR;
                                newEmitterContext.Color.G = particle[layer.ParticlesCount].ColorG;
                                newEmitterContext.Color.B = particle[layer.ParticlesCount].ColorB;
                                newEmitterContext.Color.A = particle[layer.ParticlesCount].ColorA;
                                newEmitterContext.Size.X = particle[layer.ParticlesCount].RenderSizeX;
                                newEmitterContext.Size.Y = particle[layer.ParticlesCount].RenderSizeY;
                                newEmitterContext.EmitParticleCount = birthlayer.EmitterEnvironment.InitialParticleCount;
                                // Example: remainder 0.011 and delta 0.016 store -0.005. If the
                                // birth layer's next update adds the same delta, its accumulator
                                // becomes 0.011.
                                newEmitterContext.EmitCount = emitCount - delta;
                                newEmitterContext.LifeTime = particle[layer.ParticlesCount].LifeTime;
                                newEmitterContext.ElapsedTime = random.NextFloat() <= birthlayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                ++layer.ParticlesCount;
                            }
                        }
                        // When the limit stopped spawning with a backlog, whole intervals are
                        // dropped so they do not burst out on later frames. Example: 0.05 with
                        // rate 0.02 becomes 0.01.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }

                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still before the start time of
        /// the key frame at KeyFrameIndex. After NextKeyFrame, that index is the frame being
        /// approached. Example: LifeTime 2 and StartTimePercent 0.5 end the segment at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are scaled per component by the layer scale once per frame, not per
            // particle.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances a particle by timeInSeconds. Animated attributes move linearly by the
        /// per-second deltas from NextKeyFrame, so they reach their targets at the segment
        /// boundary. Velocity is then updated from the summed forces before position is moved by
        /// the new velocity. The final render position gets a blend and a curve offset that are not
        /// stored back into Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;

            particle->ColorG += particle->DeltaColorG * timeInSeconds;

            particle->ColorB += particle->DeltaColorB * timeInSeconds;

            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX; // абсолютный размер

            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY; // абсолютный размер

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D gravityForce = Vector2D.Zero;
            Vector2D magneticForce, airForce;

            // центростремительные и тангенциальные силы
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radialVelocity, tangentialVelocity;

                Vector2D.Normalize(particle->Position, out radialVelocity);
                tangentialVelocity = new Vector2D(radialVelocity.Y, -radialVelocity.X);

                radialVelocity.X *= particle->RadialAccel;
                radialVelocity.Y *= particle->RadialAccel;

                tangentialVelocity.X *= particle->TangentialAccel;
                tangentialVelocity.Y *= particle->TangentialAccel;

                gravityForce.X = radialVelocity.X + tangentialVelocity.X;
                gravityForce.Y = radialVelocity.Y + tangentialVelocity.Y;
            }

            // гравитация
            gravityForce.X += context->Gravity.X;
            gravityForce.Y += context->Gravity.Y;

            // магнетизм
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(gravityForce, magneticForce, out gravityForce);

            // сопротивление воздуха
            airForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(gravityForce, airForce, out gravityForce);

            // скорость
            particle->Direction.X += gravityForce.X * timeInSeconds;
            particle->Direction.Y += gravityForce.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // ветер
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // tx is the particle's age as a fraction of its lifetime, scaled by
            // BlendAlphaMultiplier. Example: age 1 of 2 with multiplier 0.5 gives 0.25. Only
            // RenderPosition is blended toward BlendPosition, so the effect does not compound
            // across steps.
            var tx = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, tx, out particle->RenderPosition);

            var sc = particle->ElapsedTime / particle->LifeTime;
            // The curve point at the same age fraction is added as an offset each step. Like the
            // blend, it does not feed back into Position.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, sc, out var spiralForce);
            Vector2D.Add(particle->RenderPosition, spiralForce, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle into its next segment. The departing frame's flags pick which
        /// attributes animate, and each animated attribute gets a per-second delta that reaches the
        /// next frame's randomized target exactly at that frame's start time. Returns true while
        /// the particle continues.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // At the last key frame, a looping particle restarts at frame 0 with its age reset to
            // zero. A particle that does not loop reports false so the caller can remove it. A
            // particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // The flags come from the frame being left, not from the frame being approached.
            ref var keyframe = ref keyframes[particle->KeyFrameIndex]; //переход на следующий кадр
            var particlesFlags = keyframe.UpdateFlags;

            ++particle->KeyFrameIndex; //следующий кадр

            float rand;
            float inv;

            ref var nextFrame = ref keyframes[particle->KeyFrameIndex];
            // inv is one over the seconds left until the next boundary. Example: StartTimePercent
            // 0.5, LifeTime 2 and age 0.2 give 1 / 0.8 = 1.25.
            inv = 1.0f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((particlesFlags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                // The target color is scaled by the particle's own mask so the tint from
                // InitParticle persists. Example: target 1, mask 0.5, no variance, current 0.2 and
                // inv 1.25 give a delta of (0.5 - 0.2) * 1.25 = 0.375.
                var r = (nextFrame.Color.R * particle->ColorMaskR);
                particle->DeltaColorR = (r + nextFrame.ColorVariance.R * rand - particle->ColorR) * inv;
            }
            else
            {
                // A zero delta holds the channel at its current value through this segment.
                particle->DeltaColorR = 0.0f;
            }

            if ((particlesFlags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                var g = (nextFrame.Color.G * particle->ColorMaskG);
                particle->DeltaColorG = (g + nextFrame.ColorVariance.G * rand - particle->ColorG) * inv;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((particlesFlags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                var b = (nextFrame.Color.B * particle->ColorMaskB);
                particle->DeltaColorB = (b + nextFrame.ColorVariance.B * rand - particle->ColorB) * inv;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((particlesFlags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                var a = (nextFrame.Color.A * particle->ColorMaskA);
                particle->DeltaColorA = (a + nextFrame.ColorVariance.A * rand - particle->ColorA) * inv;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((particlesFlags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                // Size targets are not masked, unlike the color targets.
                particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * rand - particle->SizeX) * inv;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((particlesFlags & ParticlesFlags.SizeY) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (nextFrame.Size.Y + nextFrame.SizeVariance.Y * rand - particle->SizeY) * inv;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }

            if ((particlesFlags & ParticlesFlags.Rotate) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (nextFrame.Rotate + nextFrame.RotateVariance * rand - particle->Rotate) * inv;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            // This draw happens whether or not the Frame flag is set, so the number of random
            // draws per call does not depend on that flag.
            rand = 1.0f - random.NextFloat() * 2.0f;

            if ((particlesFlags & ParticlesFlags.Frame) != 0)
            {
                // With the flag set, FrameSpeed is chosen so Frame reaches the next frame's
                // randomized value at the boundary.
                particle->FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * rand - particle->Frame) * inv;
            }
            else
            {
                // Without the flag, FrameSpeed is redrawn from the emitter at every key-frame
                // change.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }
          
            return true;
        }
    }
}
