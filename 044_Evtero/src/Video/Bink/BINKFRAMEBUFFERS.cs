/*
 * A native-matching frame buffer set. It holds Y/A and cR/cB buffer sizes and a frame number, and
 * stores three plane sets inline by value.
 */
using System;

namespace Evtero.Video.Bink
{
    public struct BINKFRAMEBUFFERS
    {
        public Int32 TotalFrames;
        public UInt32 YABufferWidth;
        public UInt32 YABufferHeight;
        public UInt32 cRcBBufferWidth;
        public UInt32 cRcBBufferHeight;
        public UInt32 FrameNum;
        public BINKFRAMEPLANESET Frame1;
        public BINKFRAMEPLANESET Frame2;
        public BINKFRAMEPLANESET Frame3;
    }
}
