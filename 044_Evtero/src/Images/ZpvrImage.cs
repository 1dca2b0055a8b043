using System.IO;
using System.IO.Compression;

namespace Evtero.Images
{
    /// <summary>
    /// A PVR texture packed with zlib: the four bytes "ZPVR", then the zlib stream of the PVR
    /// file.
    /// </summary>
    public static class ZpvrImage
    {
        public static bool IsCompatible(Stream stream) => Image.StartsWithBytes(stream, 0x5A, 0x50, 0x56, 0x52);

        public static Image CreateImage(Stream stream, ImageOption option, ImageConversionTable table)
        {
            stream.Seek(4, SeekOrigin.Current);
            using (var zlib = new ZLibStream(stream, CompressionMode.Decompress, true))
            using (var memory = new MemoryStream())
            {
                zlib.CopyTo(memory);
                return PvrImage.CreateImage(memory.GetBuffer(), (int)memory.Length, table);
            }
        }
    }
}
