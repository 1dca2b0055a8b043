/*
 * Runs a 2D particle layer each frame, working directly on the layer's raw particle buffer through
 * unsafe pointers. Update ages every live particle and either moves it on its current keyframe
 * with StepParticle or calls NextKeyFrame when a keyframe time is reached. A particle that runs
 * out of keyframes is swap-removed and becomes an emitter context on the layer's death layer.
 * Update then emits new particles from each emitter context: first the pending initial burst, then
 * a time-based stream. Each new particle is built by InitParticle, given its first keyframe deltas
 * by NextKeyFrame, and aged by ProcessLifeTime and StepParticle.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater for particles stored as Particle15974472 structs; every method here reads or
    /// writes that layout, so it and ParticleSize must stay in step.
    /// </summary>
    public class LayerUpdater1056163310 :
    LayerUpdater
    {
        /// <summary>
        /// Bytes per particle; Update reinterprets layer.ParticlesData as a Particle15974472 array,
        /// so the buffer stride has to equal this size.
        /// </summary>
        public unsafe override int ParticleSize
        {
            get
            {
                return sizeof(Particle15974472);
            }
        }
        /// <summary>
        /// Builds one particle in place from the emitter settings, keyframe 0 and the emitter
        /// context. delta places the spawn point between the context's current position (0) and its
        /// previous position (1), so particles emitted in one frame spread along the emitter's
        /// path.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D rndD;
            Vector2D pos;
            Emitter emitter = layer.Emitter;
            // This maps NextFloat from 0..1 onto 1..-1, giving a signed variance factor; the same
            // pattern is used for every varied value below.
            float rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;
            Vector2D posOffset;
            // The spawn point is Position + (PrevPosition - Position) * delta; for example, delta
            // 0.25 lands a quarter of the way back toward last frame's position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out posOffset);
            Vector2D.Multiply(in posOffset, delta, out posOffset);
            Vector2D.Add(in emitterContext.Position, in posOffset, out particle->EmitPosition);
            // pos is a local offset: emitter shape sample, plus box jitter of PositionVariance,
            // plus EmitterPosition relative to origin, before the 2x2 transform is applied.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out pos);
            // rndD is kept because the same jitter values later pick the colour mask pixel, tying
            // a particle's colour to where it landed in the variance box.
            rndD.X = random.NextFloat();
            pos.X += (rndD.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;
            rndD.Y = random.NextFloat();
            pos.Y += (rndD.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;
            // Position is stored relative to EmitPosition; RenderPosition is their sum, and
            // StepParticle keeps the same split.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The initial direction points from DirectionOrigin through the spawn offset, so a
            // zero DirectionOrigin makes particles fly outward from the emitter centre.
            pos.X += emitter.DirectionOrigin.X;
            pos.Y += emitter.DirectionOrigin.Y;
            // A zero vector is left as it is rather than normalized, and the particle then starts
            // with only the inherited emitter velocity.
            if(pos.X != 0.0f || pos.Y != 0.0f)
            {
                Vector2D.Normalize(in pos, out pos);
            }
            // The transform is applied after normalizing, so any scale in A..D also scales the
            // starting speed.
            particle->Direction.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Direction.Y = transform.C * pos.X + transform.D * pos.Y;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;
            // SpeedInheritance adds a share of the emitter context's own direction, so particles
            // from a moving emitter carry part of its motion.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // The jitter values pick a pixel, for example rndD.X 0.5 on a 64 wide mask gives
            // column (int)(0.5*63) = 31; the pixel is read row-major as one 32-bit ARGB value.
            int colorImagePosX = (int)(rndD.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorImagePosY = (int)(rndD.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* colorPtr = (uint*)emitter.ColorMaskImage.ToPointer();
            colorPtr += colorImagePosX + colorImagePosY * emitter.ColorMaskImageSize.Width;
            Color colorMask;
            colorMask.Argb = *colorPtr;
            ColorF colorMaskF;
            // Bytes are converted to 0..1 so they can scale the float colour channels directly.
            colorMaskF.R = colorMask.R * (1.0f / 255.0f);
            colorMaskF.G = colorMask.G * (1.0f / 255.0f);
            colorMaskF.B = colorMask.B * (1.0f / 255.0f);
            colorMaskF.A = colorMask.A * (1.0f / 255.0f);
            
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Each channel is keyframe 0 colour times the mask, then blended with the context
            // colour by ColorInheritance (0 keeps the particle's own, 1 takes the context's), then
            // given random variance. The mask is kept so NextKeyFrame can apply it to later
            // targets.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMaskF.R;
            particle->ColorR *= colorMaskF.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;
            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;
            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;
            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            // Size follows the same inheritance and variance rule as colour but has no mask.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd;
            rnd = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
        }

        /// <summary>
        /// frameTime is in milliseconds. Existing particles are processed before any emission, so
        /// particles born this frame are aged only by their own leftover time and are not stepped
        /// twice.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float frameTimeInSeconds = (frameTime) * 0.001f;
            // Used to turn leftover seconds inside a frame into the 0..1 delta that InitParticle
            // expects.
            float oneDivFrameTimeInSeconds = 1.0f / frameTimeInSeconds;
            layer.ElapsedTime += frameTimeInSeconds;
            //1)Update particles
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)particlesData;
                Layer deathLayer = layer.DeathLayer;
                // Per-frame physics values scaled by this frame's scale, shared by every
                // StepParticle call below.
                PhysicsEnvironmentContext* physicsEnvironmentData = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentData->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentData);
                //Update existing particles
                for(int i = 0; i < layer.ParticlesCount; i++)
                {
                    // While a particle is still before its target keyframe time it is just
                    // stepped; otherwise it needs a new keyframe segment or removal.
                    if(ProcessLifeTime(particles + i, layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentData, particles + i, frameTimeInSeconds);
                    }
                    else
                    {
                        if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            //Move dead particle to the death layer
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            // The dead particle's render state seeds a new death-layer emitter.
                            // PrevPosition equals Position, so death-layer particles are not
                            // interpolated along a path.
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            emitterContext.Size.Y = particles[i].RenderSizeY;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            // ElapsedTime of float.MinValue stays there as frame times are added,
                            // and the rate loop skips that value, so it never emits from the rate;
                            // the roll only gates that, since its initial burst of
                            // InitialParticleCount is set regardless.
                            emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;
                            //Remove dead particle from current layer
                            layer.ParticlesCount--;
                            // Swap-remove: the last particle fills the slot, so particle order is
                            // not kept. If the last particle itself died, it copies onto itself
                            // and the loop ends.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back this frame's time because the i-- repeat runs
                            // ProcessLifeTime again, which adds it once more. The net age is
                            // unchanged while it is tested against the new keyframe, so one frame
                            // can cross several keyframes.
                            particles[i].ElapsedTime -= frameTimeInSeconds;
                        }
                        // Revisits index i, which now holds either the swapped-in particle or the
                        // same particle with a new keyframe.
                        i--;
                    }
                }
                //Call prepare method of emitter function
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                //Emit initial particles
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The cast to uint turns a negative ParticleLimit into a large value, which the
                // Capacity clamp then caps.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if(particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for(int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    // Emits the pending burst up to the limit. Any count left over stays in
                    // EmitParticleCount and is emitted on later frames once room frees up.
                    while(emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0.0f);
                        // Sets up the segment toward keyframe 1; the result is ignored, so a burst
                        // particle is always counted.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                //Emit particles
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate works as seconds per particle: each full interval in the
                // accumulated time yields one particle.
                float emissionRate = emitterEnvironment.EmissionRate;
                if(emissionRate > 0.0f)
                {
                    for(int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float lastElapsedTime;
                        //Update emission instance
                        lastElapsedTime = (emitterContext.ElapsedTime += frameTimeInSeconds);
                        //Allow emittance
                        if(lastElapsedTime != float.MinValue && (emitterEnvironment.Duration == -1.0f || lastElapsedTime <= emitterEnvironment.Duration))
                        {
                            //Check emission range
                            if(emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if(emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }
                            //Emit particles
                            float emitCount = emitterContext.EmitCount + frameTimeInSeconds;
                            while(emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                InitParticle(random, layer, ref emitterContext, origin, transform,
                                    particles + layer.ParticlesCount, emitCount * oneDivFrameTimeInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                // Ages the new particle by the time left after its birth so
                                // particles born in one frame are spread along their paths. If that
                                // time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if(kept)
                                {
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentData,
                                        particles + layer.ParticlesCount, emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // This happens only when the particle limit stopped the loop; whole
                            // intervals that could not be emitted are dropped and only the
                            // fractional part is kept.
                            if(emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still before the start time of
        /// the keyframe it is moving toward, KeyFrameIndex being that target after NextKeyFrame.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the frame's scale into the context, leaving the shared
        /// PhysicsEnvironment unchanged.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds. Colour, size and frame change linearly
        /// using the rates set by NextKeyFrame, and motion uses Euler integration.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSize mirrors the size here; the death-layer handoff reads RenderSize.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D absAccelVec = Vector2D.Zero;
            // Radial acceleration acts along the offset from the emit point, outward when
            // positive, and tangential acts at right angles as (y, -x). At the emit point itself
            // there is no direction, so both are skipped.
            if(particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(particle->Position, out Vector2D radialAccelVec);
                Vector2D tangentalAccelVec = new Vector2D(radialAccelVec.Y, -radialAccelVec.X);
                radialAccelVec.X *= particle->RadialAccel;
                radialAccelVec.Y *= particle->RadialAccel;
                tangentalAccelVec.X *= particle->TangentialAccel;
                tangentalAccelVec.Y *= particle->TangentialAccel;
                absAccelVec.X = radialAccelVec.X + tangentalAccelVec.X;
                absAccelVec.Y = radialAccelVec.Y + tangentalAccelVec.Y;
            }
            absAccelVec.X += context->Gravity.X;
            absAccelVec.Y += context->Gravity.Y;
            Vector2D absMagneticVec;
            // The pull toward MagneticPoint is proportional to distance from the particle's
            // absolute position, like a spring.
            absMagneticVec.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            absMagneticVec.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(absAccelVec, absMagneticVec, out absAccelVec);
            Vector2D absAirVec;
            // Drag is proportional to velocity and opposes it.
            absAirVec.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            absAirVec.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(absAccelVec, absAirVec, out absAccelVec);

            // Velocity is updated before position, so the position step already uses the new
            // velocity.
            particle->Direction.X += absAccelVec.X * timeInSeconds;
            particle->Direction.Y += absAccelVec.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and does not build up in Direction.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Only RenderPosition is blended toward BlendPosition, by the age fraction times
            // BlendAlphaMultiplier, so physics on Position is unaffected; for example, age 1 of
            // lifetime 2 with multiplier 0.5 gives 0.25.
            float blendFactor = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);
        }
        /// <summary>
        /// Starts the segment from the current keyframe to the next by setting per-second rates
        /// that reach the next keyframe's values, with variance, at its start time. Returns false
        /// when there is no next keyframe and the particle may not loop.
        /// </summary>
        protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            if(particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive LifeTime; it
                // restarts at keyframe 0 with age 0.
                if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so they decide which properties change
            // during this segment; a cleared flag zeroes the rate and holds the value.
            ParticlesFlags enabledUpdateFlags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;
            float oneDivKeyframeTime;
            float rnd;
            float value;
            float u;
            float v;
            float w;
            ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];
            // This is the reciprocal of the time left until the next keyframe; for example,
            // LifeTime 2, StartTimePercent 0.5 and age 0.2 leave 0.8 s, giving 1.25.
            oneDivKeyframeTime = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if((enabledUpdateFlags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                // The colour target is scaled by the particle's stored mask, keeping the colour
                // set at spawn throughout later keyframes.
                value = nextKeyframe.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (value + nextKeyframe.ColorVariance.R * rnd - particle->ColorR) * oneDivKeyframeTime;
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            if((enabledUpdateFlags & ParticlesFlags.ColorG) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                u = nextKeyframe.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (u + nextKeyframe.ColorVariance.G * rnd - particle->ColorG) * oneDivKeyframeTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if((enabledUpdateFlags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                v = nextKeyframe.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (v + nextKeyframe.ColorVariance.B * rnd - particle->ColorB) * oneDivKeyframeTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if((enabledUpdateFlags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                w = nextKeyframe.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (w + nextKeyframe.ColorVariance.A * rnd - particle->ColorA) * oneDivKeyframeTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            if((enabledUpdateFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * rnd - particle->SizeX) * oneDivKeyframeTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            if((enabledUpdateFlags & ParticlesFlags.SizeY) != 0)
            {
                rnd = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (nextKeyframe.Size.Y + nextKeyframe.SizeVariance.Y * rnd - particle->SizeY) * oneDivKeyframeTime;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }
            // This random value is drawn whatever the Frame flag is. With the flag cleared,
            // FrameSpeed is rolled again from the emitter instead of being set to zero.
            rnd = 1.0f - random.NextFloat() * 2.0f;
            if((enabledUpdateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * rnd - particle->Frame) * oneDivKeyframeTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
            }
            return true;
        }
    }
}
