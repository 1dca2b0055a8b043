/*
 * Bitmap width and height with a raw pointer to its pixel buffer.
 */
using System;

namespace Evtero.Images
{
    public struct BitmapRec
    {
        public Int32 width;

        public Int32 height;

        public IntPtr buffer;
    }
}
