/*
 * Decode buffer with a colorspace, size, a memory flag, the Data union and padding. The config
 * nests the input features, this output buffer and the options.
 */
using System;

namespace Evtero.Images
{
    public unsafe struct WebPDecBuffer
    {
        public WEBP_CSP_MODE colorspace;

        public Int32 width;

        public Int32 height;

        public Int32 is_external_memory;

        public Data data;

        public fixed UInt32 pad[4];

        public IntPtr private_memory;
    }

    public struct WebPDecoderConfig
    {
        public WebPBitstreamFeatures input;

        public WebPDecBuffer output;

        public WebPDecoderOptions options;
    }
}
