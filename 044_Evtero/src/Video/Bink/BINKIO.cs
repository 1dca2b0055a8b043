/*
 * Mirrors a native Bink I/O block in this order: pointer fields, 64-bit byte counters, 32-bit
 * status and timing fields, then a data pointer. Each IntPtr is 4 or 8 bytes depending on process
 * bitness, so every later offset differs between 32-bit and 64-bit processes.
 */
using System;

namespace Evtero.Video.Bink
{
    public unsafe struct BINKIO
    {
        public IntPtr ReadHeader;
        public IntPtr ReadFrame;
        public IntPtr GetBufferSize;
        public IntPtr SetInfo;
        public IntPtr Idle;
        public IntPtr Close;
        public IntPtr BGControl;
        public IntPtr bink;
        public IntPtr suspend_callback;
        public IntPtr try_suspend_callback;
        public IntPtr resume_callback;
        public IntPtr idle_on_callback;
        public IntPtr simulate_callback;
        public IntPtr timer_callback;
        public IntPtr flipendian_callback;
        public IntPtr lockedadd_callback;
        public IntPtr memcpy_callback;
        /// <summary>
        /// Removing align1 to align3 would shift every field below them to a different offset.
        /// </summary>
        public IntPtr align1;
        public IntPtr align2;
        public IntPtr align3;
        public UInt64 BytesRead;
        public UInt64 BufSize;
        public UInt64 BufHighUsed;
        public UInt64 CurBufSize;
        public UInt64 CurBufUsed;
        public UInt32 ReadError;
        public UInt32 DoingARead;
        public UInt32 Working;
        public UInt32 TotalTime;
        public UInt32 ForegroundTime;
        public UInt32 IdleTime;
        public UInt32 ThreadTime;
        public UInt32 Suspended;
        /// <summary>
        /// Two inline UInt32 slots; dropping them would move the offset of iodata.
        /// </summary>
        public fixed UInt32 align[2];
        public IntPtr iodata;
    }
}
