/*
 * Raw YUV frame: adds U, V and alpha plane pointers, while FrameBuffer holds Y.
 */
using System;

namespace Evtero.Video {
    public class VideoFrameYuvRaw : VideoFrameRaw {
        public IntPtr UBuffer, VBuffer, ABuffer;
    }
}
