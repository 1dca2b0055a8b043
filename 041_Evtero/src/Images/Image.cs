using System;
using System.IO;
using Evtero.Graphics;

namespace Evtero.Images
{
    /// <summary>
    /// A decoded image in memory: its format, its levels (MipmapArray) and their pixels, ready to
    /// be made into a texture.
    /// </summary>
    public abstract class Image : Disposable
    {
        public abstract bool PremultipliedAlpha { get; }

        public abstract SurfaceFormat GetFormat();

        /// <summary>
        /// Bytes from one row of the first level to the next.
        /// </summary>
        public abstract int GetPitch();

        public abstract int GetWidth();

        public abstract int GetHeight();

        /// <summary>
        /// The pixels of the first level.
        /// </summary>
        public abstract IntPtr GetData();

        public abstract MipmapArray MipmapArray { get; }

        /// <summary>
        /// The pixel at (x, y) of the first level, for the uncompressed 8-bit formats; a pixel
        /// outside the image, or of another format, is transparent.
        /// </summary>
        public virtual unsafe Color GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= GetWidth() || y >= GetHeight())
                return Color.Transparent;
            byte* row = (byte*)GetData() + y * GetPitch();
            switch (GetFormat())
            {
                case SurfaceFormat.Rgba8888:
                {
                    byte* p = row + x * 4;
                    return new Color(p[0], p[1], p[2], p[3]);
                }
                case SurfaceFormat.Bgra8888:
                {
                    byte* p = row + x * 4;
                    return new Color(p[2], p[1], p[0], p[3]);
                }
                case SurfaceFormat.Alpha:
                    return new Color(row[x], row[x], row[x], row[x]);
                case SurfaceFormat.Luminance:
                case SurfaceFormat.R8:
                    return new Color(row[x], row[x], row[x], (byte)255);
                default:
                    return Color.Transparent;
            }
        }

        public static bool PngCompatible(Stream stream) =>
            StartsWithBytes(stream, 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A);

        public static bool JpegCompatible(Stream stream) => StartsWithBytes(stream, 0xFF, 0xD8, 0xFF);

        public static bool GifCompatible(Stream stream) => StartsWithBytes(stream, 0x47, 0x49, 0x46, 0x38);

        /// <summary>
        /// Whether the stream begins with the given bytes; its position is left where it was.
        /// </summary>
        public static bool StartsWithBytes(Stream stream, params byte[] signature)
        {
            long position = stream.Position;
            try
            {
                for (int i = 0; i < signature.Length; i++)
                {
                    if (stream.ReadByte() != signature[i])
                        return false;
                }
                return true;
            }
            finally
            {
                stream.Position = position;
            }
        }
    }
}
