/*
 * Clips a source rectangle against both the source bounds and the destination bounds, then copies
 * the surviving rows between two pitched memory blocks, either in order or bottom-up for a
 * vertical flip. Clip changes dstPos by ref, so callers see where the copy actually landed. Both
 * copy methods throw when the element sizes differ and return false when nothing is left to copy.
 */
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Utils
{
    public static class Blit
    {
        public static bool Clip(Rectangle srcRect, int srcWidth, int srcHeight, ref Point dstPos, int dstWidth, int dstHeight, out Rectangle clipRect)
        {
            // A negative source X shrinks the width by the overhang and moves the destination
            // right by the same amount, so pixels stay aligned. Example: X -3, width 10, dstPos.X
            // 5 gives X 0, width 7, dstPos.X 8.
            if (srcRect.X < 0)
            {
                srcRect.Width += srcRect.X;
                dstPos.X -= srcRect.X;
                srcRect.X = 0;
            }
            if (srcRect.Y < 0)
            {
                srcRect.Height += srcRect.Y;
                dstPos.Y -= srcRect.Y;
                srcRect.Y = 0;
            }

            // The source size is trimmed to the source bounds before the destination checks, so
            // each later step works on the rectangle that is already cut.
            if (srcRect.X + srcRect.Width > srcWidth)
            {
                srcRect.Width = srcWidth - srcRect.X;
            }
            if (srcRect.Y + srcRect.Height > srcHeight)
            {
                srcRect.Height = srcHeight - srcRect.Y;
            }
            // A negative destination X skips that many source columns instead. Example: dstPos.X
            // -2, X 0, width 10 gives X 2, width 8, dstPos.X 0.
            if (dstPos.X < 0)
            {
                srcRect.Width += dstPos.X;
                srcRect.X -= dstPos.X;
                dstPos.X = 0;
            }
            if (dstPos.Y < 0)
            {
                srcRect.Height += dstPos.Y;
                srcRect.Y -= dstPos.Y;
                dstPos.Y = 0;
            }
            if (dstPos.X + srcRect.Width > dstWidth)
            {
                srcRect.Width = dstWidth - dstPos.X;
            }
            if (dstPos.Y + srcRect.Height > dstHeight)
            {
                srcRect.Height = dstHeight - dstPos.Y;
            }

            clipRect = srcRect;
            // A rectangle that lies fully outside ends up with zero or negative size. True is
            // returned only when the Rectangle helpers report it neither empty nor invalid.
            return !Rectangle.IsValueEmpty(clipRect) && !Rectangle.IsValueInvalid(clipRect);
        }

        public static unsafe bool CopyBlock(in DataBlock srcBlock, in Rectangle srcRect, in DataBlock dstBlock, ref Point dstPos)
        {
            if (srcBlock.ElementSize != dstBlock.ElementSize)
                throw new ArgumentException("Element size in datablocks is different");
            if (Clip(srcRect, srcBlock.Columns, srcBlock.Rows, ref dstPos, dstBlock.Columns, dstBlock.Rows, out var clipRect))
            {
                // Pitch is the byte distance between row starts and can be larger than Columns *
                // ElementSize, which is why each row is copied on its own.
                int srcPitch = (int)srcBlock.Pitch;
                int dstPitch = (int)dstBlock.Pitch;
                int copyLength = clipRect.Width * srcBlock.ElementSize;
                int height = clipRect.Height;
                // The first byte of the clipped area is X elements into the row and Y pitches
                // down.
                byte* srcBuffer = (byte*)srcBlock.Data + clipRect.X * srcBlock.ElementSize + clipRect.Y * srcPitch;
                byte* dstBuffer = (byte*)dstBlock.Data + dstPos.X * dstBlock.ElementSize + dstPos.Y * dstPitch;
                while (height-- > 0)
                {
                    Unsafe.CopyBlock(dstBuffer, srcBuffer, (uint)copyLength);
                    srcBuffer += srcPitch;
                    dstBuffer += dstPitch;
                }
                return true;
            }
            return false;
        }

        public static unsafe bool CopyBlockVerticalFlipped(in DataBlock srcBlock, in Rectangle srcRect, in DataBlock dstBlock, ref Point dstPos)
        {
            if (srcBlock.ElementSize != dstBlock.ElementSize)
                throw new ArgumentException("Element size in datablocks is different");
            if (Clip(srcRect, srcBlock.Columns, srcBlock.Rows, ref dstPos, dstBlock.Columns, dstBlock.Rows, out var clipRect))
            {
                int srcPitch = (int)srcBlock.Pitch;
                int dstPitch = (int)dstBlock.Pitch;
                int copyLength = clipRect.Width * srcBlock.ElementSize;
                int height = clipRect.Height;
                // The copy starts at the last clipped source row and walks upward while the
                // destination walks down, which flips the image vertically. Example: Y 2, Height 3
                // reads rows 4, 3, 2 into destination rows dstPos.Y, +1, +2.
                byte* srcBuffer = (byte*)srcBlock.Data + clipRect.X * srcBlock.ElementSize + (clipRect.Y + clipRect.Height - 1) * srcPitch;
                byte* dstBuffer = (byte*)dstBlock.Data + dstPos.X * dstBlock.ElementSize + dstPos.Y * dstPitch;
                while (height-- > 0)
                {
                    Unsafe.CopyBlock(dstBuffer, srcBuffer, (uint)copyLength);
                    srcBuffer -= srcPitch;
                    dstBuffer += dstPitch;
                }
                return true;
            }
            return false;
        }
    }
}
