using System;

namespace Evtero.Images
{
    public struct WebPRGBABuffer
    {
        /// <summary>
        /// pointer to RGBA samples
        /// </summary>
        public IntPtr rgba;

        /// <summary>
        /// stride in bytes from one scanline to the next.
        /// </summary>
        public Int32 stride;

        /// <summary>
        /// total size of the *rgba buffer.
        /// </summary>
        public UIntPtr size;
    }
}
