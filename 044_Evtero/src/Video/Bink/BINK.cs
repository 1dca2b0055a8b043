/*
 * Mirrors a native Bink handle field by field. C# structs lay out fields sequentially by default,
 * so the field order and types decide the offsets and must match the native struct.
 */
using System;

namespace Evtero.Video.Bink
{
    public unsafe struct BINK
    {
        public UInt32 Width;
        public UInt32 Height;
        public UInt32 Frames;
        public UInt32 FrameNum;
        public UInt32 LastFrameNum;
        public UInt32 FrameRate;
        public UInt32 FrameRateDiv;
        public UInt32 ReadError;
        public UInt32 OpenFlags;
        public UInt32 BinkType;
        public UInt32 Size;
        public UInt32 FrameSize;
        public UInt32 SndSize;
        public UInt32 FrameChangePercent;
        public Int32 NumTracks;
        public Int32 NumRects;
        public UInt32 soundon;
        public UInt32 videoon;
        public UInt32 needoi;
        public Int32 closing;
        /// <summary>
        /// These inline fixed buffers hold four Int32 and sixteen Single values. They need the
        /// unsafe modifier, and reading them requires an unsafe context.
        /// </summary>
        public fixed Int32 rects[4];
        public fixed Single Matrix[16];
        public UInt64 FileOffset;
        public UInt64 Highest1SecRate;
        public IntPtr FrameBuffers;
    }
}
