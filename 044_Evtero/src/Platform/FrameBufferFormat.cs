/*
 * Holds the depth, stencil and multisample counts requested for a frame buffer. The two-argument
 * constructor sets the sample count to 1.
 */
namespace Evtero.Platform
{
    public struct FrameBufferFormat
    {
        public int Depth;
        public int Stencil;
        public int SamplesCount;

        public FrameBufferFormat(int depth, int stencil)
        {
            Depth = depth;
            Stencil = stencil;
            SamplesCount = 1;
        }

        public FrameBufferFormat(int depth, int stencil, int samplesCount)
        {
            Depth = depth;
            Stencil = stencil;
            SamplesCount = samplesCount;
        }
    }
}
