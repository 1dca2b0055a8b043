/*
 * Simulates one particle layer whose particles live as fixed-size records in a raw byte buffer.
 * Update works in three passes. It first ages every live particle, moving it to its next key frame
 * or removing it. It then emits the burst particles each emitter context has pending. Finally it
 * emits particles steadily from time accumulated per context. A new particle must go through
 * InitParticle and then NextKeyFrame before StepParticle runs, because NextKeyFrame computes the
 * per-second deltas that StepParticle applies.
 */
namespace Evtero.Particles.Emotion
{
    using System.Runtime.CompilerServices;
    using Evtero.Particles;
    using Evtero.Utils;
    using System;
    using System.Security;

    /// <summary>
    /// The layer updater for Particle7848008 records; every helper works through raw pointers into
    /// the pinned buffer.
    /// </summary>
    public unsafe class LayerUpdater1048037372 : LayerUpdater
    {
        public override int ParticleSize
        {
            // Update reinterprets layer.ParticlesData as an array of Particle7848008, so this size
            // is the stride of one record in that buffer.
            get { return sizeof (Particle7848008); }
        }

        /// <summary>
        /// delta picks where along the emitter's last move the particle starts: 0 puts it at
        /// Position and 1 at PrevPosition. With a 16 ms frame and a particle born 8 ms ago, delta
        /// is 0.5 and the particle starts midway.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D  origin, in Matrix2D transform, Particle7848008 *particle, float delta)
        {
            Vector2D emitterPosition, initPosition;
            // Each property draws a fresh value of 1 - 2x, so an x in [0,1) maps to (-1,1] and
            // scales its variance symmetrically around the base value.
            float randomValue = 1f - random.NextFloat()*2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance*randomValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D velocity;
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out velocity);
            Vector2D.Multiply(velocity, delta, out velocity);
            Vector2D.Add(emitterContext.Position, velocity, out particle->EmitPosition);

            // The emitter's shape function supplies the starting offset before the random spread
            // and the emitter offset from origin are added.
            emitter.Function.Function(random, emitter, out initPosition);
            
            //Random position
            emitterPosition.X = random.NextFloat();
            initPosition.X += (emitterPosition.X*2f - 1f)*emitter.PositionVariance.X;
            initPosition.X += emitter.EmitterPosition.X - origin.X;

            emitterPosition.Y = random.NextFloat();
            initPosition.Y += (emitterPosition.Y*2f - 1f)*emitter.PositionVariance.Y;
            initPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part A, B, C, D of the transform is applied. Position stays relative to
            // EmitPosition, and RenderPosition adds EmitPosition back.
            particle->Position.X = transform.A*initPosition.X + transform.B*initPosition.Y;
            particle->Position.Y = transform.C*initPosition.X + transform.D*initPosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            //Initial direction
            randomValue = 1f - random.NextFloat()*2.0f;
            float direction;
            float mx;

            // direction receives the cosine and mx the sine of the varied angle, which is given in
            // degrees. Together they form a unit vector that the transform then rotates or scales.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance*randomValue), out direction, out mx);

            particle->Direction.X = transform.A*direction + transform.B*mx;
            particle->Direction.Y = transform.C*direction + transform.D*mx;

            //Initial speed

            randomValue = 1f - random.NextFloat()*2.0f;
            // The speed scales the unit direction, so Direction holds the full velocity from here
            // on.
            float speed = emitter.Speed + emitter.SpeedVariance*randomValue;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            //Radial and tangent acceleration
            randomValue = 1f - random.NextFloat()*2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance*randomValue;

            randomValue = 1f - random.NextFloat()*2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance*randomValue;

            // Inherited emitter motion is added after the speed scaling, so the random speed
            // variance does not scale it.
            particle->Direction.X += emitterContext.Direction.X*emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y*emitter.SpeedInheritance;
            //Color
            randomValue = 1f - random.NextFloat()*2.0f;
            // Each channel starts at key frame 0 and is blended toward the emitter context's color
            // by ColorInheritance before variance is added. With R 1.0, context R 0.0 and
            // inheritance 0.25, the result is 0.75 plus the variance.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR*(1f - emitter.ColorInheritance) + emitterContext.Color.R*emitter.ColorInheritance;
            particle->ColorR += (emitter.KeyFrames[0].ColorVariance.R)*randomValue;

            randomValue = 1f - random.NextFloat()*2.0f;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG*(1f - emitter.ColorInheritance) + emitterContext.Color.G*emitter.ColorInheritance;
            particle->ColorG += (emitter.KeyFrames[0].ColorVariance.G)*randomValue;

            randomValue = 1f - random.NextFloat()*2.0f;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB*(1f - emitter.ColorInheritance) + emitterContext.Color.B*emitter.ColorInheritance;
            particle->ColorB += (emitter.KeyFrames[0].ColorVariance.B)*randomValue;

            randomValue = 1f - random.NextFloat()*2.0f;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA*(1f - emitter.ColorInheritance) + emitterContext.Color.A*emitter.ColorInheritance;
            particle->ColorA += (emitter.KeyFrames[0].ColorVariance.A)*randomValue;

            //Size
            randomValue = 1f - random.NextFloat()*2.0f;
            // Size follows the same inheritance blend as color, and the render size starts equal
            // to the simulated size.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX*(1f - emitter.SizeInheritance) + emitterContext.Size.X*emitter.SizeInheritance;
            particle->SizeX += (emitter.KeyFrames[0].SizeVariance.X)*randomValue;
            particle->RenderSizeX = particle->SizeX;

            randomValue = 1f - random.NextFloat()*2.0f;
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY*(1f - emitter.SizeInheritance) + emitterContext.Size.Y*emitter.SizeInheritance;
            particle->SizeY += (emitter.KeyFrames[0].SizeVariance.Y)*randomValue;
            particle->RenderSizeY = particle->SizeY;

            //Rotation
            randomValue = 1f - random.NextFloat()*2.0f;
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance*randomValue;


            randomValue = 1f - random.NextFloat()*2.0f;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance*randomValue;

            randomValue = 1f - random.NextFloat()*2.0f;
            // Update calls NextKeyFrame right after this, and that call overwrites FrameSpeed in
            // both of its branches.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance*randomValue;
        }

        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is taken in milliseconds. fps is the reciprocal of the frame length in
            // seconds, and later turns an age within the frame into a fraction of the frame.
            float timeInSeconds = frameTime*0.001f;
            float fps = 1.0f/timeInSeconds;
            // The buffer is pinned so the raw Particle7848008 pointers stay valid for the whole
            // update.
            fixed (byte* particleBytes = layer.ParticlesData)
            {
                var particles = (Particle7848008*) particleBytes;
                var emitter = layer.Emitter;

                // A particle that leaves its key frame segment either advances a key frame or is
                // removed by copying the last particle into its slot. This does not keep particle
                // order. Decrementing i then reprocesses the slot, so one particle can cross
                // several key frames in a single frame.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], emitter.KeyFrames, timeInSeconds))
                    {
                        StepParticle(emitter, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, emitter, &particles[i]))
                        {
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime already added this frame's time. Removing it here
                            // stops the reprocessing of the same slot from counting the time
                            // twice.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                var emittersContext = layer.EmitterContexts;

                // The cap is the smaller of the emitter limit and the buffer capacity. A negative
                // ParticleLimit turns into a large uint here and is then clamped to Capacity.
                uint count = (uint) emitter.ParticleLimit;
                if (count > layer.Capacity) count = layer.Capacity;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref var context = ref emittersContext[i];

                    // Burst particles are placed at the emitter's current position (delta 0). Any
                    // particles that do not fit under the cap stay in EmitParticleCount for later
                    // frames.
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < (long)count)
                    {
                        InitParticle(random, emitter, ref context, in origin, in transform, &particles[layer.ParticlesCount], 0);
                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        context.EmitParticleCount--;
                    }
                }
                // EmissionRate is compared against accumulated seconds, so it works as the
                // interval between particles. A rate of 0.1 gives ten particles per second.
                var emissionRate = emitter.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var context = ref emittersContext[i];

                        float end = context.ElapsedTime += timeInSeconds;
                        // A Duration of -1 means the emitter runs without end. Otherwise emission
                        // stops once the context's elapsed time passes Duration.
                        if (emitter.Duration == -1f || end <= emitter.Duration)
                        {
                            // The emission window is given as fractions of the context's LifeTime.
                            // With a LifeTime of 4 and percents of 0.25 and 0.75, particles are
                            // emitted from 1 s until just before 3 s.
                            float startEmit = emitter.StartEmitTimePercent * context.LifeTime;
                            float stopEmit = emitter.EndEmitTimePercent * context.LifeTime;

                            if (context.ElapsedTime >= startEmit && context.ElapsedTime < stopEmit)
                            {
                                // EmitCount carries unspent time between frames. A carry of 0.05,
                                // a 0.1 frame and a rate of 0.1 give 0.15, which emits one
                                // particle and keeps 0.05.
                                float toEmitCount = context.EmitCount + timeInSeconds;

                                while (toEmitCount >= emissionRate && layer.ParticlesCount < (long)count)
                                {
                                    toEmitCount -= emissionRate;

                                    // After the subtraction, toEmitCount is how long ago within
                                    // this frame the particle was born. That age sets its starting
                                    // point along the emitter's path and then advances it, so
                                    // particles emitted in the same frame spread out instead of
                                    // bunching up.
                                    InitParticle(random, emitter, ref context, in origin, in transform, &particles[layer.ParticlesCount], toEmitCount * fps);
                                    NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
                                    // If the particle's age already passes its first segment, the
                                    // count is not incremented, and the next emission overwrites
                                    // the slot.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, toEmitCount))
                                    {
                                        StepParticle(emitter, &particles[layer.ParticlesCount], toEmitCount);
                                        layer.ParticlesCount++;
                                    }
                                }

                                // When the cap stops emission, the backlog is trimmed to less than
                                // one interval. For example, 0.35 with a rate of 0.1 becomes 0.05,
                                // so the emitter does not burst once room frees up.
                                if (toEmitCount >= emissionRate) toEmitCount %= emissionRate;
                                context.EmitCount = toEmitCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Elapsed time is added even when this returns false. The result is true while the
        /// particle is still before the start time of the key frame it is heading toward, which is
        /// StartTimePercent times LifeTime. With a LifeTime of 2 and a start of 0.5, the segment
        /// ends at 1 s.
        /// </summary>
        protected bool ProcessLifeTime(Particle7848008 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Color, size, rotation and frame move linearly by the deltas NextKeyFrame set. Motion
        /// then uses explicit Euler steps: the forces change the velocity first, and the new
        /// velocity then moves the position.
        /// </summary>
        protected void StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR*timeInSeconds;
            particle->ColorG += particle->DeltaColorG*timeInSeconds;
            particle->ColorB += particle->DeltaColorB*timeInSeconds;
            particle->ColorA += particle->DeltaColorA*timeInSeconds;

            particle->SizeX += particle->DeltaSizeX*timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY*timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Rotate += particle->DeltaRotate*timeInSeconds;
            particle->Frame += timeInSeconds*particle->FrameSpeed;

            Vector2D accelerationVector = Vector2D.Zero;

            // The radial and tangential forces point along and across the offset from the emit
            // point. At zero offset there is nothing to normalize, so they are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D normalPosition;
                Vector2D.Normalize(particle->Position, out normalPosition);

                Vector2D tangentialForce = new Vector2D(normalPosition.Y, -normalPosition.X);

                normalPosition.X *= particle->RadialAccel;
                normalPosition.Y *= particle->RadialAccel;

                tangentialForce.X *= particle->TangentialAccel;
                tangentialForce.Y *= particle->TangentialAccel;

                accelerationVector.X = normalPosition.X + tangentialForce.X;
                accelerationVector.Y = normalPosition.Y + tangentialForce.Y;
            }

            accelerationVector.X += description.Gravity.X;
            accelerationVector.Y += description.Gravity.Y;

            Vector2D vectorMagnetic;
            // The pull grows with the distance between MagneticPoint and the particle's absolute
            // position, which is EmitPosition plus Position.
            vectorMagnetic.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X)*description.MagneticForce;
            vectorMagnetic.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y)*description.MagneticForce;

            Vector2D.Add(accelerationVector, vectorMagnetic, out accelerationVector);

            Vector2D airResistance;
            airResistance.X = -particle->Direction.X*description.AirResistance;
            airResistance.Y = -particle->Direction.Y*description.AirResistance;

            Vector2D.Add(accelerationVector, airResistance, out accelerationVector);

            particle->Direction.X += accelerationVector.X*timeInSeconds;
            particle->Direction.Y += accelerationVector.Y*timeInSeconds;

            // Viscosity is raised to the frame length in whole milliseconds, so it acts as a
            // damping factor per millisecond. Over 16 ms, 0.99 gives about 0.851. Frames shorter
            // than 1 ms give an exponent of 0.
            float viscosity = MathHelper.Power(description.Viscosity, (int) (timeInSeconds*1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X*timeInSeconds;
            particle->Position.Y += particle->Direction.Y*timeInSeconds;

            // Wind moves the position directly and never enters the velocity, so air resistance
            // and viscosity do not act on it.
            particle->Position.X += description.Wind.X*timeInSeconds;
            particle->Position.Y += description.Wind.Y*timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The weight passed to Mix rises linearly from 0 at birth to BlendAlphaMultiplier at
            // the end of LifeTime.
            float mixPower = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;

            Vector2D.Mix(particle->RenderPosition, description.BlendPosition, mixPower, out particle->RenderPosition);
        }

        /// <summary>
        /// Returns false when the particle has no key frame left. Looping needs Loopback, at least
        /// two key frames and a positive LifeTime. A single key frame therefore always ends the
        /// particle here.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7848008* particle)
        {
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 keyFrame = ref (emitter.KeyFrames[particle->KeyFrameIndex]);

            // The flags come from the key frame being left, so they decide which properties change
            // during the segment toward the next key frame.
            ParticlesFlags updateFlags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;

            //Data for KeyFrame
            float delta;
            float randomValue;
            Color color;
            Vector2D size;
            float rotate;

            //Targeted the values
            ref KeyFrame2 keyFrameNext = ref (emitter.KeyFrames[particle->KeyFrameIndex]);

            // delta is the reciprocal of the time left until the next key frame starts, so each
            // Delta value reaches its target exactly at that boundary. With a LifeTime of 2, a
            // next start of 0.5 and 0.2 s elapsed, 0.8 s remain and delta is 1.25. Moving red from
            // 0.2 to 1.0 then takes 1.0 per second.
            delta = 1.0f/(keyFrameNext.StartTimePercent*particle->LifeTime - particle->ElapsedTime);

            //Initializes with new parameters
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                // Random values are drawn only for flagged properties, so the flags change how far
                // the shared random sequence advances.
                randomValue = 1f - random.NextFloat()*2.0f;
                color.R = keyFrameNext.Color.R;
                particle->DeltaColorR = (((color.R + keyFrameNext.ColorVariance.R*randomValue) - particle->ColorR)*delta);
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                randomValue = 1f - random.NextFloat()*2.0f;
                color.G = keyFrameNext.Color.G;
                particle->DeltaColorG = (((color.G + keyFrameNext.ColorVariance.G*randomValue) - particle->ColorG)*delta);
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                randomValue = 1f - random.NextFloat()*2.0f;
                color.B = keyFrameNext.Color.B;
                particle->DeltaColorB = (((color.B + keyFrameNext.ColorVariance.B*randomValue) - particle->ColorB)*delta);
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                randomValue = 1f - random.NextFloat()*2.0f;
                color.A = keyFrameNext.Color.A;
                particle->DeltaColorA = (((color.A + keyFrameNext.ColorVariance.A*randomValue) - particle->ColorA)*delta);
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                randomValue = 1f - random.NextFloat()*2.0f;
                particle->DeltaSizeX = (((keyFrameNext.Size.X + keyFrameNext.SizeVariance.X*randomValue) - particle->SizeX)*delta);
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                randomValue = 1f - random.NextFloat()*2.0f;
                particle->DeltaSizeY = (((keyFrameNext.Size.Y + keyFrameNext.SizeVariance.Y*randomValue) - particle->SizeY)*delta);
            }
            else
            {
                particle->DeltaSizeY = 0;
            }
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                randomValue = 1f - random.NextFloat()*2.0f;
                particle->DeltaRotate = (( keyFrameNext.Rotate + keyFrameNext.RotateVariance*randomValue) - particle->Rotate)*delta;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This draw happens whether or not the Frame flag is set. A flagged frame speed is set
            // to reach the target frame, and an unflagged one is redrawn from the emitter's speed
            // and variance.
            randomValue = 1f - random.NextFloat()*2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (( keyFrameNext.Frame + keyFrameNext.FrameVariance*randomValue) - particle->Frame)*delta;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance*randomValue;
            }
            return true;
        }
    }
}
