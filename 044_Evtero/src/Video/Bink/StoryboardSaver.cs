/*
 * Declares two plain value types for Bink video frames: one holds frame counts and buffer sizes,
 * the other holds four BINKPLANE fields.
 */
using System.Runtime.CompilerServices;

namespace Evtero.Video.Bink
{
    public struct FrameBuffers
    {
        public int TotalFrames;
        /// <summary>
        /// The Ya buffers share this width and height pair, while the Cr and Cb buffers share the
        /// CrCb pair.
        /// </summary>
        public uint YaBufferWidth;
        public uint YaBufferHeight;
        public uint CrCbBufferWidth;
        public uint CrCbBufferHeight;
        public uint FrameNum;
    }

    public struct Frameplaneset
    {
        public BINKPLANE YPlane;
        public BINKPLANE cRPlane;
        public BINKPLANE cBPlane;
        public BINKPLANE APlane;
    }
}
