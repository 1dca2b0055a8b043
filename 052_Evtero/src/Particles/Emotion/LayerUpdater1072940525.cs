/*
 * Advances one particle layer by a frame step and spawns its new particles. Each particle also
 * drives an emitter context in the layer's BirthLayer. Update first walks the live particles:
 * ProcessLifeTime ages each one, and StepParticle integrates it until it reaches its current
 * keyframe's start time. At that point NextKeyFrame either sets per-second deltas toward the next
 * keyframe or ends the particle, and each survivor's state is copied into the birth layer's
 * context at the same index. Then the layer's own emitter contexts spawn particles, first their
 * pending burst counts and then one per emission interval, and each spawn adds a matching
 * birth-layer context. All particles live in the pinned ParticlesData bytes viewed as
 * Particle15974472 records, and spawning stops at the smaller of ParticleLimit and Capacity.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{

    public class LayerUpdater1072940525 : LayerUpdater
    {

        /// <summary>
        /// Byte size of one particle record, which is the stride at which Update treats the layer's
        /// ParticlesData as an array of Particle15974472.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get { return sizeof(Particle15974472); }
        }

        /// <summary>
        /// Fills a fresh particle from the emitter, the emitting context and keyframe 0. The delta
        /// argument picks where along the context's last move the particle starts: 0 gives the
        /// current position and 1 the previous one.
        /// </summary>
        protected unsafe void InitParticle (XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D vec2ub;
            float vec1a;
            float vec1b;
            float vec1c;
            int index0;
            float vec1d;
            float vec1e;
            float vec1f;
            float vec1;
            float vec1g;
            float vec1j;
            ref Emitter emitter = ref layer.Emitter;
            // Each 1 - 2r draw turns a random r from 0 to 1 into a factor from 1 to -1, so a base
            // value varies by up to its variance either way. For example, LifeTime 2 with variance
            // 0.5 gives 1.5 to 2.5.
            vec1a = 1.0F - random.NextFloat () * 2.0F;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * vec1a;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0F;
            {
                Vector2D vec2ua = default;
                // EmitPosition = Position + (PrevPosition - Position) * delta. For a context that
                // moved from (0,0) to (8,0), delta 0.25 gives (8,0) + (-8,0) * 0.25 = (6,0).
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vec2ua);
                Vector2D.Multiply(in vec2ua, delta, out vec2ua);
                Vector2D.Add(in emitterContext.Position, in vec2ua, out particle->EmitPosition);
            }
            // The offset from EmitPosition starts as a point of the emitter shape. It then gets
            // jitter of up to PositionVariance per axis and the emitter's position relative to
            // origin.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out vec2ub);
            // vec1b and vec1c are kept because they also choose the color mask texel below, so the
            // texel sits at the same relative spot as the position jitter.
            vec1b = random.NextFloat ();
            vec2ub.X += (vec1b * 2.0F - 1.0F) * emitter.PositionVariance.X;
            vec2ub.X += emitter.EmitterPosition.X - origin.X;
            vec1c = random.NextFloat ();
            vec2ub.Y += (vec1c * 2.0F - 1.0F) * emitter.PositionVariance.Y;
            vec2ub.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of transform is applied, turning the offset into Position, which
            // is measured from EmitPosition. RenderPosition is their sum until StepParticle
            // updates it.
            particle->Position.X = transform.A * vec2ub.X + transform.B * vec2ub.Y;
            particle->Position.Y = transform.C * vec2ub.X + transform.D * vec2ub.Y;
            {
                float vec1ua, vec1ub;
                vec1ua = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.X = vec1ua;
                vec1ub = particle->EmitPosition.Y + particle->Position.Y;
                particle->RenderPosition.Y = vec1ub;
            }
            // Direction uses the untransformed offset shifted by DirectionOrigin. For example,
            // offset (3,4) with DirectionOrigin (0,0) normalizes to (0.6,0.8), and speed 10 makes
            // it (6,8).
            vec2ub.X += emitter.DirectionOrigin.X;
            vec2ub.Y += emitter.DirectionOrigin.Y;
            // Normalizing is skipped for a zero vector, so a particle spawned exactly there gets
            // no speed of its own, only what it inherits.
            if (vec2ub.X != 0.0F || vec2ub.Y != 0.0F) {
                Vector2D.Normalize(in vec2ub, out vec2ub);
            }
            // The transform is applied after normalizing, so any scale in A to D also scales the
            // speed.
            particle->Direction.X = transform.A * vec2ub.X + transform.B * vec2ub.Y;
            particle->Direction.Y = transform.C * vec2ub.X + transform.D * vec2ub.Y;
            vec1d = 1.0F - random.NextFloat () * 2.0F;
            vec1 = emitter.Speed + emitter.SpeedVariance * vec1d;
            particle->Direction.X *= vec1;
            particle->Direction.Y *= vec1;
            vec1e = 1.0F - random.NextFloat () * 2.0F;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * vec1e;
            vec1f = 1.0F - random.NextFloat () * 2.0F;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * vec1f;
            // Inherited velocity is added after the speed scaling, so SpeedInheritance 1 adds the
            // context's full Direction unchanged.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Texel index = (int)(vec1b*(W-1)) + (int)(vec1c*(H-1))*W. For a 4x3 mask, vec1b 0.5
            // and vec1c 0.9 give column 1, row 1, index 5.
            index0 = (int) (vec1b * (emitter.ColorMaskImageSize.Width - 1));
            {
                vec1g = vec1c * (emitter.ColorMaskImageSize.Height - 1);
            }
            index0 += (int) (vec1g) * emitter.ColorMaskImageSize.Width;
            {
                Color color;
                {
                    uint* a;
                    a = (uint*) (IntPtr) emitter.ColorMaskImage;
                    // The mask is read as one 32-bit Argb value per texel, and each channel is
                    // scaled from 0..255 to 0..1.
                    color.Argb = a[index0];
                }
                {
                    ColorF vec3a;
                    {
                        vec3a.R = color.R * (1.0F / 255.0F);
                        vec3a.G = color.G * (1.0F / 255.0F);
                        vec3a.B = color.B * (1.0F / 255.0F);
                        vec3a.A = color.A * (1.0F / 255.0F);
                    }
                    vec1j = 1.0F - random.NextFloat () * 2.0F;
                    // Each channel is keyframe 0's color times the mask, blended toward the
                    // context's color by ColorInheritance, plus variance. For example, own 0.8,
                    // context 0.4 and inheritance 0.25 give 0.7. The mask value is stored because
                    // NextKeyFrame multiplies later targets by it.
                    particle->ColorR = layer.KeyFrames [0].Color.R;
                    particle->ColorMaskR = vec3a.R;
                    particle->ColorR *= vec3a.R;
                    particle->ColorR = particle->ColorR * (1.0F - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
                    particle->ColorR += layer.KeyFrames [0].ColorVariance.R * vec1j;
                    vec1j = 1.0F - random.NextFloat () * 2.0F;
                    particle->ColorG = layer.KeyFrames [0].Color.G;
                    particle->ColorMaskG = vec3a.G;
                    particle->ColorG *= vec3a.G;
                    particle->ColorG = particle->ColorG * (1.0F - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
                    particle->ColorG += layer.KeyFrames [0].ColorVariance.G * vec1j;
                    vec1j = 1.0F - random.NextFloat () * 2.0F;
                    particle->ColorB = layer.KeyFrames [0].Color.B;
                    particle->ColorMaskB = vec3a.B;
                    particle->ColorB *= vec3a.B;
                    particle->ColorB = particle->ColorB * (1.0F - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
                    particle->ColorB += layer.KeyFrames [0].ColorVariance.B * vec1j;
                    vec1j = 1.0F - random.NextFloat () * 2.0F;
                    particle->ColorA = layer.KeyFrames [0].Color.A;
                    particle->ColorMaskA = vec3a.A;
                    particle->ColorA *= vec3a.A;
                    particle->ColorA = particle->ColorA * (1.0F - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
                    particle->ColorA += layer.KeyFrames [0].ColorVariance.A * vec1j;
                }
            }
            vec1j = 1.0F - random.NextFloat () * 2.0F;
            // Size uses the same blend with SizeInheritance but no mask. RenderSize starts equal
            // to it and later holds the size after turbulence.
            particle->SizeX = layer.KeyFrames [0].Size.X;
            particle->SizeX = particle->SizeX * (1.0F - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames [0].SizeVariance.X * vec1j;
            particle->RenderSizeX = particle->SizeX;
            vec1j = 1.0F - random.NextFloat () * 2.0F;
            particle->SizeY = layer.KeyFrames [0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0F - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames [0].SizeVariance.Y * vec1j;
            particle->RenderSizeY = particle->SizeY;
            vec1j = 1.0F - random.NextFloat () * 2.0F;
            // Frame starts from keyframe 0. The emitter's FrameSpeed stays in effect for keyframes
            // that do not animate Frame.
            particle->Frame = layer.KeyFrames [0].Frame + layer.KeyFrames [0].FrameVariance * vec1j;
            vec1j = 1.0F - random.NextFloat () * 2.0F;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * vec1j;
            return;
        }

        /// <summary>
        /// Runs three passes: step or retire live particles, emit each context's pending burst,
        /// then emit by rate. New particles are appended after the survivors, so the first pass
        /// does not step them this frame.
        /// </summary>
        public override unsafe void Update (Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float vec1a;
            float vec1b;
            // frameTime is scaled by 0.001 into the seconds step used throughout. vec1b is its
            // inverse, which turns leftover emission time into a fraction of the frame.
            vec1a = frameTime * 0.001F;
            vec1b = 1.0F / vec1a;
            layer.ElapsedTime += vec1a;
            fixed (byte* data = layer.ParticlesData)
            {
                Particle15974472* buffer = (Particle15974472*) data;
                Layer birthplace = layer.BirthLayer;
                // Holds this frame's layer time plus gravity and wind multiplied by scale, shared
                // by every StepParticle call in this frame.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext [1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);
                EmitterContext[] vec1f;
                uint vec1g;
                for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
                {
                    // ProcessLifeTime adds the step to the particle's time and stays true while
                    // the particle is still before its current keyframe's start, so only those
                    // particles are moved.
                    if (ProcessLifeTime(&buffer [particleIndex], layer.KeyFrames, vec1a))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &buffer [particleIndex], vec1a);
                    }
                    else
                    {
                        bool vec1ua;
                        // The step is taken back so NextKeyFrame measures the time left from where
                        // the particle was before this frame. ProcessLifeTime adds it again when
                        // the slot is revisited.
                        buffer [particleIndex].ElapsedTime -= vec1a;
                        vec1ua = NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &buffer [particleIndex]);
                        if (!vec1ua)
                        {
                            // A particle with no next keyframe is removed. Its birth-layer context
                            // goes via RemoveEmitter at the same index, and the last particle is
                            // copied into the hole; when the hole is the last slot, this copies
                            // the particle onto itself.
                            birthplace.RemoveEmitter (particleIndex);
                            layer.ParticlesCount--;
                            buffer [particleIndex] = buffer [layer.ParticlesCount];
                        }
                        // Revisiting the index handles either the same particle on its new
                        // keyframe, which may cross several keyframes in one frame, or the
                        // particle just moved in from the end, which has not been processed yet
                        // this frame.
                        particleIndex--;
                        continue;
                    }
                    {
                        uint a;
                        a = (uint) (particleIndex);
                        // The context index equals the particle index. PrevPosition keeps last
                        // frame's position so spawns from this context can be placed along the
                        // move between the two, as InitParticle does with its delta.
                        ref EmitterContext vec1d = ref birthplace.EmitterContexts[a];
                        vec1d.PrevPosition = vec1d.Position;
                        vec1d.Position = buffer [particleIndex].RenderPosition;
                        vec1d.Direction = buffer [particleIndex].Direction;
                        vec1d.Color.R = buffer [particleIndex].ColorR;
                        vec1d.Color.G = buffer [particleIndex].ColorG;
                        vec1d.Color.B = buffer [particleIndex].ColorB;
                        vec1d.Color.A = buffer [particleIndex].ColorA;
                        vec1d.Size.X = buffer [particleIndex].RenderSizeX;
                        vec1d.Size.Y = buffer [particleIndex].RenderSizeY;
                    }
                }
                // Prepare runs once, before any Emit call of this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                vec1f = layer.EmitterContexts;
                // The spawn limit is the smaller of ParticleLimit and Capacity (500 and 300 give
                // 300), and both spawn loops stop at it.
                vec1g = (uint) layer.EmitterEnvironment.ParticleLimit;
                if (vec1g > layer.Capacity)
                {
                    vec1g = layer.Capacity;
                }
                // Burst pass: each context spawns its remaining EmitParticleCount at its current
                // position (delta 0), unaged. At the limit, the rest of the count stays and is
                // tried again next frame.
                for (int eindex = 0; eindex < layer.EmittersCount; eindex++)
                {
                    while (vec1f [eindex].EmitParticleCount > 0)
                    {
                        if (layer.ParticlesCount >= vec1g)
                        {
                            break;
                        }
                        InitParticle(random, layer, ref vec1f [eindex], in origin, in transform, &buffer [layer.ParticlesCount], 0.0F);
                        // Moves the new particle from keyframe 0 to keyframe 1 and sets its
                        // per-second deltas.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &buffer [layer.ParticlesCount]);
                        {
                            // Each spawned particle gets a new birth-layer context. It starts with
                            // a burst of InitialParticleCount, an empty accumulator, and
                            // ElapsedTime 0 if the EmitProbability roll passes, else
                            // float.MinValue.
                            ref EmitterContext vec1h = ref birthplace.AddEmitter ();
                            vec1h.Position = buffer [layer.ParticlesCount].RenderPosition;
                            vec1h.PrevPosition = vec1h.Position;
                            vec1h.Direction = buffer [layer.ParticlesCount].Direction;
                            vec1h.Color.R = buffer [layer.ParticlesCount].ColorR;
                            vec1h.Color.G = buffer [layer.ParticlesCount].ColorG;
                            vec1h.Color.B = buffer [layer.ParticlesCount].ColorB;
                            vec1h.Color.A = buffer [layer.ParticlesCount].ColorA;
                            vec1h.Size.X = buffer [layer.ParticlesCount].RenderSizeX;
                            vec1h.Size.Y = buffer [layer.ParticlesCount].RenderSizeY;
                            vec1h.EmitParticleCount = birthplace.EmitterEnvironment.InitialParticleCount;
                            vec1h.EmitCount = 0.0F;
                            vec1h.LifeTime = buffer [layer.ParticlesCount].LifeTime;
                            vec1h.ElapsedTime = random.NextFloat () <= birthplace.EmitterEnvironment.EmitProbability ? 0.0F : float.MinValue;
                        }
                        layer.ParticlesCount++;
                        vec1f [eindex].EmitParticleCount--;
                    }
                }
                {
                    EmitterContext[] vec1m;
                    float vec1n, vec1o, vec1p, vec1q, vec1r;
                    vec1m = layer.EmitterContexts;
                    // EmissionRate serves as the seconds between spawns: time accumulates in
                    // EmitCount, and one particle is spawned per whole interval. A value of zero
                    // or below turns timed emission off.
                    vec1n = layer.EmitterEnvironment.EmissionRate;
                    vec1o = vec1n;
                    if (vec1o > 0.0F)
                    {
                        for (int eindex = 0; eindex < layer.EmittersCount; eindex++)
                        {
                            ref EmitterContext vec2c = ref vec1m [eindex];
                            vec1p = (vec2c.ElapsedTime += vec1a);
                            // A context that failed its probability roll never emits over time.
                            if (vec1p < 0) continue;
                            vec1q = layer.EmitterEnvironment.Duration;
                            // Duration -1 means no end. Otherwise a context emits only while its
                            // time is at most Duration.
                            if (vec1q == -1.0F || vec1p <= vec1q)
                            {
                                // With a narrower window, emission is limited to
                                // StartEmitTimePercent through EndEmitTimePercent of the context's
                                // LifeTime. For example, 0.2 and 0.8 of 5 s give 1 s to 4 s.
                                if (layer.EmitterEnvironment.StartEmitTimePercent != 0.0F || layer.EmitterEnvironment.EndEmitTimePercent != 1.0F)
                                {
                                    float vec1r2;
                                    float vec1s;
                                    vec1r2 = layer.EmitterEnvironment.StartEmitTimePercent * vec2c.LifeTime;
                                    vec1s = layer.EmitterEnvironment.EndEmitTimePercent * vec2c.LifeTime;
                                    if (vec2c.ElapsedTime < vec1r2 || vec2c.ElapsedTime > vec1s)
                                    {
                                        continue;
                                    }
                                }
                                // Example: interval 0.005, EmitCount 0.002 and step 0.016 give
                                // 0.018. Spawning leaves 0.013, 0.008 and 0.003, with deltas
                                // 0.8125, 0.5 and 0.1875, so earlier spawns start nearer
                                // PrevPosition; 0.003 carries over.
                                vec1r = vec2c.EmitCount + vec1a;
                                while (vec1r >= vec1o)
                                {
                                    float vec1q2;
                                    if (layer.ParticlesCount >= vec1g)
                                    {
                                        break;
                                    }
                                    vec1r -= vec1o;
                                    vec1q2 = vec1r * vec1b;
                                    // vec1r is also how long ago in this frame the particle was
                                    // born, so it is placed back along the context's move by that
                                    // fraction.
                                    InitParticle(random, layer, ref vec2c, in origin, in transform, &buffer [layer.ParticlesCount], vec1q2);
                                    NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &buffer [layer.ParticlesCount]);
                                    // The new particle is aged by its leftover time. If that passes
                                    // a keyframe, it moves on to its next keyframe as a live
                                    // particle does, and it is not counted only when NextKeyFrame
                                    // ends it.
                                    bool kept = ProcessLifeTime(&buffer [layer.ParticlesCount], layer.KeyFrames, vec1r);
                                    while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &buffer [layer.ParticlesCount]))
                                        kept = ProcessLifeTime(&buffer [layer.ParticlesCount], layer.KeyFrames, 0);
                                    if (kept)
                                    {
                                        ref EmitterContext vec2d = ref birthplace.AddEmitter ();
                                        // PrevPosition is the spawn point, taken before
                                        // StepParticle ages the particle by vec1r, so the new
                                        // context's first move is the one made this frame.
                                        vec2d.PrevPosition = buffer [layer.ParticlesCount].RenderPosition;
                                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &buffer [layer.ParticlesCount], vec1r);
                                        vec2d.EmitParticleCount = birthplace.EmitterEnvironment.InitialParticleCount;
                                        // vec1r is less than one step here, so the child's
                                        // accumulator starts negative. After one more step of the
                                        // same length, it equals the vec1r seconds the particle
                                        // has already lived.
                                        vec2d.EmitCount = vec1r - vec1a;
                                        vec2d.Position = buffer [layer.ParticlesCount].RenderPosition;
                                        vec2d.Direction = buffer [layer.ParticlesCount].Direction;
                                        vec2d.Color.R = buffer [layer.ParticlesCount].ColorR;
                                        vec2d.Color.G = buffer [layer.ParticlesCount].ColorG;
                                        vec2d.Color.B = buffer [layer.ParticlesCount].ColorB;
                                        vec2d.Color.A = buffer [layer.ParticlesCount].ColorA;
                                        vec2d.Size.X = buffer [layer.ParticlesCount].RenderSizeX;
                                        vec2d.Size.Y = buffer [layer.ParticlesCount].RenderSizeY;
                                        vec2d.LifeTime = buffer [layer.ParticlesCount].LifeTime;
                                        vec2d.ElapsedTime = random.NextFloat () <= birthplace.EmitterEnvironment.EmitProbability ? 0.0F : float.MinValue;
                                        layer.ParticlesCount++;
                                    }
                                }
                                // vec1r can still hold whole intervals only when the limit broke
                                // the loop. The modulo drops them so no backlog builds up; for
                                // example, 0.018 with interval 0.005 keeps 0.003.
                                if (vec1r >= vec1o)
                                {
                                    vec1r %= vec1o;
                                }
                                vec2c.EmitCount = vec1r;
                            }
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe the particle is heading to. With LifeTime 2 and that
        /// keyframe's StartTimePercent 0.5, the result turns false once ElapsedTime reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime (Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames [particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by scale once per frame and kept in the context, so
        /// StepParticle uses them already scaled.
        /// </summary>
        protected unsafe void TransformPhysicsParameters (in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
            return;
        }

        /// <summary>
        /// Advances one particle by timeInSeconds: color, size and frame change linearly, then
        /// forces update velocity, then velocity moves position. Blend and turbulence change only
        /// the render values, which are rebuilt from Position and Size on each call, so these
        /// effects do not accumulate.
        /// </summary>
        protected unsafe void StepParticle (in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
        {
            Vector2D vec2a;
            Vector2D vec2b;
            Vector2D vec2c;
            float vec2d;
            int vec2i;
            int vec2j;
            int vec2k;
            int vec2l;
            int vec2m;
            int vec2h;
            int vec2g;
            int vec2e;
            float vec2n;
            byte* vec2o;
            Vector2D vec2p;
            Vector2D vec2q = default;
            float vec2r;
            // The deltas are per-second rates from NextKeyFrame, so these values reach the
            // keyframe's targets at its start time.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            vec2a = Vector2D.Zero;
            // Radial acceleration points along the offset from EmitPosition, and tangential
            // acceleration along its perpendicular (y, -x). Both are skipped at a zero offset,
            // which cannot be normalized.
            if (particle->Position.X != 0.0F || particle->Position.Y != 0.0F)
            {
                vec2c = new Vector2D ();
                Vector2D.Normalize(in particle->Position, out vec2c);
                Vector2D vec2da = new Vector2D (vec2c.Y, -vec2c.X);
                vec2c.X *= particle->RadialAccel;
                vec2c.Y *= particle->RadialAccel;
                vec2da.X *= particle->TangentialAccel;
                vec2da.Y *= particle->TangentialAccel;
                vec2a.X = vec2c.X + vec2da.X;
                vec2a.Y = vec2c.Y + vec2da.Y;
            }
            vec2a.X += context->Gravity.X;
            vec2a.Y += context->Gravity.Y;
            // The magnetic pull grows with the distance from the particle's world position to
            // MagneticPoint, scaled by MagneticForce. Air resistance works against the current
            // velocity.
            vec2b.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            vec2b.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in vec2a, in vec2b, out vec2a);
            vec2c.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            vec2c.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in vec2a, in vec2c, out vec2a);
            // Velocity is updated before position, so the new velocity moves the particle this
            // step. Wind moves the position directly without changing velocity.
            particle->Direction.X += vec2a.X * timeInSeconds;
            particle->Direction.Y += vec2a.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The render position is passed to Vector2D.Mix with BlendPosition, weighted by
            // ElapsedTime/LifeTime times BlendAlphaMultiplier, so the weight grows over the
            // particle's life.
            vec2d = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, vec2d, out particle->RenderPosition);
            // The turbulence map is tiled with mirroring. For width 4, coordinates 0..3 read
            // columns 0..3, 4..7 read 3..0, and 8 starts over at 0; negative coordinates use their
            // absolute value.
            vec2i = (int) (particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            vec2j = (int) (particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
            vec2k = vec2i < 0 ? -vec2i : vec2i;
            vec2l = vec2j < 0 ? -vec2j : vec2j;
            vec2m = vec2k / physicsEnvironment.TurbulenceMapImageSize.Width;
            vec2h = vec2l / physicsEnvironment.TurbulenceMapImageSize.Height;
            vec2g = vec2k - vec2m * physicsEnvironment.TurbulenceMapImageSize.Width;
            vec2e = vec2l - vec2h * physicsEnvironment.TurbulenceMapImageSize.Height;
            vec2g += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (vec2g << 1)) * (vec2m & 1);
            vec2e += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (vec2e << 1)) * (vec2h & 1);
            // Turbulence fades in linearly over TurbulenceFadeInTime and is at full strength after
            // that.
            vec2n = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            vec2n = vec2n > 1.0F ? 1.0F : vec2n;
            vec2o = (byte*) (IntPtr) physicsEnvironment.TurbulenceMapImage;
            // Both components come from the same byte map, in the same column: X from row e and Y
            // from the vertically mirrored row H-1-e.
            vec2p.X = (vec2o + vec2g)[vec2e * physicsEnvironment.TurbulenceMapImageSize.Width];
            vec2p.Y = (vec2o + vec2g)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - vec2e) * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Bytes map to -1..1 as b*2/255 - 1, so 0 gives -1, 255 gives 1, and 128 gives about
            // 0.004.
            Vector2D.Multiply(in vec2p, 2.0F / 255.0F, out vec2p);
            Vector2D.Subtract(in vec2p, 1.0F, out vec2p);
            Vector2D.Multiply(in vec2p, physicsEnvironment.TurbulenceAffectPosition * vec2n, out vec2q);
            Vector2D.Add(in particle->RenderPosition, in vec2q, out particle->RenderPosition);
            vec2r = physicsEnvironment.TurbulenceAffectSize * vec2n;
            particle->RenderSizeX += vec2p.X * vec2r;
            // Render sizes are clamped at zero so a negative turbulence value cannot push a size
            // below zero.
            if (particle->RenderSizeX < 0.0F)
            {
                particle->RenderSizeX = 0.0F;
            }
            particle->RenderSizeY += vec2p.Y * vec2r;
            if (particle->RenderSizeY < 0.0F)
            {
                particle->RenderSizeY = 0.0F;
            }
            return;
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas so each flagged value
        /// reaches that keyframe's target, with variance, when ElapsedTime reaches its start.
        /// Returns false when there is no next keyframe and no loop.
        /// </summary>
        protected unsafe bool NextKeyFrame (XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            float vec1a;
            float vec1b;
            float vec1c;
            float vec1d;
            float vec1e;
            float vec1f;
            float vec1g;
            float vec1h;
            float vec2a;
            float vec2b;
            float vec2c;
            float vec2d;
            float vec2e;
            // At the last keyframe, Loopback restarts at keyframe 0 with time 0, but only with at
            // least two keyframes and a positive LifeTime. Otherwise the particle ends.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0.0F)
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0.0F;
                }
                else
                {
                    return false;
                }
            }
            {
                KeyFrame2 vec3a;
                ParticlesFlags vec3b;
                vec3a = keyframes [particle->KeyFrameIndex];
                // The flags come from the keyframe being left, so they decide which values change
                // on the way to the next one.
                vec3b = vec3a.UpdateFlags;
                particle->KeyFrameIndex++;
                // vec1a is one over the seconds left to the next keyframe. For example, LifeTime
                // 2, StartTimePercent 0.75 and ElapsedTime 1 give 1/0.5 = 2, so ColorA going from
                // 1 to 0 gets DeltaColorA -2.
                vec1a = 1.0F / (keyframes [particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);
                if ((vec3b & ParticlesFlags.ColorR) != 0)
                {
                    {
                        vec1b = 1.0F - random.NextFloat () * 2.0F;
                        // Color targets are multiplied by the mask value stored at spawn, so the
                        // mask tint holds on every keyframe.
                        vec2a = keyframes [particle->KeyFrameIndex].Color.R * particle->ColorMaskR;
                        particle->DeltaColorR = (vec2a + keyframes [particle->KeyFrameIndex].ColorVariance.R * vec1b - particle->ColorR) * vec1a;
                    }
                }
                else
                {
                    particle->DeltaColorR = 0.0F;
                }
                if ((vec3b & ParticlesFlags.ColorG) != 0)
                {
                    {
                        vec1c = 1.0F - random.NextFloat () * 2.0F;
                        vec2a = keyframes [particle->KeyFrameIndex].Color.G * particle->ColorMaskG;
                        particle->DeltaColorG = (vec2a + keyframes [particle->KeyFrameIndex].ColorVariance.G * vec1c - particle->ColorG) * vec1a;
                    }
                }
                else
                {
                    particle->DeltaColorG = 0.0F;
                }
                if ((vec3b & ParticlesFlags.ColorB) != 0)
                {
                    {
                        vec1d = 1.0F - random.NextFloat () * 2.0F;
                        vec2a = keyframes [particle->KeyFrameIndex].Color.B * particle->ColorMaskB;
                        particle->DeltaColorB = (vec2a + keyframes [particle->KeyFrameIndex].ColorVariance.B * vec1d - particle->ColorB) * vec1a;
                    }
                }
                else
                {
                    particle->DeltaColorB = 0.0F;
                }
                if ((vec3b & ParticlesFlags.ColorA) != 0)
                {
                    {
                        vec1e = 1.0F - random.NextFloat () * 2.0F;
                        vec2b = keyframes [particle->KeyFrameIndex].Color.A * particle->ColorMaskA;
                        particle->DeltaColorA = (vec2b + keyframes [particle->KeyFrameIndex].ColorVariance.A * vec1e - particle->ColorA) * vec1a;
                    }
                }
                else
                {
                    particle->DeltaColorA = 0.0F;
                }
                if ((vec3b & ParticlesFlags.SizeX) != 0)
                {
                    {
                        vec1f = 1.0F - random.NextFloat () * 2.0F;
                        vec2c = keyframes [particle->KeyFrameIndex].Size.X;
                        particle->DeltaSizeX = (vec2c + keyframes [particle->KeyFrameIndex].SizeVariance.X * vec1f - particle->SizeX) * vec1a;
                    }
                }
                else
                {
                    particle->DeltaSizeX = 0.0F;
                }
                if ((vec3b & ParticlesFlags.SizeY) != 0)
                {
                    {
                        vec1g = 1.0F - random.NextFloat () * 2.0F;
                        vec2d = keyframes [particle->KeyFrameIndex].Size.Y;
                        particle->DeltaSizeY = (vec2d + keyframes [particle->KeyFrameIndex].SizeVariance.Y * vec1g - particle->SizeY) * vec1a;
                    }
                }
                else
                {
                    particle->DeltaSizeY = 0.0F;
                }
                // This value is drawn whether or not Frame is flagged, so one draw is used either
                // way. When Frame is unflagged, FrameSpeed is rerolled from the emitter.
                vec1h = 1.0F - random.NextFloat () * 2.0F;
                if ((vec3b & ParticlesFlags.Frame) != 0)
                {
                    vec2e = keyframes [particle->KeyFrameIndex].Frame;
                    particle->FrameSpeed = (vec2e + keyframes [particle->KeyFrameIndex].FrameVariance * vec1h - particle->Frame) * vec1a;
                }
                else
                {
                    particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * vec1h;
                }
            }
            return true;
        }

    }
}
