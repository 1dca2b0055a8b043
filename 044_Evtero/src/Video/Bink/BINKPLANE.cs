/*
 * One plane: a native buffer pointer, an allocation field and a pitch.
 */
using System;

namespace Evtero.Video.Bink
{
    public unsafe struct BINKPLANE
    {
        public IntPtr Buffer;
        public Int32 Allocate;
        public UInt32 BufferPitch;
    }
}
