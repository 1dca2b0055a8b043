/*
 * Explicit layout puts RGBA and YUVA at offset 0, sharing the same memory.
 */
using System.Runtime.InteropServices;

namespace Evtero.Images
{
    [StructLayout(LayoutKind.Explicit)]
    public struct Data
    {
        [FieldOffset(0)]
        public WebPRGBABuffer RGBA;

        [FieldOffset(0)]
        public WebPYUVABuffer YUVA;
    }
}
