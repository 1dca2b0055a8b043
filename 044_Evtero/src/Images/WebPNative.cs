namespace Evtero.Images
{
    /// <summary>
    /// The WebP decoder the platform binds (NativeInitializer sets Instance).
    /// </summary>
    public abstract class WebPNative
    {
        public static WebPNative Instance;

        /// <summary>
        /// Reads the size and alpha of the bitstream; false when it is no WebP.
        /// </summary>
        public abstract unsafe bool GetFeatures(byte* data, int size, out WebPBitstreamFeatures features);

        /// <summary>
        /// Fills config with the defaults; false on a library of another ABI.
        /// </summary>
        public abstract unsafe bool InitDecoderConfig(WebPDecoderConfig* config);

        /// <summary>
        /// Decodes into config.output as config asks; false on a broken bitstream.
        /// </summary>
        public abstract unsafe bool Decode(byte* data, int size, WebPDecoderConfig* config);

        /// <summary>
        /// Frees the memory Decode allocated for the output.
        /// </summary>
        public abstract unsafe void FreeDecBuffer(WebPDecBuffer* buffer);
    }
}
