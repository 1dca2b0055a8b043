/*
 * Runs one frame of a particle layer whose particles live as raw structs inside the layer's byte
 * buffer. Each live particle is aged and, while inside its current key frame segment, moved by
 * accelerations, drag, wind, blending and turbulence. A particle that runs past a segment is
 * advanced to the next key frame or removed by swapping in the last particle. New particles are
 * emitted from the layer's emitter contexts, first as initial bursts and then on a time interval,
 * always as InitParticle followed by NextKeyFrame. Each particle's position, direction, colour and
 * size are copied into the birth layer's emitter context at the same index, so that layer can emit
 * from it.
 */
using System;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Semi-default particle updater
    /// Includes velocity, radial, and tangential gravity rotation, turbulence and wind effect
    /// Capable of 2D, gravity point, as well as color, color variation, and mask
    /// Update's frameTime should be in milliseconds ONLY
    /// </summary>
    public class LayerUpdater1073203197 : LayerUpdater
    {
        /// <see cref="LayerUpdater.ParticleSize"/>
        public override unsafe int ParticleSize => sizeof(Particle16236616);

        /// <summary>
        /// Initialize newly-emitted particle
        /// </summary>
        /// <param name="random">random numbers generator</param>
        /// <param name="emitter">emitter that emitted the particle</param>
        /// <param name="emitterContext">emitter context data</param>
        /// <param name="origin">origin local coordinates</param>
        /// <param name="transform">affine transformation matrix</param>
        /// <param name="particle">pointer to particle data to be initialized</param>
        /// <param name="delta">fraction used to interpolate the emit position between previous and current emitter position</param>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D curve;
            // Maps a random value r to 1 - 2r, giving a signed factor for the variances; r = 0.25
            // gives 0.5 and r = 0.75 gives -0.5.
            float rand = (1f - random.NextFloat() * 2);

            // Example: LifeTime 2, LifeTimeVariance 0.5 and rand 0.5 give a lifetime of 2.25
            // seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;
            // Starts at key frame 0 with no elapsed time; the caller runs NextKeyFrame right
            // after, which sets the per-second deltas toward key frame 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D positionDelta = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 emits at the
            // current context position and delta 1 at the previous one; Prev (0,0), Position
            // (10,0) and delta 0.3 give (7,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out positionDelta);
            Vector2D.Multiply(in positionDelta, delta, out positionDelta);
            Vector2D.Add(in emitterContext.Position, in positionDelta, out particle->EmitPosition);

            // The emitter's shape function writes the particle's local offset into curve before
            // variance and offsets are added.
            emitter.Function.Function(random, emitter, out curve);
            Vector2D variance2d = default;
            // The raw random value is kept in variance2d because the colour mask is later sampled
            // at this same normalized spot, tying the particle's colour to where it spawned.
            variance2d.X = random.NextFloat();
            // (r * 2 - 1) spreads the offset over plus or minus PositionVariance.X.
            curve.X += (variance2d.X * 2 - 1) * emitter.PositionVariance.X;
            // Moves the offset so that it is measured from origin rather than from the emitter's
            // own position.
            curve.X += emitter.EmitterPosition.X - origin.X;
            variance2d.Y = random.NextFloat();
            curve.Y += (variance2d.Y * 2 - 1) * emitter.PositionVariance.Y;
            curve.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the matrix is applied; Position stays relative to EmitPosition,
            // which supplies the translation.
            particle->Position.X = transform.A * curve.X + transform.B * curve.Y;
            particle->Position.Y = transform.C * curve.X + transform.D * curve.Y;
            // RenderPosition is the absolute drawing position, rebuilt from EmitPosition plus
            // Position on every step.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            rand = (1f - random.NextFloat() * 2);
            float angle, speed;
            // The two outputs, named angle and speed as they stand, hold the components of a unit
            // direction for the angle in degrees, which is then put through the same 2x2
            // transform.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out angle, out speed);
            particle->Direction.X = transform.A * angle + transform.B * speed;
            particle->Direction.Y = transform.C * angle + transform.D * speed;

            rand = (1f - random.NextFloat() * 2);
            // The unit direction is scaled by the sampled speed, so Direction holds the velocity
            // in units per second.
            float speed2 = emitter.Speed + emitter.SpeedVariance * rand;
            particle->Direction.X *= speed2;
            particle->Direction.Y *= speed2;

            rand = (1f - random.NextFloat() * 2);
            // Radial and tangential accelerations are sampled once per particle and then held
            // constant by StepParticle.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;
            rand = (1f - random.NextFloat() * 2);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;

            // Adds part of the emitting context's velocity without the transform; SpeedInheritance
            // 0.5 and a context direction of (4,0) add (2,0).
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Picks the mask pixel from the same random values used for the position spread; a
            // width of 64 and variance2d.X of 0.5 give cx = (int)(0.5 * 63) = 31.
            var cx = (int) (variance2d.X * (emitter.ColorMaskImageSize.Width - 1));
            var cy = (int) (variance2d.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask is read as row-major 32-bit ARGB pixels with a stride of Width, so
            // ColorMaskImage has to point at Width * Height such values.
            var ptr = (uint*) (void*) (IntPtr) emitter.ColorMaskImage;
            ptr += cx + cy * emitter.ColorMaskImageSize.Width;
            Color cm;
            cm.Argb = *ptr;
            ColorF colorMask;
            // Multiplying by 1/255 turns each byte channel into the 0 to 1 range.
            colorMask.R = cm.R * 0.003921569f;
            colorMask.G = cm.G * 0.003921569f;
            colorMask.B = cm.B * 0.003921569f;
            colorMask.A = cm.A * 0.003921569f;

            rand = (1f - random.NextFloat() * 2);
            // Colour = key frame 0 colour times the mask, mixed with the context colour by
            // ColorInheritance, plus variance; colour 1, mask 0.5, inheritance 0.25 and context
            // 0.8 give 0.5 * 0.75 + 0.2 = 0.575 before variance.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // The mask is stored per particle because NextKeyFrame multiplies every later key
            // frame's target colour by it.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * rand;

            rand = (1f - random.NextFloat() * 2);
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * rand;

            rand = (1f - random.NextFloat() * 2);
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * rand;

            rand = (1f - random.NextFloat() * 2);
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * rand;

            rand = (1f - random.NextFloat() * 2);
            // Size follows the same inheritance blend as colour but without a mask.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * rand;
            // RenderSize starts equal to Size; turbulence later changes only RenderSize, so Size
            // stays the value that key frames interpolate.
            particle->RenderSizeX = particle->SizeX;

            rand = (1f - random.NextFloat() * 2);
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * rand;
            particle->RenderSizeY = particle->SizeY;

            rand = (1f - random.NextFloat() * 2);
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * rand;

            rand = (1f - random.NextFloat() * 2);
            // Frame starts from key frame 0 plus variance; FrameSpeed below may be replaced by
            // NextKeyFrame when the key frame has the Frame flag.
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * rand;

            rand = (1f - random.NextFloat() * 2);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }

        /// <summary>
        /// Updates particles stored in <paramref name="layer"/>, removes dead ones and emits new ones
        /// </summary>
        /// <param name="layer">Instance of Layer to be updated</param>
        /// <param name="random">random numbers generator</param>
        /// <param name="origin">origin local coordinates</param>
        /// <param name="transform">affine transformation matrix</param>
        /// <param name="frameTime">elapsed time of current frame in milliseconds</param>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // Milliseconds become seconds, so 16 ms gives a delta of 0.016 and an inverseDelta of
            // 62.5.
            var delta = frameTime * 0.001f;
            // inverseDelta turns the time an emitted particle has already existed in this frame
            // into the fraction InitParticle uses to place it between the previous and current
            // emitter positions.
            var inverseDelta = 1f / delta;

            // Pins the byte buffer so the struct pointer stays valid while particles are read and
            // written in place.
            fixed (byte* ptr = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*) ptr;
                Layer birth = layer.BirthLayer;
                Emitter description = layer.Emitter;
                EmitterContext[] emitters;
                uint pl;
                float er;

                // ParticlesCount shrinks inside the loop, so the bound is read again on every
                // pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    //Update life time 
                    if (ProcessLifeTime(particles + i, description.KeyFrames, delta))
                    {
                        //update position and other stuff if particle is still alive
                        StepParticle(description, particles + i, delta);
                    }
                    else
                    {
                        //shift to next key frame if neared end time
                        if (!NextKeyFrame(random, description, particles + i))
                        {
                            // Removal copies the last particle into slot i and shrinks the count;
                            // birth.EmitterContexts[i] is the context the loop pairs with particle
                            // i.
                            birth.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime already added delta; taking it back off makes the
                            // retry through i-- add it only once. After a loopback, ElapsedTime
                            // goes 0, then -delta, then 0 again.
                            particles[i].ElapsedTime -= delta;
                        }

                        // Goes through the same slot again, either for the particle moved in from
                        // the end or for this particle in its new key frame segment.
                        i--;
                        continue;
                    }

                    //update emitter context for layers that requesting Position data on emit
                    ref var birthEmitter = ref birth.EmitterContexts[i];
                    // The old position is kept as PrevPosition so that the child layer can spread
                    // its emissions along the path covered this frame.
                    birthEmitter.PrevPosition = birthEmitter.Position;
                    birthEmitter.Position = particles[i].RenderPosition;
                    birthEmitter.Direction = particles[i].Direction;
                    birthEmitter.Color.R = particles[i].ColorR;
                    birthEmitter.Color.G = particles[i].ColorG;
                    birthEmitter.Color.B = particles[i].ColorB;
                    birthEmitter.Color.A = particles[i].ColorA;
                    birthEmitter.Size.X = particles[i].SizeX;
                    birthEmitter.Size.Y = particles[i].SizeY;
                }

                //handle emitting
                emitters = layer.EmitterContexts;
                // The particle limit is capped at the layer's capacity, and both emission loops
                // stop when it is reached.
                pl = (uint) description.ParticleLimit;
                if (pl > layer.Capacity)
                    pl = layer.Capacity;

                //handle initial particle count emitting
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Taken by reference so the EmitParticleCount decrement is stored back into
                    // the array.
                    ref var emitter = ref emitters[i];
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < pl)
                    {
                        // A fraction of 0 places the burst at the context's current position.
                        InitParticle(random, description, ref emitter, in origin, in transform, particles + layer.ParticlesCount, 0);
                        // The return value is ignored; this only sets the rates toward key frame
                        // 1.
                        NextKeyFrame(random, description, particles + layer.ParticlesCount);

                        //and update emitter context for layers
                        ref var birthEmitter = ref birth.AddEmitter();
                        birthEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so the child's first emissions get no path
                        // interpolation.
                        birthEmitter.PrevPosition = birthEmitter.Position;
                        birthEmitter.Direction = particles[layer.ParticlesCount].Direction;
                        birthEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthEmitter.Size.X = particles[layer.ParticlesCount].SizeX;
                        birthEmitter.Size.Y = particles[layer.ParticlesCount].SizeY;
                        // The child context gets the birth layer emitter's initial burst count.
                        birthEmitter.EmitParticleCount = birth.Emitter.InitialParticleCount;
                        birthEmitter.EmitCount = 0;
                        birthEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // Draws against EmitProbability; a value of 0.3 with a draw of 0.5 gives
                        // float.MinValue. Adding frame times leaves that far below the emit
                        // window, so this context never emits by interval. The burst loop does not
                        // read ElapsedTime, so bursts still happen.
                        birthEmitter.ElapsedTime = random.NextFloat() <= birth.Emitter.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                // er works as seconds per particle: time builds up in dt and er is taken off for
                // each emission.
                er = description.EmissionRate;
                if (er > 0)
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitter = ref emitters[i];

                        // Builds up the context's age for the Duration and window checks.
                        float dur = emitter.ElapsedTime += delta;
                        // A Duration of -1 means the emitter never runs out.
                        if (description.Duration != -1 && dur > description.Duration)
                            continue;

                        // stop holds the window's lower bound and start its upper bound; LifeTime
                        // 2 with 0.1 and 0.5 emits while 0.2 <= ElapsedTime < 1.0.
                        var stop = description.StartEmitTimePercent * emitter.LifeTime;
                        var start = description.EndEmitTimePercent * emitter.LifeTime;
                        if (emitter.ElapsedTime >= stop && emitter.ElapsedTime < start)
                        {
                            // EmitCount carries time left over from earlier frames; EmitCount
                            // 0.02, delta 0.25 and er 0.1 give dt 0.27, which emits two particles
                            // and leaves 0.07.
                            float dt = emitter.EmitCount + delta;

                            while (dt >= er && layer.ParticlesCount < pl)
                            {
                                // After the subtraction, dt is how long the new particle has
                                // existed within this frame, so earlier emissions are placed
                                // closer to the previous position and aged more.
                                dt -= er;
                                InitParticle(random, description, ref emitter, in origin, in transform, particles + layer.ParticlesCount, dt * inverseDelta);
                                NextKeyFrame(random, description, particles + layer.ParticlesCount);
                                // The new particle is aged by dt at once and kept only if it is
                                // still in its first segment; otherwise its slot is overwritten by
                                // the next iteration, though er has still been spent.
                                if (ProcessLifeTime(particles + layer.ParticlesCount, description.KeyFrames, dt))
                                {
                                    ref var birthEmitter = ref birth.AddEmitter();
                                    // PrevPosition is the spawn point, read before StepParticle
                                    // moves the particle.
                                    birthEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(description, particles + layer.ParticlesCount, dt);
                                    birthEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthEmitter.Direction = particles[layer.ParticlesCount].Direction;
                                    birthEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthEmitter.Size.X = particles[layer.ParticlesCount].SizeX;
                                    birthEmitter.Size.Y = particles[layer.ParticlesCount].SizeY;
                                    birthEmitter.EmitParticleCount = birth.Emitter.InitialParticleCount;
                                    // A negative carry of dt - delta holds back the child's
                                    // accumulator by the part of the frame before the particle
                                    // existed; dt 0.01 and delta 0.016 give -0.006.
                                    birthEmitter.EmitCount = dt - delta;
                                    birthEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthEmitter.ElapsedTime = random.NextFloat() <= birth.Emitter.EmitProbability ? 0 : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the particle limit stops the loop, dt can hold several
                            // intervals; the modulo drops them so no backlog is carried over. dt
                            // 0.35 with er 0.1 leaves 0.05.
                            if (dt >= er)
                                dt %= er;
                            emitter.EmitCount = dt;
                        }

                    }
            }
        }

        /// <summary>
        /// Process particle lifetime, progress through key frames, and returns false, if particle not alive any more. 
        /// </summary>
        /// <param name="particle">pointer to the particle</param>
        /// <param name="keyFrames">emitter's key frames</param>
        /// <param name="timeInSeconds">time since last processing, in seconds</param>
        /// <returns>flag indicating particle still alive or not</returns>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // ElapsedTime is measured from the last loopback reset, not from the particle's birth.
            particle->ElapsedTime += timeInSeconds;
            // KeyFrameIndex already points at the target key frame, so false means this segment is
            // over and not always that the particle is dead. LifeTime 2 with a target at 0.5 ends
            // the segment at 1.0 second.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Shifts particle position, accordingly particle velocity (direction) and key frame data, while also apply different types of gravity rotation to it,
        /// and apply turbulence effect.
        /// </summary>
        /// <param name="description">description used to intialize particle</param>
        /// <param name="particle">pointer to the particle to be updated</param>
        /// <param name="timeInSeconds">time since last processing, in seconds</param>
        protected unsafe void StepParticle(Emitter description, Particle16236616* particle, float timeInSeconds)
        {
            // The per-second deltas set by NextKeyFrame move each property in a straight line
            // toward the target key frame.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // Frame advances at FrameSpeed frames per second.
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D accel = Vector2D.Zero;

            //radial and tangential accel rotation
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radial, tangential, normalizedPosition = default;

                Vector2D.Normalize(in particle->Position, out normalizedPosition);
                // (y, -x) is perpendicular to the offset; an offset of (1,0) gives a tangent of
                // (0,-1).
                tangential = new Vector2D(normalizedPosition.Y, -normalizedPosition.X);
                // A positive RadialAccel pushes away from the emit point and a negative one pulls
                // toward it.
                radial.X = normalizedPosition.X * particle->RadialAccel;
                radial.Y = normalizedPosition.Y * particle->RadialAccel;
                tangential.X = tangential.X * particle->TangentialAccel;
                tangential.Y = tangential.Y * particle->TangentialAccel;

                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }

            //gravity for simple gravity force
            accel.X += description.Gravity.X;
            // Gravity is added as given, without the emit transform.
            accel.Y += description.Gravity.Y;

            //magnet gravity
            Vector2D magnetTemp;
            // The pull toward MagneticPoint grows with distance from the particle's absolute
            // position, EmitPosition plus Position.
            magnetTemp.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            magnetTemp.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in accel, in magnetTemp, out accel);

            //air resistance
            Vector2D airresist;
            // Drag opposes the current velocity in proportion to AirResistance.
            airresist.X = -particle->Direction.X * description.AirResistance;
            airresist.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in accel, in airresist, out accel);

            //shift particle's velocity (speed and directrion)
            particle->Direction.X += accel.X * timeInSeconds;
            // A single explicit Euler step over the frame time.
            particle->Direction.Y += accel.Y * timeInSeconds;

            //apply friction force as velocity persist coefficient
            float viscosity = MathHelper.Power(description.Viscosity, (int) (timeInSeconds * 1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            //shift particle position accordingly to it's velocity (speed and directrion)
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and not the velocity, so its effect does not build
            // up over frames.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;
            // RenderPosition is rebuilt from the physics position, so blending and turbulence
            // applied below never feed back into motion.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //and finally apply blend position effect
            float blendFactor = (particle->ElapsedTime / particle->LifeTime) * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blendFactor, out particle->RenderPosition);

            //apply turbulence
            Vector2D tpos;
            // Maps the position into the turbulence area's 0 to 1 range on each axis; anything
            // outside fails the check below.
            tpos.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            tpos.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            //if particle inside turbulence area -> apply turbulence effect
            if (tpos.X >= 0 && tpos.Y >= 0 && tpos.X < 1 && tpos.Y < 1)
            {
                // Turbulence ramps in over TurbulenceFadeInTime seconds and is capped at full
                // strength.
                float fadeFactor = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (fadeFactor > 1) fadeFactor = 1;
                byte* ptr = (byte*) (void*) (IntPtr) description.TurbulenceMapImage;
                // The map is read as one byte per texel in rows of Width; the second sample uses
                // swapped coordinates so X and Y get different values from the same map.
                float turbx = ptr[(int) (tpos.X * description.TurbulenceMapImageSize.Width) + (int) (tpos.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                float turby = ptr[(int) (tpos.Y * description.TurbulenceMapImageSize.Width) + (int) (tpos.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                turbx = turbx * 0.003921569f;
                turby = turby * 0.003921569f;
                // A byte scaled to 0 to 1 becomes -1 to 1 here, so a texel of 128 gives about
                // 0.004.
                tpos.X = turbx * 2 - 1;
                tpos.Y = turby * 2 - 1;
                // The offset is scaled by TurbulenceAffectPosition and the fade, and changes only
                // the drawn position.
                Vector2D.Multiply(in tpos, description.TurbulenceAffectPosition * fadeFactor, out tpos);
                Vector2D.Add(in particle->RenderPosition, in tpos, out particle->RenderPosition);

                float affectval = description.TurbulenceAffectSize * fadeFactor;
                // turbx still holds its 0 to 1 value, since the remapped copy went into tpos, so
                // the same -1 to 1 value is built again for size.
                turbx = turbx * 2 - 1;
                turbx *= affectval;
                particle->RenderSizeX += turbx;
                // A negative drawn size is clamped to zero.
                if (particle->RenderSizeX < 0)
                    particle->RenderSizeX = 0;

                turby = turby * 2 - 1;
                turby *= affectval;
                particle->RenderSizeY += turby;
                if (particle->RenderSizeY < 0)
                    particle->RenderSizeY = 0;
            }
        }

        /// <summary>
        /// Progresses particle to next frame keyframe, and returns false if particle reached end of key frames
        /// </summary>
        /// <param name="random">random number generator</param>
        /// <param name="emitter">emitter used to init particle</param>
        /// <param name="particle">pointer to particle that should be updated is needed</param>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle16236616* particle)
        {
            // The particle is at the last key frame. With Loopback set, it restarts from key frame
            // 0 with zero elapsed time, but its colour and size carry on from their current
            // values. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                //reach limit, return false if we does'n need loopback or have no lifetime
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                    return false;

                //otherwise reinit data and elapsed time
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The key frame being left; its UpdateFlags decide which properties move toward the
            // next key frame.
            ref KeyFrame2 kframe = ref emitter.KeyFrames[particle->KeyFrameIndex];
            var flags = kframe.UpdateFlags;
            // Once incremented, the index points at the target, which ProcessLifeTime compares
            // against.
            particle->KeyFrameIndex++;

            float inverseTime;
            float rand;
            float temp;
            float temp2;
            float temp3;
            float temp4;

            ref KeyFrame2 kframe2 = ref emitter.KeyFrames[particle->KeyFrameIndex];

            // One over the seconds left until the target key frame; LifeTime 2, target 0.5 and
            // elapsed 0.2 give 1 / 0.8 = 1.25.
            inverseTime = 1f / (kframe2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rand = (1f - random.NextFloat() * 2);
                temp = kframe2.Color.R * particle->ColorMaskR;
                // Rate = (masked target + variance - current) * inverseTime, so the value arrives
                // at the target on time; target 1, mask 0.5, current 0.2 and inverseTime 1.25 give
                // 0.375 per second.
                particle->DeltaColorR = (temp + kframe2.ColorVariance.R * rand - particle->ColorR) * inverseTime;
            }
            else
            {
                // With the flag cleared the channel stays constant through this segment.
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rand = (1f - random.NextFloat() * 2);
                temp2 = kframe2.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (temp2 + kframe2.ColorVariance.G * rand - particle->ColorG) * inverseTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rand = (1f - random.NextFloat() * 2);
                temp3 = kframe2.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (temp3 + kframe2.ColorVariance.B * rand - particle->ColorB) * inverseTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rand = (1f - random.NextFloat() * 2);
                temp4 = kframe2.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (temp4 + kframe2.ColorVariance.A * rand - particle->ColorA) * inverseTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rand = (1f - random.NextFloat() * 2);
                // Size targets are not masked, unlike colour.
                particle->DeltaSizeX = (kframe2.Size.X + kframe2.SizeVariance.X * rand - particle->SizeX) * inverseTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                rand = (1f - random.NextFloat() * 2);
                particle->DeltaSizeY = (kframe2.Size.Y + kframe2.SizeVariance.Y * rand - particle->SizeY) * inverseTime;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rand = (1f - random.NextFloat() * 2);
                // The rotation rate is worked out the same way, so Rotate arrives at the target's
                // sampled value at the target's time.
                particle->DeltaRotate = (kframe2.Rotate + kframe2.RotateVariance * rand - particle->Rotate) * inverseTime;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This random value is drawn whether or not the Frame flag is set, unlike the draws
            // above.
            rand = (1f - random.NextFloat() * 2);
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed becomes the rate that reaches the target frame;
                // without it, the speed is sampled again from the emitter's base values.
                particle->FrameSpeed = (kframe2.Frame + kframe2.FrameVariance * rand - particle->Frame) * inverseTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }


            // True means the particle carries on into the new segment.
            return true;
        }
    }
}
