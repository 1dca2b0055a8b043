/*
 * Advances one particle layer per frame over particles packed in the layer's byte buffer. Update
 * ages each particle and integrates its physics with StepParticle. When a particle passes its
 * target keyframe, Update calls NextKeyFrame to set new per-second rates or to end it, and an
 * ended particle's slot is filled by the last particle. Each particle drives the birth layer's
 * emitter context at the same index, and that context is refreshed from the particle every step.
 * New particles come from emitter contexts, first as bursts counted by EmitParticleCount and then
 * one per EmissionRate seconds of accumulated time, each started by InitParticle and then
 * NextKeyFrame.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion;

public class LayerUpdater2119419373 : LayerUpdater {
    /// <summary>
    /// Size of one record in the layer's byte buffer, which Update reads as an array of
    /// Particle5488712.
    /// </summary>
    public override unsafe int ParticleSize => sizeof(Particle5488712);

    /// <summary>
    /// Fills a new particle from the layer's emitter settings, keyframe 0 and the emitting context,
    /// so keyframe 0 must exist. delta is a frame fraction that moves the emit point back from the
    /// context's current position toward its previous one: 0 places it at Position and 1 at
    /// PrevPosition.
    /// </summary>
    protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
                                       in Vector2D origin, in Matrix2D transform, Particle5488712* particle,
                                       float delta) {
        // Lifetime

        Vector2D r = default, position;
        ref Emitter emitter = ref layer.Emitter;

        // Turns NextFloat into a signed factor, so each setting can shift by up to its Variance
        // either way. With NextFloat 0.25, r2 is 0.5, and a lifetime of 2 with variance 0.4
        // becomes 2.2.
        float r2 = 1.0f - random.NextFloat() * 2.0f;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r2;

        // Keyframe

        particle->KeyFrameIndex = 0;

        // Time

        particle->ElapsedTime = 0.0f;

        // Init position

        Vector2D r2d = default;
        // EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,0),
        // PrevPosition (0,0) and delta 0.25, it is (7.5,0).
        Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out r2d);
        Vector2D.Multiply(in r2d, delta, out r2d);
        Vector2D.Add(in emitterContext.Position, in r2d, out particle->EmitPosition);

        // The emitter function writes a local start point. A random offset within PositionVariance
        // on each axis is then added, along with the emitter's position relative to origin.
        layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

        r.X = random.NextFloat();
        position.X += (r.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
        position.X += emitter.EmitterPosition.X - origin.X;

        r.Y = random.NextFloat();
        position.Y += (r.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
        position.Y += emitter.EmitterPosition.Y - origin.Y;

        // Only the 2x2 part of transform is applied, so Position stays an offset from EmitPosition
        // and is never translated. RenderPosition is the sum of the two.
        particle->Position.X = transform.A * position.X + transform.B * position.Y;
        particle->Position.Y = transform.C * position.X + transform.D * position.Y;

        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        // Init direction

        position.X += emitter.DirectionOrigin.X;
        position.Y += emitter.DirectionOrigin.Y;

        // Direction points away from -DirectionOrigin through the untransformed local point. The
        // zero check avoids normalizing a zero vector, so a particle started exactly at
        // -DirectionOrigin gets no speed from this step.
        if (position.X != 0 || position.Y != 0) {
            Vector2D.Normalize(in position, out position);
        }

        // The unit direction is transformed after it is normalized, so any scaling in transform
        // also scales the speed.
        particle->Direction.X = transform.A * position.X + transform.B * position.Y;
        particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

        r2 = 1.0f - random.NextFloat() * 2.0f;
        float speed = emitter.Speed + emitter.SpeedVariance * r2;
        particle->Direction.X *= speed;
        particle->Direction.Y *= speed;

        // Init accelerations

        r2 = 1.0f - random.NextFloat() * 2.0f;
        particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r2;

        r2 = 1.0f - random.NextFloat() * 2.0f;
        particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r2;

        // Apply speed inheritance

        particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
        // Adds the emitting context's velocity scaled by SpeedInheritance; at 1 the particle
        // carries the full motion of what emits it.
        particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

        // Init color

        r2 = 1.0f - random.NextFloat() * 2.0f;
        // Each channel mixes keyframe 0 with the context color by ColorInheritance, then adds
        // variance. With keyframe 1.0, context 0.2 and inheritance 0.25, red is 0.8 before
        // variance.
        particle->ColorR = layer.KeyFrames[0].Color.R;
        particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) +
                           emitterContext.Color.R * emitter.ColorInheritance;
        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * r2;

        r2 = 1.0f - random.NextFloat() * 2.0f;
        particle->ColorG = layer.KeyFrames[0].Color.G;
        particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) +
                           emitterContext.Color.G * emitter.ColorInheritance;
        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * r2;

        r2 = 1.0f - random.NextFloat() * 2.0f;
        particle->ColorB = layer.KeyFrames[0].Color.B;
        particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) +
                           emitterContext.Color.B * emitter.ColorInheritance;
        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * r2;

        r2 = 1.0f - random.NextFloat() * 2.0f;
        particle->ColorA = layer.KeyFrames[0].Color.A;
        particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) +
                           emitterContext.Color.A * emitter.ColorInheritance;
        particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r2;

        // Init size

        r2 = 1.0f - random.NextFloat() * 2.0f;
        // Size follows the same inheritance rule as color. RenderSizeX starts equal to SizeX, and
        // StepParticle keeps the two equal.
        particle->SizeX = layer.KeyFrames[0].Size.X;
        particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) +
                          emitterContext.Size.X * emitter.SizeInheritance;
        particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r2;
        particle->RenderSizeX = particle->SizeX;

        // Init frame

        r2 = 1.0f - random.NextFloat() * 2.0f;
        particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * r2;

        r2 = 1.0f - random.NextFloat() * 2.0f;
        // Update calls NextKeyFrame right after this, which replaces FrameSpeed unless it returns
        // before reaching its frame step.
        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r2;
    }

    public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
                                       in Vector2D scale, float frameTime) {
        // frameTime is in milliseconds and delta in seconds, so 16 ms gives 0.016. invDelta turns
        // leftover emit time into the frame fraction that InitParticle expects.
        float delta = frameTime * 0.001f;
        float invDelta = 1.0f / delta;

        layer.ElapsedTime += delta;

        // The byte buffer is pinned and read as particle records; only slots below ParticlesCount
        // are live.
        fixed (byte* data = layer.ParticlesData) {
            Particle5488712* particles = (Particle5488712*)data;

            Layer birthLayer = layer.BirthLayer;

            // Gravity and wind are scaled once per frame into this stack context, and every
            // StepParticle call in the frame shares it.
            var context = stackalloc PhysicsEnvironmentContext[1];
            context->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

            // Step particles

            for (int i = 0; i < layer.ParticlesCount; i++) {
                // A particle is stepped only while it is before its target keyframe. Otherwise it
                // changes keyframe or is removed.
                if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta)) {
                    // Step particle

                    StepParticle(layer.PhysicsEnvironment, context, &particles[i], delta);
                }
                else {
                    // Find closest key frame that can pass life time

                    if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i])) {
                        // Replace with last particle

                        birthLayer.RemoveEmitter(i);
                        // The birth layer's context i is removed along with particle i, because
                        // contexts are matched to particles by index. The last particle then fills
                        // the hole, so particle order is not kept.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        particles[i].ElapsedTime -= delta;
                    }

                    // Revisits the same slot: after a keyframe change it gets stepped, and after
                    // removal it holds the moved last particle. Taking delta back before the retry
                    // keeps time from counting twice.
                    i--;
                    continue;
                }

                // The birth context at index i mirrors particle i. PrevPosition is saved before
                // Position is overwritten, so the context holds the path the particle moved this
                // frame.
                ref EmitterContext birthEmitter = ref birthLayer.EmitterContexts[i];
                birthEmitter.PrevPosition = birthEmitter.Position;
                birthEmitter.Position = particles[i].RenderPosition;
                birthEmitter.Direction = particles[i].Direction;
                birthEmitter.Color.R = particles[i].ColorR;
                birthEmitter.Color.G = particles[i].ColorG;
                birthEmitter.Color.B = particles[i].ColorB;
                birthEmitter.Color.A = particles[i].ColorA;
                birthEmitter.Size.X = particles[i].RenderSizeX;
            }

            // Emit particles

            layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

            EmitterContext[] emitters = layer.EmitterContexts;

            // The limit is capped at Capacity, so new particles are written only below the layer's
            // capacity.
            uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

            if (particleLimit > layer.Capacity) {
                particleLimit = layer.Capacity;
            }

            // Emit by emit particle count

            for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++) {
                // Burst emission: each context emits its pending EmitParticleCount at its current
                // position until the layer is full. Any remainder stays pending for a later frame.
                ref EmitterContext emitter = ref emitters[emitterIndex];

                while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit) {
                    // Initialize particle

                    InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                    // Sets the new particle's per-second rates toward keyframe 1.
                    NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                    // Create birth emitter

                    ref EmitterContext birthEmitter = ref birthLayer.AddEmitter();
                    // A new birth context starts with PrevPosition equal to Position, so its first
                    // interpolation has no trail. It also receives the birth layer's initial burst
                    // count.
                    birthEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                    birthEmitter.PrevPosition = birthEmitter.Position;
                    birthEmitter.Direction = particles[layer.ParticlesCount].Direction;
                    birthEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                    birthEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                    birthEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                    birthEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                    birthEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                    birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                    birthEmitter.EmitCount = 0;
                    birthEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                    // A failed roll against EmitProbability sets float.MinValue, which keeps
                    // ElapsedTime negative so this method's rate loop skips the context. Bursts do
                    // not check ElapsedTime.
                    birthEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability
                                                   ? 0.0f
                                                   : float.MinValue;

                    layer.ParticlesCount++;

                    emitter.EmitParticleCount--;
                }
            }

            EmitterEnvironment emitEnvironment = layer.EmitterEnvironment;
            float emitRate = emitEnvironment.EmissionRate;

            // Emit by emit rate

            if (emitRate > 0.0f) {
                // Rate emission: EmissionRate is the time in seconds between particles, and
                // EmitCount carries unspent time between frames.
                for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++) {
                    ref EmitterContext emitter = ref emitters[emitterIndex];

                    emitter.ElapsedTime += delta;
                    // A context that failed its probability roll never emits over time.
                    if (emitter.ElapsedTime < 0) {
                        continue;
                    }

                    // Duration -1 means no end; otherwise the context stops emitting after
                    // Duration seconds. Frames skipped here leave EmitCount unchanged.
                    if (emitEnvironment.Duration != -1 && emitter.ElapsedTime > emitEnvironment.Duration) {
                        continue;
                    }

                    // Emission can be limited to a window of the context's LifeTime. With percents
                    // 0.2 and 0.8 and LifeTime 2, only ages 0.4 to 1.6 seconds emit.
                    if (emitEnvironment.StartEmitTimePercent != 0.0f ||
                        emitEnvironment.EndEmitTimePercent != 1.0f) {
                        float startEmitTime = emitEnvironment.StartEmitTimePercent * emitter.LifeTime;
                        float endEmitTime = emitEnvironment.EndEmitTimePercent * emitter.LifeTime;

                        if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime) {
                            continue;
                        }
                    }

                    // Example: delta 0.016, EmissionRate 0.005 and a carried 0.003 give 0.019. The
                    // loop emits at leftovers 0.014, 0.009 and 0.004 (frame fractions 0.875,
                    // 0.5625 and 0.25) and carries 0.004.
                    float emitCount = emitter.EmitCount + delta;

                    while (emitCount >= emitRate && layer.ParticlesCount < particleLimit) {
                        // The leftover is how long ago in this frame the particle was born. It
                        // sets how far back along the emitter's path the particle starts and how
                        // far it is aged and stepped.
                        emitCount -= emitRate;

                        // Init particle

                        InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount],
                                     emitCount * invDelta);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // The new particle is aged by its leftover time. If that passes a keyframe,
                        // it moves on to its next keyframe as a live particle does, and it is not
                        // counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                        while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                            kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                        if (kept) {
                            // Create birth emitter

                            ref EmitterContext birthEmitter = ref birthLayer.AddEmitter();
                            // PrevPosition is taken before the initial step and Position after it,
                            // so the birth context's first path covers the particle's movement
                            // since birth.
                            birthEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                            // Initial particle step

                            StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount],
                                         emitCount);

                            birthEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                            birthEmitter.Direction = particles[layer.ParticlesCount].Direction;
                            birthEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                            birthEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                            birthEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                            birthEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                            birthEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                            birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                            // Set to the particle's age minus delta, so after one addition of
                            // delta, as this method's rate loop does, it equals that age.
                            birthEmitter.EmitCount = emitCount - delta;
                            birthEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                            birthEmitter.ElapsedTime =
                                random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability
                                    ? 0.0f
                                    : float.MinValue;

                            layer.ParticlesCount++;
                        }
                    }

                    // If the particle limit stopped the loop, unspent time is cut to less than one
                    // interval, so a full layer builds no backlog that bursts out later. For
                    // example, 0.012 with rate 0.005 becomes 0.002.
                    if (emitCount >= emitRate) {
                        emitCount %= emitRate;
                    }

                    emitter.EmitCount = emitCount;
                }
            }
        }
    }

    /// <summary>
    /// Adds timeInSeconds to the particle's age and returns true while the age is before its target
    /// keyframe's start time. With LifeTime 2 and StartTimePercent 0.5, it returns true until the
    /// age reaches 1.0.
    /// </summary>
    protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
        particle->ElapsedTime += timeInSeconds;

        return particle->ElapsedTime <
               keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
                                                     PhysicsEnvironmentContext* context) {
        // Only gravity and wind are multiplied by scale; magnetism, air resistance, blend and
        // bezier settings are read unscaled in StepParticle.
        Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
        Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
    }

    /// <summary>
    /// Integrates one particle over timeInSeconds. Color, size and frame advance by their
    /// per-second rates, and the summed acceleration changes Direction before Direction moves
    /// Position. The render position is then rebuilt from physics state plus blend and bezier
    /// offsets.
    /// </summary>
    protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
                                       Particle5488712* particle, float timeInSeconds) {
        // Step color

        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;

        // Step size

        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        particle->RenderSizeX = particle->SizeX;

        // Step frame

        particle->Frame += timeInSeconds * particle->FrameSpeed;

        // Step position

        Vector2D r = Vector2D.Zero;
        Vector2D bezierPos = default, position = default;

        // Apply acceleration

        if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f) {
            // Radial acceleration acts along Position, the offset from EmitPosition, and
            // tangential acceleration acts at right angles to it. A particle at its emit point
            // gets neither, which also avoids normalizing zero.
            Vector2D.Normalize(in particle->Position, out position);

            Vector2D tangentialAccel = new Vector2D(position.Y, -position.X);

            position.X *= particle->RadialAccel;
            position.Y *= particle->RadialAccel;

            tangentialAccel.X *= particle->TangentialAccel;
            tangentialAccel.Y *= particle->TangentialAccel;

            r.X = position.X + tangentialAccel.X;
            r.Y = position.Y + tangentialAccel.Y;
        }

        r.X += context->Gravity.X;
        r.Y += context->Gravity.Y;

        // Apply magnetism

        Vector2D magneticVec;
        // Magnetism pulls toward MagneticPoint in proportion to the distance from the particle's
        // unblended position, so it acts like a spring.
        magneticVec.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) *
                        physicsEnvironment.MagneticForce;
        magneticVec.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) *
                        physicsEnvironment.MagneticForce;

        Vector2D.Add(in r, in magneticVec, out r);

        // Apply air resistance

        Vector2D airResistance;
        // Air resistance opposes velocity in proportion to its size.
        airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
        airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

        Vector2D.Add(in r, in airResistance, out r);

        // Apply force equation

        particle->Direction.X += r.X * timeInSeconds;
        // Velocity is updated before position, so the new velocity moves the particle in this same
        // step.
        particle->Direction.Y += r.Y * timeInSeconds;

        // Apply velocity

        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;

        // Apply wind

        particle->Position.X += context->Wind.X * timeInSeconds;
        // Wind shifts Position directly and is never added to Direction, so air resistance does
        // not slow it.
        particle->Position.Y += context->Wind.Y * timeInSeconds;

        // RenderPosition is rebuilt from physics state every step, so the blend and bezier offsets
        // below never accumulate across frames.
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

        // Apply blend position

        float blend = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
        // The blend weight grows with age. At half of LifeTime with BlendAlphaMultiplier 0.5, Mix
        // receives a weight of 0.25 toward BlendPosition.
        Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blend,
                     out particle->RenderPosition);

        // Apply bezier curve

        float bezierAlpha = particle->ElapsedTime / particle->LifeTime;

        Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1,
                                          in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, bezierAlpha,
                                          out bezierPos);

        // The curve point at the particle's age fraction is added to the render position only and
        // never enters Position.
        Vector2D.Add(in particle->RenderPosition, in bezierPos, out particle->RenderPosition);
    }

    /// <summary>
    /// Moves the particle to its next target keyframe and sets per-second rates so each flagged
    /// value reaches that keyframe's value, plus variance, at its start time. Returns false when
    /// the particle should be removed.
    /// </summary>
    protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
                                       Particle5488712* particle) {
        // At the last keyframe a particle dies unless Loopback is set and it has a lifetime, in
        // which case the sequence and its age restart at 0.
        if (particle->KeyFrameIndex >= keyframes.Length - 1) {
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f) {
                return false;
            }

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
        }

        ref KeyFrame2 currKeyFrame = ref keyframes[particle->KeyFrameIndex];

        // The flags for a segment come from the keyframe at its start, read before the index moves
        // on.
        ParticlesFlags flags = currKeyFrame.UpdateFlags;

        particle->KeyFrameIndex++;

        ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

        // Color

        float r;
        float startColorR;
        float endColorG;
        float endColorB;
        float endColorA;

        // Rates divide by the time left until the next keyframe. For example, ColorR 0.2, target
        // 1.0, LifeTime 2, StartTimePercent 0.5 and age 0.2 give 0.8 / 0.8 = 1.0 per second.
        float invDeltaTime =
            1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

        // Channels without their flag get a zero rate and hold still for the segment.
        if ((flags & ParticlesFlags.ColorR) != 0) {
            r = 1.0f - random.NextFloat() * 2.0f;

            startColorR = nextKeyFrame.Color.R;

            particle->DeltaColorR =
                (startColorR + nextKeyFrame.ColorVariance.R * r - particle->ColorR) * invDeltaTime;
        }
        else {
            particle->DeltaColorR = 0;
        }

        if ((flags & ParticlesFlags.ColorG) != 0) {
            r = 1.0f - random.NextFloat() * 2.0f;
            endColorG = nextKeyFrame.Color.G;
            particle->DeltaColorG =
                (endColorG + nextKeyFrame.ColorVariance.G * r - particle->ColorG) * invDeltaTime;
        }
        else {
            particle->DeltaColorG = 0;
        }

        if ((flags & ParticlesFlags.ColorB) != 0) {
            r = 1.0f - random.NextFloat() * 2.0f;
            endColorB = nextKeyFrame.Color.B;
            particle->DeltaColorB =
                (endColorB + nextKeyFrame.ColorVariance.B * r - particle->ColorB) * invDeltaTime;
        }
        else {
            particle->DeltaColorB = 0;
        }

        if ((flags & ParticlesFlags.ColorA) != 0) {
            r = 1.0f - random.NextFloat() * 2.0f;
            endColorA = nextKeyFrame.Color.A;
            particle->DeltaColorA =
                (endColorA + nextKeyFrame.ColorVariance.A * r - particle->ColorA) * invDeltaTime;
        }
        else {
            particle->DeltaColorA = 0;
        }

        // Size

        if ((flags & ParticlesFlags.SizeX) != 0) {
            r = 1.0f - random.NextFloat() * 2.0f;

            particle->DeltaSizeX =
                (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * r - particle->SizeX) * invDeltaTime;
        }
        else {
            particle->DeltaSizeX = 0;
        }

        // Frame

        r = 1.0f - random.NextFloat() * 2.0f;

        // The frame random value is drawn whether or not the flag is set, so the random sequence
        // advances the same way either way. With the flag, FrameSpeed is set to reach the target
        // frame; without it, FrameSpeed is redrawn from the emitter settings.
        if ((flags & ParticlesFlags.Frame) != 0) {
            particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * r - particle->Frame) *
                                   invDeltaTime;
        }
        else {
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
        }

        return true;
    }
}
