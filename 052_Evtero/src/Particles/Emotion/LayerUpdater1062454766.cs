using System;

#if DEBUG


#endif

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// LifeTime |
    /// KeyFrames* |
    /// Emitters* |
    /// Move* |
    /// Scale* |
    /// Magnetic* |
    /// Death |
    /// Wind* |
    /// Resistance* |
    /// TurbulenceMap* |
    /// TurbulenceMapImageSize* |
    /// TurbulenceEvolution* |
    /// TurbulenceFadeInTime* |
    /// TurbulenceAffectPosition* |
    /// TurbulenceAffectSize* |
    /// ParticleLimit |
    /// EmitProbability |
    /// </summary>
    public class LayerUpdater1062454766 : LayerUpdater
    {
        public override unsafe int ParticleSize => sizeof(Particle5488712);

        protected unsafe void InitParticle(
            XorshiftRandom random,
            Layer layer,
            ref EmitterContext emitterContext,
            in Vector2D origin,
            in Matrix2D transform,
            Particle5488712* particle,
            float delta)
        {
            // Setting positions
            Vector2D position;

            // Reference to emitter
            ref Emitter emitter = ref layer.Emitter;

            // Initialize LifeTime
            float particleLifeTime = random.NextFloat() * 2f - 1f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * particleLifeTime;

            // Reset particle LifeTime percent
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            // Move
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D direction);
            Vector2D.Multiply(in direction, delta, out direction);
            Vector2D.Add(in emitterContext.Position, in direction, out particle->EmitPosition);

            // Get emiter position
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
            float rand = random.NextFloat();
            position.X += (rand * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            rand = random.NextFloat();
            position.Y += (rand * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Transform position
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // Set render position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Get direction
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            // Normalize direction vector
            if (position.X != 0f || position.Y != 0f)
                Vector2D.Normalize(in position, out position);

            // Transform direction
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            // Make speed vector
            particleLifeTime = random.NextFloat() * 2f - 1f;
            float newSpeed = emitter.Speed + emitter.SpeedVariance * particleLifeTime;
            particle->Direction.X *= newSpeed;
            particle->Direction.Y *= newSpeed;

            // Initialize physics
            particleLifeTime = random.NextFloat() * 2f - 1f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * particleLifeTime;

            particleLifeTime = random.NextFloat() * 2f - 1f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * particleLifeTime;

            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Initialize color
            particleLifeTime = random.NextFloat() * 2f - 1f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * particleLifeTime;

            particleLifeTime = random.NextFloat() * 2f - 1f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * particleLifeTime;

            particleLifeTime = random.NextFloat() * 2f - 1f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * particleLifeTime;

            particleLifeTime = random.NextFloat() * 2f - 1f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * particleLifeTime;

            // Initialize size
            particleLifeTime = random.NextFloat() * 2f - 1f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * particleLifeTime;
            particle->RenderSizeX = particle->SizeX;

            // Initialize frame
            particleLifeTime = random.NextFloat() * 2f - 1f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * particleLifeTime;
            particleLifeTime = random.NextFloat() * 2f - 1f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * particleLifeTime;
        }

        public override unsafe void Update(
            Layer layer,
            XorshiftRandom random,
            in Vector2D origin,
            in Matrix2D transform,
            in Vector2D scale,
            float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float oneOverTimeInSeconds = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            fixed (byte* data = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)data;
                Layer deathLayer = layer.DeathLayer;

                // Precompute
                PhysicsEnvironmentContext physicsEnvironmentContext;
                physicsEnvironmentContext.ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, &physicsEnvironmentContext);

                // Update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, &physicsEnvironmentContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            ref EmitterContext ction = ref deathLayer.AddEmitter();
                            ction.Position = particles[i].RenderPosition;
                            ction.PrevPosition = ction.Position;
                            ction.Direction = particles[i].Direction;
                            ction.Color.R = particles[i].ColorR;
                            ction.Color.G = particles[i].ColorG;
                            ction.Color.B = particles[i].ColorB;
                            ction.Color.A = particles[i].ColorA;
                            ction.Size.X = particles[i].RenderSizeX;
                            ction.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            ction.EmitCount = 0f;
                            ction.LifeTime = particles[i].LifeTime;
                            ction.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                // Prepare
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // Emit emitters
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = (uint)layer.Capacity;

                // Emit initial particles
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext context = ref emitterContexts[i];
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref context, in origin, in transform, &particles[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        context.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionTime = emitterEnvironment.EmissionRate;
                if (emissionTime <= 0f)
                    return;

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext context = ref emitterContexts[i];
                    context.ElapsedTime += timeInSeconds;
                    // A context that failed its probability roll never emits over time.
                    if (context.ElapsedTime < 0)
                        continue;
                    if (emitterEnvironment.Duration != -1f && context.ElapsedTime > emitterEnvironment.Duration)
                        continue;
                    if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                    {
                        float currentStart = emitterEnvironment.StartEmitTimePercent * context.LifeTime;
                        float currentEnd = emitterEnvironment.EndEmitTimePercent * context.LifeTime;
                        if (context.ElapsedTime < currentStart || context.ElapsedTime > currentEnd)
                        {
                            continue;
                        }
                    }

                    // Step emitter
                    float emitTime = context.EmitCount + timeInSeconds;
                    while (emitTime >= emissionTime && layer.ParticlesCount < particleLimit)
                    {
                        // Step emit
                        emitTime -= emissionTime;

                        // Init particle
                        float multiply = emitTime * oneOverTimeInSeconds;
                        InitParticle(random, layer, ref context, in origin, in transform, &particles[layer.ParticlesCount], multiply);

                        // Iterate key frame
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Step particle
                        bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitTime);
                        while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                            kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                        if (kept)
                        {
                            StepParticle(in layer.PhysicsEnvironment, &physicsEnvironmentContext, &particles[layer.ParticlesCount], emitTime);
                            layer.ParticlesCount++;
                        }
                    }
                    if (emitTime >= emissionTime)
                        emitTime %= emissionTime;
                    context.EmitCount = emitTime;
                }
            }
        }

        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
        {
            #region KeyFrame update

            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;

            particle->RenderSizeX = particle->SizeX;

            #endregion KeyFrame update

            #region Frame step

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            #endregion Frame step

            #region Move step

            Vector2D acceleration = Vector2D.Zero;

            #region Radial acceleration

            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D radialVec, tangentialVec;

                Vector2D.Normalize(in particle->Position, out radialVec);
                tangentialVec = new Vector2D(radialVec.Y, -radialVec.X);
                radialVec.X *= particle->RadialAccel;
                radialVec.Y *= particle->RadialAccel;
                tangentialVec.X *= particle->TangentialAccel;
                tangentialVec.Y *= particle->TangentialAccel;

                acceleration.X = radialVec.X + tangentialVec.X;
                acceleration.Y = radialVec.Y + tangentialVec.Y;
            }

            #endregion Radial acceleration

            #region Gravity acceleration

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            #endregion Gravity acceleration

            #region Magnetic acceleration

            Vector2D magneticVec;

            magneticVec.X = physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X;
            magneticVec.Y = physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y;
            magneticVec.X *= physicsEnvironment.MagneticForce;
            magneticVec.Y *= physicsEnvironment.MagneticForce;

            Vector2D.Add(in acceleration, in magneticVec, out acceleration);

            #endregion Magnetic acceleration

            #region Air resistance

            Vector2D airResistanceVec;

            airResistanceVec.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistanceVec.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in acceleration, in airResistanceVec, out acceleration);

            #endregion Air resistance

            #region Step position

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // Update render position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            #endregion Step position

            #endregion Move step

            #region Blend particle

            float alphaPercentage = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(
                in particle->RenderPosition,
                in physicsEnvironment.BlendPosition,
                alphaPercentage,
                out particle->RenderPosition);

            #endregion Blend particle

            #region Apply turbulence

            int currPosX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int currPosY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            if (currPosX < 0)
                currPosX = -currPosX;
            if (currPosY < 0)
                currPosY = -currPosY;

            int periodX = currPosX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int periodY = currPosY / physicsEnvironment.TurbulenceMapImageSize.Height;

            currPosX = currPosX - periodX * physicsEnvironment.TurbulenceMapImageSize.Width;
            currPosY = currPosY - periodY * physicsEnvironment.TurbulenceMapImageSize.Height;
            currPosX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (currPosX << 1)) * (periodX & 1);
            currPosY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (currPosY << 1)) * (periodY & 1);

            float fadeIn = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (fadeIn > 1f)
                fadeIn = 1f;

            byte* turbulenceMap = (byte*)physicsEnvironment.TurbulenceMapImage;
            Vector2D turbulence;
            turbulence.X = (turbulenceMap + currPosX)[currPosY * physicsEnvironment.TurbulenceMapImageSize.Width];
            turbulence.Y = (turbulenceMap + currPosX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - currPosY) * physicsEnvironment.TurbulenceMapImageSize.Width];

            Vector2D.Multiply(in turbulence, 0.007843138f, out turbulence);
            Vector2D.Subtract(in turbulence, 1f, out turbulence);

            Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * fadeIn, out Vector2D positionTurbulence);
            Vector2D.Add(in particle->RenderPosition, in positionTurbulence, out particle->RenderPosition);

            float sizeTurbulence = physicsEnvironment.TurbulenceAffectSize * fadeIn;
            particle->RenderSizeX += turbulence.X * sizeTurbulence;

            if (particle->RenderSizeX < 0f)
                particle->RenderSizeX = 0f;

            #endregion Apply turbulence
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                    return false;

                // Repeat keyframes
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = currentFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 nextFrame = ref keyframes[particle->KeyFrameIndex];
            float oneOverTimeInSeconds = 1f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float tempFloat = nextFrame.Color.R;
                particle->DeltaColorR = (tempFloat + nextFrame.ColorVariance.R * variance - particle->ColorR) * oneOverTimeInSeconds;
            }
            else particle->DeltaColorR = 0; // no frame, no delta

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float tempFloat = nextFrame.Color.G;
                particle->DeltaColorG = (tempFloat + nextFrame.ColorVariance.G * variance - particle->ColorG) * oneOverTimeInSeconds;
            }
            else particle->DeltaColorG = 0; // no frame, no delta

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float tempFloat = nextFrame.Color.B;
                particle->DeltaColorB = (tempFloat + nextFrame.ColorVariance.B * variance - particle->ColorB) * oneOverTimeInSeconds;
            }
            else particle->DeltaColorB = 0; // no frame, no delta

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                float tempFloat = nextFrame.Color.A;
                particle->DeltaColorA = (tempFloat + nextFrame.ColorVariance.A * variance - particle->ColorA) * oneOverTimeInSeconds;
            }
            else particle->DeltaColorA = 0; // no frame, no delta

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * variance - particle->SizeX) * oneOverTimeInSeconds;
            }
            else particle->DeltaSizeX = 0; // no frame, no delta

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                float variance = 1f - random.NextFloat() * 2f;
                particle->FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * variance - particle->Frame) * oneOverTimeInSeconds;
            }
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * (1f - random.NextFloat() * 2f);

            return true;
        }
    }
}
