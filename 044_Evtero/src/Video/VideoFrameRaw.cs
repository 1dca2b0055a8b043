/*
 * Decoder output: a frame number plus a native pointer to its pixel data.
 */
using System;

namespace Evtero.Video {
    public class VideoFrameRaw {
        public int FrameNumber;

        public IntPtr FrameBuffer;
    }
}
