/*
 * Options laid out to match native code when opening a Bink file; TrackNums and UserOpen are raw
 * native pointers.
 */
using System;

namespace Evtero.Video.Bink
{
    public unsafe struct BINK_OPEN_OPTIONS
    {
        public UInt64 FileOffset;
        public Int64 IOBufferSize;
        public Int32 ForceRate;
        public Int32 ForceRateDiv;
        public Int32 Simulate;
        public UInt32 TotTracks;
        public IntPtr TrackNums;
        public IntPtr UserOpen;
    }
}
