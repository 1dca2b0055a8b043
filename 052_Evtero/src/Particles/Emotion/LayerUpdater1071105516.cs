/*
 * Runs a 2D particle layer whose particles live as raw structs in a byte buffer. Each Update call
 * ages the live particles, walks them through their keyframes and integrates their physics; it
 * then spawns particles for each emitter context, first any pending burst count and then a steady
 * stream paced by the emission rate. InitParticle sets a new particle's starting state,
 * NextKeyFrame turns the next keyframe's targets into per-second rates, and StepParticle applies
 * those rates along with forces and turbulence. A PhysicsEnvironmentContext built once per Update
 * holds the scaled gravity, scaled wind and layer time that every step shares.
 */
namespace Evtero.Particles.Emotion
{

public unsafe class LayerUpdater1071105516 : LayerUpdater
{
    /// <summary>
    /// Byte size of one particle record; Update reads layer.ParticlesData as a packed array of
    /// these records.
    /// </summary>
    public override int ParticleSize => sizeof(Particle14139464);

    protected void InitParticle(Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
    {
        ref Emitter emitter = ref layer.Emitter;
        // The pattern 1 - 2r turns a random r into a signed variance factor: r = 0.25 gives 0.5,
        // so LifeTime 2 with variance 0.4 becomes 2.2.
        float num2 = 1f - random.NextFloat() * 2f;
        particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * num2;
        particle->KeyFrameIndex = 0;
        particle->ElapsedTime = 0f;
        // Places the particle back along the emitter's movement by the given fraction: 0 puts it
        // at the current position and 1 at the previous one.
        Vector2D value = emitterContext.PrevPosition - emitterContext.Position;
        Vector2D value2 = value * delta;
        particle->EmitPosition = emitterContext.Position + value2;
        layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var value3);
        Vector2D vector2D = default;
        // The two random values are kept in vector2D because they also pick the color mask pixel
        // below, which ties the mask color to the position jitter.
        float num3 = (vector2D.X = random.NextFloat());
        value3.X += (num3 * 2f - 1f) * emitter.PositionVariance.X;
        value3.X += emitter.EmitterPosition.X - origin.X;
        float num4 = (vector2D.Y = random.NextFloat());
        value3.Y += (num4 * 2f - 1f) * emitter.PositionVariance.Y;
        value3.Y += emitter.EmitterPosition.Y - origin.Y;
        // Only the 2x2 part of the transform is applied, so Position is an offset from
        // EmitPosition rather than an absolute point.
        particle->Position.X = transform.A * value3.X + transform.B * value3.Y;
        particle->Position.Y = transform.C * value3.X + transform.D * value3.Y;
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        value3.X += emitter.DirectionOrigin.X;
        value3.Y += emitter.DirectionOrigin.Y;
        // Normalizing a zero vector would divide by zero, so a zero direction is left as it is and
        // gives a particle with no launch velocity.
        if (value3.X != 0f || value3.Y != 0f)
        {
            Vector2D.Normalize(value3, out value3);
        }
        particle->Direction.X = transform.A * value3.X + transform.B * value3.Y;
        particle->Direction.Y = transform.C * value3.X + transform.D * value3.Y;
        num2 = 1f - random.NextFloat() * 2f;
        float num5 = emitter.Speed + emitter.SpeedVariance * num2;
        particle->Direction.X *= num5;
        particle->Direction.Y *= num5;
        num2 = 1f - random.NextFloat() * 2f;
        particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * num2;
        num2 = 1f - random.NextFloat() * 2f;
        particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * num2;
        // Added after the speed scaling, so the inherited emitter velocity does not depend on the
        // particle's own speed.
        particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
        particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
        // Maps the stored random values to a pixel: with r = 0.5 and width 64, the column is
        // (int)(0.5 * 63) = 31.
        int num6 = (int)(vector2D.X * (float)(emitter.ColorMaskImageSize.Width - 1));
        int num7 = (int)(vector2D.Y * (float)(emitter.ColorMaskImageSize.Height - 1));
        uint* argb = (uint*)(void*)emitter.ColorMaskImage;
        argb += num6 + num7 * emitter.ColorMaskImageSize.Width;
        Color color = new Color(*argb);
        // Multiplying by 1/255 turns each 0..255 byte channel into 0..1.
        var colorMaskColor = new ColorF(color.R * 0.003921569f, color.G * 0.003921569f, color.B * 0.003921569f, color.A * 0.003921569f);
        num2 = 1f - random.NextFloat() * 2f;
        // Each channel is the first keyframe color times the mask, then mixed toward the context
        // color by ColorInheritance, then given variance. For example 1 * 0.5 = 0.5, mixed with
        // context 0.8 at 0.25 gives 0.575.
        particle->ColorR = layer.KeyFrames[0].Color.R;
        particle->ColorMaskR = colorMaskColor.R;
        particle->ColorR *= colorMaskColor.R;
        particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
        particle->ColorR += layer.KeyFrames[0].ColorVariance.R * num2;
        num2 = 1f - random.NextFloat() * 2f;
        particle->ColorG = layer.KeyFrames[0].Color.G;
        particle->ColorMaskG = colorMaskColor.G;
        particle->ColorG *= colorMaskColor.G;
        particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
        particle->ColorG += layer.KeyFrames[0].ColorVariance.G * num2;
        num2 = 1f - random.NextFloat() * 2f;
        particle->ColorB = layer.KeyFrames[0].Color.B;
        particle->ColorMaskB = colorMaskColor.B;
        particle->ColorB *= colorMaskColor.B;
        particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
        particle->ColorB += layer.KeyFrames[0].ColorVariance.B * num2;
        num2 = 1f - random.NextFloat() * 2f;
        particle->ColorA = layer.KeyFrames[0].Color.A;
        particle->ColorMaskA = colorMaskColor.A;
        particle->ColorA *= colorMaskColor.A;
        particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
        particle->ColorA += layer.KeyFrames[0].ColorVariance.A * num2;
        num2 = 1f - random.NextFloat() * 2f;
        particle->SizeX = layer.KeyFrames[0].Size.X;
        particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
        particle->SizeX += layer.KeyFrames[0].SizeVariance.X * num2;
        // RenderSizeX is the size after turbulence; it starts equal to SizeX and StepParticle
        // recomputes it on each step.
        particle->RenderSizeX = particle->SizeX;
        num2 = 1f - random.NextFloat() * 2f;
        particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * num2;
        num2 = 1f - random.NextFloat() * 2f;
        particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * num2;
        num2 = 1f - random.NextFloat() * 2f;
        particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * num2;
    }

    public override void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
    {
        // frameTime is scaled by 0.001, so 16 becomes 0.016 s; delta is its reciprocal and turns
        // leftover seconds into a fraction of the frame.
        float num = frameTime * 0.001f;
        float delta = 1f / num;
        layer.ElapsedTime += num;
        fixed (byte* ptr = layer.ParticlesData)
        {
            Particle14139464* ptr2 = (Particle14139464*)ptr;
            // One context per update, shared by every StepParticle call in this frame.
            PhysicsEnvironmentContext* ptr3 = stackalloc PhysicsEnvironmentContext[1];
            ptr3->ElapsedTime = layer.ElapsedTime;
            TransformPhysicsParameters(layer.PhysicsEnvironment, scale, ptr3);
            // Removing a particle moves the last one into slot i, and i-- makes the loop process
            // that slot again, so the loop stays correct while ParticlesCount shrinks.
            for (int i = 0; i < layer.ParticlesCount; i++)
            {
                if (ProcessLifeTime(ptr2 + i, layer.KeyFrames, num))
                {
                    StepParticle(layer.PhysicsEnvironment, ptr3, ptr2 + i, num);
                    continue;
                }
                // The particle reached its current target keyframe. NextKeyFrame either sets up
                // the following segment or reports the particle dead.
                if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, ptr2 + i))
                {
                    layer.ParticlesCount--;
                    ptr2[i] = ptr2[layer.ParticlesCount];
                }
                else
                {
                    // Takes away the time ProcessLifeTime just added, because the retry through
                    // i-- adds it again when checking against the new target keyframe. Without
                    // this, the particle would age twice in one frame.
                    ptr2[i].ElapsedTime -= num;
                }
                i--;
            }
            layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
            EmitterContext[] emitterContexts = layer.EmitterContexts;
            // The live count is capped by both the configured limit and the buffer capacity. For
            // example, a limit of 500 with capacity 300 gives 300.
            uint num2 = (uint)layer.EmitterEnvironment.ParticleLimit;
            if (num2 > layer.Capacity)
            {
                num2 = layer.Capacity;
            }
            for (int j = 0; j < layer.EmittersCount; j++)
            {
                ref EmitterContext reference = ref emitterContexts[j];
                // Burst particles pass fraction 0, so they start at the context's current position
                // and are not aged or stepped this frame.
                while (reference.EmitParticleCount > 0 && layer.ParticlesCount < num2)
                {
                    InitParticle(random, layer, ref reference, origin, transform, ptr2 + layer.ParticlesCount, 0f);
                    NextKeyFrame(random, layer.Emitter, layer.KeyFrames, ptr2 + layer.ParticlesCount);
                    layer.ParticlesCount++;
                    reference.EmitParticleCount--;
                }
            }
            ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
            float emissionRate = emitterEnvironment.EmissionRate;
            // A rate of zero or less, including NaN, turns off time-based emission.
            if (!(emissionRate > 0f))
            {
                return;
            }
            for (int k = 0; k < layer.EmittersCount; k++)
            {
                ref EmitterContext reference2 = ref emitterContexts[k];
                ref float elapsedTime = ref reference2.ElapsedTime;
                float num3 = (elapsedTime += num);
                // A context that failed its probability roll never emits over time.
                if (num3 < 0) continue;
                // A Duration of -1 keeps the context emitting for as long as it lives.
                if (emitterEnvironment.Duration == -1f || num3 <= emitterEnvironment.Duration)
                {
                    // The emit window is a share of the context's LifeTime. For example, 0.2 and
                    // 0.8 of 5 s allow emission only from 1 s to 4 s.
                    if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                    {
                        float num4 = emitterEnvironment.StartEmitTimePercent * reference2.LifeTime;
                        float num5 = emitterEnvironment.EndEmitTimePercent * reference2.LifeTime;
                        if (reference2.ElapsedTime < num4 || reference2.ElapsedTime > num5)
                        {
                            continue;
                        }
                    }
                    // EmitCount carries leftover seconds between frames, and each emission uses up
                    // emissionRate seconds. For example, 0.01 carried plus 0.016 at a rate of 0.01
                    // gives one particle, leaving 0.016 and then 0.006.
                    float num6 = reference2.EmitCount + num;
                    while (num6 >= emissionRate && layer.ParticlesCount < num2)
                    {
                        num6 -= emissionRate;
                        // The leftover time tells how early in the frame this particle was born:
                        // the earliest ones start nearest the previous position and are aged the
                        // most.
                        InitParticle(random, layer, ref reference2, origin, transform, ptr2 + layer.ParticlesCount, num6 * delta);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, ptr2 + layer.ParticlesCount);
                        // The new particle is aged by its leftover time. If that passes a keyframe,
                        // it moves on to its next keyframe as a live particle does, and it is not
                        // counted only when NextKeyFrame ends it.
                        bool kept = ProcessLifeTime(ptr2 + layer.ParticlesCount, layer.KeyFrames, num6);
                        while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, ptr2 + layer.ParticlesCount))
                            kept = ProcessLifeTime(ptr2 + layer.ParticlesCount, layer.KeyFrames, 0);
                        if (kept)
                        {
                            StepParticle(layer.PhysicsEnvironment, ptr3, ptr2 + layer.ParticlesCount, num6);
                            layer.ParticlesCount++;
                        }
                    }
                    // This is only reached when the cap ended the loop; the modulo keeps less than
                    // one interval, so a backlog cannot build up across frames.
                    if (num6 >= emissionRate)
                    {
                        num6 %= emissionRate;
                    }
                    reference2.EmitCount = num6;
                }
            }
        }
    }

    protected bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
    {
        particle->ElapsedTime += timeInSeconds;
        return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
    }

    protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
    {
        // Gravity and wind are scaled per axis by the layer scale once per update, not per
        // particle.
        context->Gravity = scale * environment.Gravity;
        context->Wind = scale * environment.Wind;
    }

    protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
    {
        particle->ColorR += particle->DeltaColorR * timeInSeconds;
        particle->ColorG += particle->DeltaColorG * timeInSeconds;
        particle->ColorB += particle->DeltaColorB * timeInSeconds;
        particle->ColorA += particle->DeltaColorA * timeInSeconds;
        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
        particle->RenderSizeX = particle->SizeX;
        particle->Rotate += particle->DeltaRotate * timeInSeconds;
        particle->Frame += timeInSeconds * particle->FrameSpeed;
        Vector2D vector = Vector2D.Zero;
        // Radial acceleration points along the offset from the emit point, and tangential
        // acceleration along (y, -x), at right angles to it. Both are skipped at the exact emit
        // point, where there is no direction.
        if (particle->Position.X != 0f || particle->Position.Y != 0f)
        {
            Vector2D.Normalize(particle->Position, out var value);
            Vector2D vector2D = new Vector2D(value.Y, 0f - value.X);
            value.X *= particle->RadialAccel;
            value.Y *= particle->RadialAccel;
            vector2D.X *= particle->TangentialAccel;
            vector2D.Y *= particle->TangentialAccel;
            vector.X = value.X + vector2D.X;
            vector.Y = value.Y + vector2D.Y;
        }
        vector.X += context->Gravity.X;
        vector.Y += context->Gravity.Y;
        Vector2D value2;
        // The magnetic pull grows with distance from MagneticPoint, like a spring, and air
        // resistance pushes against the current velocity.
        value2.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
        value2.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
        Vector2D.Add(vector, value2, out vector);
        Vector2D value3;
        value3.X = (0f - particle->Direction.X) * physicsEnvironment.AirResistance;
        value3.Y = (0f - particle->Direction.Y) * physicsEnvironment.AirResistance;
        Vector2D.Add(vector, value3, out vector);
        particle->Direction.X += vector.X * timeInSeconds;
        particle->Direction.Y += vector.Y * timeInSeconds;
        particle->Position.X += particle->Direction.X * timeInSeconds;
        particle->Position.Y += particle->Direction.Y * timeInSeconds;
        // Wind moves the position directly, so it does not build up in Direction.
        particle->Position.X += context->Wind.X * timeInSeconds;
        particle->Position.Y += context->Wind.Y * timeInSeconds;
        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        // The render position is blended toward BlendPosition by the share of life used, times the
        // multiplier.
        float value4 = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
        Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, value4, out particle->RenderPosition);
        // Turbulence is sampled at the render position shifted by TurbulenceEvolution times the
        // layer's elapsed time, so the pattern moves over time.
        int num = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
        int num2 = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
        num = ((num >= 0) ? num : (-num));
        num2 = ((num2 >= 0) ? num2 : (-num2));
        // Tiles the map with mirroring: odd tiles are read in reverse. With width 100, x = 250
        // gives tile 2 and column 50, while x = 150 gives tile 1 and column 50 + (99 - 100) = 49.
        int num3 = num / physicsEnvironment.TurbulenceMapImageSize.Width;
        int num4 = num2 / physicsEnvironment.TurbulenceMapImageSize.Height;
        int num5 = num - num3 * physicsEnvironment.TurbulenceMapImageSize.Width;
        int num6 = num2 - num4 * physicsEnvironment.TurbulenceMapImageSize.Height;
        num5 += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (num5 << 1)) * (num3 & 1);
        num6 += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (num6 << 1)) * (num4 & 1);
        // The turbulence strength ramps in over TurbulenceFadeInTime seconds of the particle's age
        // and is capped at 1.
        float num7 = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
        if (num7 > 1f)
        {
            num7 = 1f;
        }
        byte* turbulenceMapImage = (byte*)(void*)physicsEnvironment.TurbulenceMapImage;
        Vector2D vector2D2;
        vector2D2.X = turbulenceMapImage[num5 + num6 * physicsEnvironment.TurbulenceMapImageSize.Width];
        // The Y component reads the mirrored row in the same column, so one single-channel map
        // gives two different values.
        vector2D2.Y = turbulenceMapImage[num5 + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - num6) * physicsEnvironment.TurbulenceMapImageSize.Width];
        // Multiplying by 2/255 and then subtracting 1 maps each byte from 0..255 to -1..1.
        vector2D2 = vector2D2 * 0.007843138f;
        vector2D2 = new Vector2D(vector2D2.X - 1f, vector2D2.Y - 1f);
        vector2D2 = vector2D2 * (physicsEnvironment.TurbulenceAffectPosition * num7);
        particle->RenderPosition = particle->RenderPosition + vector2D2;
        float num8 = physicsEnvironment.TurbulenceAffectSize * num7;
        particle->RenderSizeX += vector2D2.X * num8;
        // Negative turbulence can push the size below zero, so the rendered size is clamped at 0.
        if (particle->RenderSizeX < 0f)
        {
            particle->RenderSizeX = 0f;
        }
    }

    protected bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
    {
        float num;
        // On the last keyframe, a looping emitter restarts at keyframe 0 with zero elapsed time. A
        // non-looping emitter reports the particle as dead. A particle with no lifetime dies even
        // with Loopback.
        if (particle->KeyFrameIndex >= keyframes.Length - 1)
        {
            // A looping particle needs a second keyframe to move toward and a positive lifetime
            // that lets time advance.
            if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
            {
                return false;
            }
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
        }
        ref KeyFrame2 reference = ref keyframes[particle->KeyFrameIndex];
        // The flags of the keyframe being left decide which properties change over this segment;
        // the properties it leaves out are held still with a rate of zero.
        ParticlesFlags updateFlags = reference.UpdateFlags;
        particle->KeyFrameIndex++;
        ref KeyFrame2 reference2 = ref keyframes[particle->KeyFrameIndex];
        // This is the reciprocal of the time left to the target. For example, LifeTime 2,
        // StartTimePercent 0.5 and elapsed 0.2 give 1/0.8 = 1.25, so alpha going from 1 to 0 gets
        // the rate -1.25 per second.
        num = 1f / (reference2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
        float num2;
        float num3;
        float num4;
        float num5;
        if ((updateFlags & ParticlesFlags.ColorR) != ParticlesFlags.None)
        {
            num2 = 1f - random.NextFloat() * 2f;
            // The target color is multiplied by the mask sampled at birth, so the mask tint
            // carries through every keyframe.
            num3 = reference2.Color.R * particle->ColorMaskR;
            particle->DeltaColorR = (num3 + reference2.ColorVariance.R * num2 - particle->ColorR) * num;
        }
        else
        {
            particle->DeltaColorR = 0f;
        }
        if ((updateFlags & ParticlesFlags.ColorG) != ParticlesFlags.None)
        {
            num2 = 1f - random.NextFloat() * 2f;
            num3 = reference2.Color.G * particle->ColorMaskG;
            particle->DeltaColorG = (num3 + reference2.ColorVariance.G * num2 - particle->ColorG) * num;
        }
        else
        {
            particle->DeltaColorG = 0f;
        }
        if ((updateFlags & ParticlesFlags.ColorB) != ParticlesFlags.None)
        {
            num2 = 1f - random.NextFloat() * 2f;
            num4 = reference2.Color.B * particle->ColorMaskB;
            particle->DeltaColorB = (num4 + reference2.ColorVariance.B * num2 - particle->ColorB) * num;
        }
        else
        {
            particle->DeltaColorB = 0f;
        }
        if ((updateFlags & ParticlesFlags.ColorA) != ParticlesFlags.None)
        {
            num2 = 1f - random.NextFloat() * 2f;
            num5 = reference2.Color.A * particle->ColorMaskA;
            particle->DeltaColorA = (num5 + reference2.ColorVariance.A * num2 - particle->ColorA) * num;
        }
        else
        {
            particle->DeltaColorA = 0f;
        }
        if ((updateFlags & ParticlesFlags.SizeX) != ParticlesFlags.None)
        {
            num2 = 1f - random.NextFloat() * 2f;
            particle->DeltaSizeX = (reference2.Size.X + reference2.SizeVariance.X * num2 - particle->SizeX) * num;
        }
        else
        {
            particle->DeltaSizeX = 0f;
        }
        if ((updateFlags & ParticlesFlags.Rotate) != ParticlesFlags.None)
        {
            num2 = 1f - random.NextFloat() * 2f;
            particle->DeltaRotate = (reference2.Rotate + reference2.RotateVariance * num2 - particle->Rotate) * num;
        }
        else
        {
            particle->DeltaRotate = 0f;
        }
        // This value is drawn in both branches, so the number of random draws per call does not
        // depend on the Frame flag.
        num2 = 1f - random.NextFloat() * 2f;
        if ((updateFlags & ParticlesFlags.Frame) != ParticlesFlags.None)
        {
            // With the Frame flag set, the frame speed is chosen so the frame reaches the target
            // frame on time; without it, a new random speed is taken from the emitter's range.
            particle->FrameSpeed = (reference2.Frame + reference2.FrameVariance * num2 - particle->Frame) * num;
        }
        else
        {
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * num2;
        }
        return true;
    }

}
}
