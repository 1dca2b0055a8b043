/*
 * zlib window bits: -15 is raw deflate, 15 is a zlib header, 31 = 15 + 16 is gzip, and 47 = 15 +
 * 32 detects either.
 */
namespace Evtero.Zlib
{
    public enum WindowBits
    {
        Deflate = -15,
        ZLib = 15,
        GZip = 31,
        Both = 47
    }
}
