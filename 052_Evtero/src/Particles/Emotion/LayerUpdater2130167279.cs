/*
 * Simulates one particle layer per frame over a raw buffer of Particle16236616 structs: Update
 * ages and moves live particles, releases those whose last key frame is done, then spawns new
 * particles from the layer's emitter contexts. Each particle is mirrored by an emitter context in
 * the birth layer that follows its position, direction, colour and size, and a released particle
 * hands its final state to a new context in the death layer. InitParticle rolls starting values,
 * NextKeyFrame turns the next key frame into per-second deltas, ProcessLifeTime ages a particle
 * against its target key frame, and StepParticle integrates the deltas and physics forces.
 * NextKeyFrame must follow InitParticle before a particle is stepped, because only it sets the
 * deltas and the target key frame index.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Evtero.Graphics;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Live particles occupy indices 0 to ParticlesCount-1 of layer.ParticlesData, and a released
    /// particle is replaced by the last one, so particle order is not kept.
    /// </summary>
    public class LayerUpdater2130167279 : LayerUpdater
    {
        /// <summary>
        /// The struct size tells the layer how to size ParticlesData, which Update reinterprets as
        /// an array of Particle16236616.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Fills the starting fields of one particle from the layer's Emitter, key frame 0 and the
        /// parent emitter context. delta picks the emit point along last frame's emitter movement:
        /// 0 uses the context's current Position, 1 its PrevPosition. Each random term uses x = 1 -
        /// 2r, so r = 0.25 gives x = 0.5 and the value lands half the variance above its base.
        /// Per-second deltas are not set here, so NextKeyFrame must be called afterwards.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D random2;
            Vector2D emitPos;

            ref readonly Emitter emitter = ref layer.Emitter;

            //  Init life time
            float x = 1.0f - random.NextFloat() * 2;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * x;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;

            //  Init position

            //  Due to frame skip, pre-calculate position when rendering
            Vector2D lastFramePos;
            // EmitPosition = Position + (PrevPosition - Position) * delta; with Position (10,0),
            // PrevPosition (0,0) and delta 0.25 this gives (7.5,0), a quarter of the way back
            // along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out lastFramePos);
            Vector2D.Multiply(in lastFramePos, delta, out lastFramePos);
            Vector2D.Add(in emitterContext.Position, in lastFramePos, out (*particle).EmitPosition);
            // The emitter shape gives a local offset; Position stays relative to EmitPosition and
            // is placed in the world only through RenderPosition.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitPos);

            //  Variance
            float temp = random.NextFloat();
            // The raw draw is kept in random2 because the same value later picks the colour mask
            // pixel, so a particle's offset and its mask colour are tied together.
            random2.X = temp;
            emitPos.X += (random2.X * 2 - 1) * emitter.PositionVariance.X;
            // The emitter's offset relative to origin is added before the transform, so the 2x2
            // matrix rotates and scales about origin.
            emitPos.X += emitter.EmitterPosition.X - origin.X;

            temp = random.NextFloat();
            random2.Y = temp;
            emitPos.Y += (random2.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitPos.Y += emitter.EmitterPosition.Y - origin.Y;

            //  Transform
            (*particle).Position.X = (transform.A * emitPos.X) + (transform.B * emitPos.Y);
            (*particle).Position.Y = (transform.C * emitPos.X) + (transform.D * emitPos.Y);
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            //  Init direction
            emitPos.X += emitter.DirectionOrigin.X;
            // The direction is the offset plus DirectionOrigin; with DirectionOrigin zero, a
            // particle at offset (3,4) heads along (0.6,0.8) after normalizing.
            emitPos.Y += emitter.DirectionOrigin.Y;

            //  Transform
            if (emitPos.X != 0 || emitPos.Y != 0)
            {
                // A zero vector is left as zero, so such a particle gets no launch speed and moves
                // only by inherited speed and forces.
                Vector2D.Normalize(in emitPos, out emitPos);
            }
            (*particle).Direction.X = (transform.A * emitPos.X) + (transform.B * emitPos.Y);
            (*particle).Direction.Y = (transform.C * emitPos.X) + (transform.D * emitPos.Y);

            //  Init Speed
            x = 1.0f - random.NextFloat() * 2;
            // Scaling turns Direction into a velocity per second, since StepParticle adds
            // Direction * time to Position.
            float speed = emitter.Speed + emitter.SpeedVariance * x;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            //  Init RadialAccel
            x = 1.0f - random.NextFloat() * 2;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * x;

            //  Init TangentialAccel
            x = 1.0f - random.NextFloat() * 2;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * x;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // random2 components come from the same draws as the position roll and map onto
            // columns 0..Width-1 and rows 0..Height-1; for Width 65 and random2.X 0.5 the column
            // is 32.
            int maskImageX = (int)(random2.X * (emitter.ColorMaskImageSize.Width - 1));
            int maskImageY = (int)(random2.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask image is read as row-major 32-bit ARGB pixels, one uint each, so the pixel
            // offset is column + row * Width.
            uint* colorMask = (uint*)emitter.ColorMaskImage;
            colorMask += maskImageX + (maskImageY * emitter.ColorMaskImageSize.Width);
            Color maskColor;
            maskColor.Argb = *colorMask;
            // Each colour channel below starts as key frame 0's colour times the mask, is mixed
            // with the parent context's colour by ColorInheritance (0 keeps its own, 1 takes the
            // parent's, 0.5 averages), then gets its variance; the ColorMask fields keep the
            // factors so NextKeyFrame applies them to later key frame colours.
            ColorF maskColorF;
            // Mask channels become 0..1 factors: 255 gives 1.0 and 51 gives 0.2.
            maskColorF.R = maskColor.R * (1.0f / 255.0f);
            maskColorF.G = maskColor.G * (1.0f / 255.0f);
            maskColorF.B = maskColor.B * (1.0f / 255.0f);
            maskColorF.A = maskColor.A * (1.0f / 255.0f);

            //  Init color R
            x = 1.0f - random.NextFloat() * 2;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = maskColorF.R;
            (*particle).ColorR *= maskColorF.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * x;

            //  Init color G
            x = 1.0f - random.NextFloat() * 2;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = maskColorF.G;
            (*particle).ColorG *= maskColorF.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * x;

            //  Init color B
            x = 1.0f - random.NextFloat() * 2;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = maskColorF.B;
            (*particle).ColorB *= maskColorF.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * x;

            //  Init color A
            x = 1.0f - random.NextFloat() * 2;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = maskColorF.A;
            (*particle).ColorA *= maskColorF.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * x;

            //  Init size X
            x = 1.0f - random.NextFloat() * 2;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * x;
            (*particle).RenderSizeX = (*particle).SizeX;

            //  Init size Y
            x = 1.0f - random.NextFloat() * 2;
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * x;
            (*particle).RenderSizeY = (*particle).SizeY;

            //  Init rotate
            x = 1.0f - random.NextFloat() * 2;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * x;

            //  Init frame
            x = 1.0f - random.NextFloat() * 2;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * x;

            //  Init frame speed
            x = 1.0f - random.NextFloat() * 2;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * x;
        }
    
        /// <summary>
        /// Runs one frame in three passes: ages and steps live particles while syncing or releasing
        /// their birth and death contexts, emits each context's pending initial burst, then emits
        /// by time for contexts whose emission window is open. frameTime is in milliseconds. New
        /// particles are written at index ParticlesCount and counted only once kept, and the
        /// emission passes add none once ParticlesCount reaches the cap.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Milliseconds to seconds: 16 ms becomes 0.016 s.
            float timeInSecond = frameTime * 0.001f;
            // The reciprocal turns leftover emission time into the fraction InitParticle uses to
            // place a particle along the emitter's movement this frame.
            float invTimeInSecond = 1.0f / timeInSecond;

            //  Update elapsed time
            layer.ElapsedTime += timeInSecond;

            // Pins the buffer so the raw pointer stays valid while particles are read and written
            // through it.
            fixed (void* particlesPtr = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)particlesPtr;

                // Birth layer context i follows particle i, and the death layer gets one new
                // context per released particle.
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                //  Some pre-calculate
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                // Computed once per frame and shared by every StepParticle call, including those
                // for particles spawned below.
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                //  Update particle alive
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle's age is still before its target key frame's start,
                    // so it only needs a physics step; false means it reached that key frame and
                    // must start the next segment or be released.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSecond))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, particles + i, timeInSecond);
                    }
                    else
                    {
                        // NextKeyFrame returns false only when the particle is on its last key
                        // frame and cannot loop back.
                        bool needReleaseParticle = NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i) == false;

                        //  Last, end frame
                        if (needReleaseParticle)
                        {
                            //  Remove from birth layer
                            birthLayer.RemoveEmitter(i);

                            //  Add particle to death layer emitter
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            // The death context starts where the particle was last drawn;
                            // PrevPosition equals Position so its first emissions get no
                            // interpolation offset.
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;
                            //  Death layer emit, not need init
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            // The particle's lifetime lets the death layer's start and end emit
                            // percentages scale to it.
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // A roll above EmitProbability sets float.MinValue, which keeps the
                            // context's age negative so the time-based pass skips it; its initial
                            // burst is still emitted.
                            emitterContext.ElapsedTime = random.NextFloat() > deathLayer.EmitterEnvironment.EmitProbability ? float.MinValue : 0.0f;

                            // The last live particle moves into slot i, keeping live particles
                            // contiguous.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Removes this frame's time so re-running ProcessLifeTime on the same
                            // particle, now aimed at the next key frame, does not count the frame
                            // twice.
                            particles[i].ElapsedTime -= timeInSecond;
                        }
                        // Slot i is processed again: after release it holds the moved last
                        // particle, otherwise the same particle with its new key frame.
                        i--;
                        continue;
                    }

                    //  Update birth layer's emitter position
                    ref EmitterContext birthEmitterContext = ref birthLayer.EmitterContexts[i];
                    // Keeping last frame's position lets the birth layer interpolate emit points
                    // between the two positions.
                    birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                    birthEmitterContext.Position = particles[i].RenderPosition;
                    birthEmitterContext.Direction = particles[i].Direction;
                    birthEmitterContext.Color.R = particles[i].ColorR;
                    birthEmitterContext.Color.G = particles[i].ColorG;
                    birthEmitterContext.Color.B = particles[i].ColorB;
                    birthEmitterContext.Color.A = particles[i].ColorA;
                    birthEmitterContext.Size.X = particles[i].RenderSizeX;
                    birthEmitterContext.Size.Y = particles[i].RenderSizeY;
                }

                //  Update emission
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                //  Some pre-calculate
                EmitterContext[] srcEmitterCtxs = layer.EmitterContexts;
                uint emitterLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                // The cap is the smaller of the configured limit and buffer capacity, e.g. limit
                // 500 and capacity 256 give 256.
                emitterLimit = emitterLimit > layer.Capacity ? layer.Capacity : emitterLimit;

                //  Update birth layer's emitter position, must done before emit particle
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Spends the context's pending burst at its current position with delta 0; a
                    // count left because the cap was hit stays for later frames.
                    ref EmitterContext prevEmitterContext = ref srcEmitterCtxs[i];

                    //  Emit particle after layer created
                    //  ElapsedTime is float.MinValue when emitter do not emit particle
                    while (prevEmitterContext.EmitParticleCount > 0 && layer.ParticlesCount < emitterLimit)
                    {
                        InitParticle(random, layer, ref prevEmitterContext, origin, transform, particles + layer.ParticlesCount, 0.0f);

                        // Sets up the particle's first key frame segment; the return value is
                        // ignored here.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                        //  Add particle to birth layer emitter
                        ref EmitterContext posEmitterContext = ref birthLayer.AddEmitter();
                        posEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        posEmitterContext.PrevPosition = posEmitterContext.Position;
                        posEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        posEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        posEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        posEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        posEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        posEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        posEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        // The new particle's birth context gets the birth layer's initial burst
                        // count and its own probability roll, as death contexts do.
                        posEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        posEmitterContext.EmitCount = 0.0f;
                        posEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        posEmitterContext.ElapsedTime = random.NextFloat() > birthLayer.EmitterEnvironment.EmitProbability ? float.MinValue : 0.0f; ;

                        // The particle is counted only after its birth context is added, keeping
                        // context and particle indices aligned.
                        layer.ParticlesCount++;
                        prevEmitterContext.EmitParticleCount--;
                    }
                }

                //  Update the emitter time
                ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;
                // EmissionRate is spent as seconds per particle: EmitCount carries unused seconds
                // between frames and each emission costs one EmissionRate.
                float emissionRateInSecond = emitterEnv.EmissionRate;
                if (emissionRateInSecond > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref srcEmitterCtxs[i];

                        // Advances and reads the context's age in one expression; the age also
                        // drives the window check below.
                        float elapsedTime = emitterContext.ElapsedTime += timeInSecond;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 lets the context emit for as long as it exists.
                        if (emitterEnv.Duration == -1.0f || elapsedTime <= emitterEnv.Duration)
                        {
                            //  Check time range
                            if (emitterEnv.StartEmitTimePercent != 0.0f || emitterEnv.EndEmitTimePercent != 1.0f)
                            {
                                // The window is a fraction of the context's lifetime: with
                                // LifeTime 2, start 0.25 and end 0.5, it emits only while its age
                                // is between 0.5 and 1 second.
                                float startTime = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
                                float endTime = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                {
                                    continue;
                                }
                            }

                            //  Calculate num to emit based on the current time and emitter rate
                            float toEmitCountInSec = emitterContext.EmitCount + timeInSecond;
                            // Worked case: EmissionRate 0.1, a 0.25 s frame and 0.02 carried give
                            // 0.27; particles are emitted with 0.17 and 0.07 left, and 0.07
                            // carries over.
                            while (toEmitCountInSec >= emissionRateInSecond && layer.ParticlesCount < emitterLimit)
                            {
                                // After subtracting, toEmitCountInSec is how long ago in this
                                // frame the particle was born, used as its age and, divided by
                                // frame time, as its placement fraction: 0.17 / 0.25 = 0.68 of the
                                // way toward PrevPosition.
                                toEmitCountInSec -= emissionRateInSecond;    //  const
                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, toEmitCountInSec * invTimeInSecond);

                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                //  Process life time, if particle dead in this frame, these can't see
                                bool isLifeTimeOut = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, toEmitCountInSec);
                                // Catches the particle up by its age: if that age already passes
                                // its target key frame, further key frames are taken with no extra
                                // time until one is still ahead or none is left.
                                while (!isLifeTimeOut && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    isLifeTimeOut = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                // Only a particle still inside a key frame segment is kept;
                                // otherwise ParticlesCount is not raised and the next emission
                                // reuses the same slot.
                                if (isLifeTimeOut)
                                {
                                    //  Add position to emitter
                                    ref EmitterContext emitterPosition = ref birthLayer.AddEmitter();
                                    // PrevPosition is the spawn point and Position is where the
                                    // particle is after stepping by its age, so the birth layer
                                    // sees this frame's movement.
                                    emitterPosition.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, toEmitCountInSec);
                                    emitterPosition.Position = particles[layer.ParticlesCount].RenderPosition;
                                    emitterPosition.Direction = particles[layer.ParticlesCount].Direction;
                                    emitterPosition.Color.R = particles[layer.ParticlesCount].ColorR;
                                    emitterPosition.Color.G = particles[layer.ParticlesCount].ColorG;
                                    emitterPosition.Color.B = particles[layer.ParticlesCount].ColorB;
                                    emitterPosition.Color.A = particles[layer.ParticlesCount].ColorA;
                                    emitterPosition.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    emitterPosition.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    emitterPosition.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Offsets the child context's emission clock by the particle's
                                    // age: with 0.07 left in a 0.25 s frame it starts at -0.18.
                                    emitterPosition.EmitCount = toEmitCountInSec - timeInSecond;
                                    emitterPosition.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    emitterPosition.ElapsedTime = random.NextFloat() > birthLayer.EmitterEnvironment.EmitProbability ? float.MinValue : 0.0f;

                                    layer.ParticlesCount++;
                                }
                            }

                            //  If delay last long, delay in next frame
                            if (toEmitCountInSec >= emissionRateInSecond)
                            {
                                //  Calculate the remainder
                                toEmitCountInSec %= emissionRateInSecond;
                            }

                            //  Delay emission
                            emitterContext.EmitCount = toEmitCountInSec;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and returns whether the age is still before the target
        /// key frame's start, StartTimePercent * LifeTime; with LifeTime 2 and a target at 0.5 it
        /// returns true until the age reaches 1 second. KeyFrameIndex must already point at the
        /// target, as NextKeyFrame sets it.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled by the layer scale once per frame so StepParticle uses them
        /// directly.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(scale, environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Advances a particle by timeInSeconds: colour, size, rotation and frame move by their
        /// per-second rates, then forces change the velocity in Direction and the new velocity
        /// moves Position. RenderPosition is rebuilt from EmitPosition and Position on each call,
        /// so the blend and Bezier offsets added to it never accumulate in Position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            (*particle).ColorR += ((*particle).DeltaColorR * timeInSeconds);
            (*particle).ColorG += ((*particle).DeltaColorG * timeInSeconds);
            (*particle).ColorB += ((*particle).DeltaColorB * timeInSeconds);
            (*particle).ColorA += ((*particle).DeltaColorA * timeInSeconds);
            (*particle).SizeX += ((*particle).DeltaSizeX * timeInSeconds);
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).SizeY += ((*particle).DeltaSizeY * timeInSeconds);
            (*particle).RenderSizeY = (*particle).SizeY;
            (*particle).Rotate += ((*particle).DeltaRotate * timeInSeconds);
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            //  Cache
            Vector2D accel = Vector2D.Zero;
            
            //  Radial accel
            if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
            {
                // Radial acceleration acts along the unit vector from EmitPosition to the
                // particle, tangential along its perpendicular; both are skipped at the exact emit
                // point, which has no direction.
                Vector2D normalPos;
                Vector2D.Normalize(in (*particle).Position, out normalPos);
                // Swapping components and negating one turns the unit vector by 90 degrees: (1,0)
                // becomes (0,-1).
                Vector2D tangentialPos = new Vector2D(normalPos.Y, -normalPos.X);

                normalPos.X *= (*particle).RadialAccel;
                normalPos.Y *= (*particle).RadialAccel;

                tangentialPos.X *= (*particle).TangentialAccel;
                tangentialPos.Y *= (*particle).TangentialAccel;

                accel.X = normalPos.X + tangentialPos.X;
                accel.Y = normalPos.Y + tangentialPos.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            //  Magnetic force
            Vector2D magneticAccel;
            // The magnetic pull grows with distance from the particle's absolute position to
            // MagneticPoint: a particle at (0,0) with point (10,0) and force 0.5 gets (5,0).
            magneticAccel.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            magneticAccel.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(accel, magneticAccel, out accel);

            //  Air resistance
            Vector2D airResistanceAccel;
            // Air resistance opposes velocity in proportion to it, so faster particles slow the
            // most.
            airResistanceAccel.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            airResistanceAccel.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            // Velocity is updated before position below, so this step's acceleration already moves
            // the particle; wind moves position directly and never builds up in velocity.
            Vector2D.Add(accel, airResistanceAccel, out accel);

            //  Acceleration
            (*particle).Direction.X += accel.X * timeInSeconds;
            (*particle).Direction.Y += accel.Y * timeInSeconds;

            //  Calculate gravity
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += context->Wind.X * timeInSeconds;
            (*particle).Position.Y += context->Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            //  Blend position
            float blendPercent = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // The drawn position is mixed toward BlendPosition by life fraction times
            // BlendAlphaMultiplier; half way through life with multiplier 0.4 gives 0.2.
            Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, blendPercent, out (*particle).RenderPosition);

            //  Bezier
            float lifePercent = (*particle).ElapsedTime / (*particle).LifeTime;
            // The Bezier offset at the life fraction is added on top, bending the drawn path
            // without changing Position.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, lifePercent, out Vector2D bezier);
            Vector2D.Add((*particle).RenderPosition, bezier, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Starts the particle's next key frame segment: KeyFrameIndex moves to the next key frame
        /// and per-second deltas are set to reach its values at its start time. On the last key
        /// frame it loops to frame 0 with age reset when Loopback is on, there are at least two key
        /// frames and LifeTime is positive; otherwise it returns false and the caller releases the
        /// particle.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            //  Next key frame
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                {
                    return false;
                }

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The current key frame's flags choose which values animate toward the next one; a
            // cleared flag holds that value with a zero delta.
            ParticlesFlags flags = keyFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float timeSpan;
            float random3;
            float tempf;
            float tempf2, tempf3, tempf4;

            ref KeyFrame2 next = ref keyframes[(*particle).KeyFrameIndex];

            // timeSpan is 1 over the time left until the next key frame: with LifeTime 2, next
            // start 0.5 and age 0.2, 0.8 s remain and timeSpan is 1.25.
            timeSpan = 1.0f / (next.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                random3 = 1.0f - random.NextFloat() * 2;
                // The target is the next colour scaled by the spawn mask plus variance; from
                // ColorR 1.0 to target 0.2 the delta is -0.8 * 1.25 = -1.0 per second, reaching
                // 0.2 after 0.8 s.
                tempf = next.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = (tempf + next.ColorVariance.R * random3 - (*particle).ColorR) * timeSpan;
            }
            else
            {
                (*particle).DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                random3 = 1.0f - random.NextFloat() * 2;
                tempf2 = next.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = (tempf2 + next.ColorVariance.G * random3 - (*particle).ColorG) * timeSpan;
            }
            else
            {
                (*particle).DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                random3 = 1.0f - random.NextFloat() * 2;
                tempf3 = next.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = (tempf3 + next.ColorVariance.B * random3 - (*particle).ColorB) * timeSpan;
            }
            else
            {
                (*particle).DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                random3 = 1.0f - random.NextFloat() * 2;
                tempf4 = next.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = (tempf4 + next.ColorVariance.A * random3 - (*particle).ColorA) * timeSpan;
            }
            else
            {
                (*particle).DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                // Size targets use the key frame size and variance with no mask.
                random3 = 1.0f - random.NextFloat() * 2;
                (*particle).DeltaSizeX = (next.Size.X + next.SizeVariance.X * random3 - (*particle).SizeX) * timeSpan;
            }
            else
            {
                (*particle).DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                random3 = 1.0f - random.NextFloat() * 2;
                (*particle).DeltaSizeY = (next.Size.Y + next.SizeVariance.Y * random3 - (*particle).SizeY) * timeSpan;
            }
            else
            {
                (*particle).DeltaSizeY = 0.0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                random3 = 1.0f - random.NextFloat() * 2;
                (*particle).DeltaRotate = (next.Rotate + next.RotateVariance * random3 - (*particle).Rotate) * timeSpan;
            }
            else
            {
                (*particle).DeltaRotate = 0.0f;
            }

            // This draw happens whether or not the Frame flag is set; without the flag the frame
            // speed is re-rolled from the emitter instead of aimed at a target frame.
            random3 = 1.0f - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (next.Frame + next.FrameVariance * random3 - (*particle).Frame) * timeSpan;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random3;
            }

            return true;
        }
    }
}
