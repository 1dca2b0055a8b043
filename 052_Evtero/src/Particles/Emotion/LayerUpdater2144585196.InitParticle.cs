/*
 * Initializes one particle record in place when an emitter spawns it. Each randomized property
 * takes its own draw from random in a fixed order, so the order of draws decides which particle
 * gets which jitter. The spawn offset comes from the layer's emitter function plus jitter, is made
 * relative to origin and passed through the 2x2 part of transform. The emit position is placed
 * between the emitter context's previous and current positions. Starting color, size and frame
 * come from keyframe 0, blended with the context's values by the inheritance factors, and Update
 * calls NextKeyFrame right after this to set the per-second deltas.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    partial class LayerUpdater2144585196
    {
        /// <summary>
        /// delta is how far back along the emitter's path the spawn sits: Update passes 0 for
        /// bursts, and for timed emission the leftover seconds times frames per second.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer,
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle,
            float delta)
        {
            Vector2D position = default;

            ref var emitter = ref layer.Emitter;

            // Maps a draw r to 1 - 2r; r = 0.25 gives 0.5, so the life time becomes LifeTime + 0.5
            // * LifeTimeVariance. Every later variance uses the same mapping.
            float variance01 = 1.0f - (random.NextFloat() * 2.0f);

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance01;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D delta2;
            // EmitPosition = Position + (PrevPosition - Position) * delta. Delta 0 spawns at the
            // current position and 0.5 halfway back toward the previous one, which spreads
            // particles emitted in one frame along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
            Vector2D.Multiply(in delta2, delta, out delta2);

            Vector2D.Add(in emitterContext.Position, in delta2, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var position2D);

            // The raw draws are kept in position because they later pick the color mask pixel,
            // which ties a particle's mask color to its position jitter. Each draw r gives an
            // offset of (2r - 1) times the variance.
            position.X = random.NextFloat();
            position2D.X += ((position.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            position2D.X += emitter.EmitterPosition.X - origin.X;
            position.Y = random.NextFloat();
            position2D.Y += ((position.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            position2D.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of transform is applied, so Position stays a local offset from
            // EmitPosition with no translation.
            particle->Position.X = transform.A * position2D.X + transform.B * position2D.Y;
            particle->Position.Y = transform.C * position2D.X + transform.D * position2D.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction runs from the point at minus DirectionOrigin through the spawn offset. A
            // zero vector is left unnormalized, so it stays zero and the particle starts with
            // inherited speed only.
            position2D.X += emitter.DirectionOrigin.X;
            position2D.Y += emitter.DirectionOrigin.Y;

            if (position2D.X != 0 || position2D.Y != 0)
            {
                Vector2D.Normalize(in position2D, out position2D);
            }

            // Rotated by the same matrix as the position and then scaled by speed, so any scale in
            // the matrix also changes the speed.
            particle->Direction.X = transform.A * position2D.X + transform.B * position2D.Y;
            particle->Direction.Y = transform.C * position2D.X + transform.D * position2D.Y;

            variance01 = 1.0f - random.NextFloat() * 2.0f;
            var speed = emitter.Speed + emitter.SpeedVariance * variance01;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            variance01 = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance01;

            variance01 = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance01;

            // Inherited motion is added after the speed scaling, so only SpeedInheritance sets its
            // weight.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Truncating the draw times size minus one keeps indices inside the image for draws
            // below 1; for example, width 64 and a draw of 0.5 give column 31.
            int x = (int)(position.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(position.Y * (emitter.ColorMaskImageSize.Height - 1));

            var colorMaskImage = (uint*)(nint)emitter.ColorMaskImage;

            colorMaskImage += x + y * emitter.ColorMaskImageSize.Width;

            var c = *colorMaskImage;
            ColorF colorMask;
            // The pixel is packed with alpha in the top byte, then red, green and blue, and each
            // channel is scaled to 0..1.
            colorMask.R = ((c & 0x00ff0000) >> 16) * (1.0f / 255);
            colorMask.G = ((c & 0x0000ff00) >> 8) * (1.0f / 255);
            colorMask.B = (c & 0x000000ff) * (1.0f / 255);
            colorMask.A = (c >> 24) * (1.0f / 255);

            variance01 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is stored so that NextKeyFrame scales later color targets by it. With
            // keyframe red 1.0, mask 0.5, ColorInheritance 0.25 and context red 0.2, the start
            // value is 0.5 * 0.75 + 0.2 * 0.25 = 0.425 before variance.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance01;

            variance01 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance01;

            variance01 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance01;

            variance01 = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance01;

            variance01 = 1.0f - random.NextFloat() * 2.0f;
            // Size follows the same steps as color, without a mask.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance01;

            variance01 = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance01;

            variance01 = 1.0f - random.NextFloat() * 2.0f;
            // NextKeyFrame replaces this value with a speed toward the target frame when the next
            // keyframe drives Frame, and otherwise draws it again.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance01;
        }


    }
}
