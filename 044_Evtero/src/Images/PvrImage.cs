/*
 * Turns a PVR version 3 file into a DataImage. The whole stream is buffered and the header is read
 * straight from its first bytes. The header's two format words map to a SurfaceFormat, and the
 * pixel data after the metadata is copied into one unmanaged block, reordered in place when the
 * conversion table asks for another format. A pointer for each level and face is laid over that
 * block, and the block passes to the DataImage, which frees it on dispose.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Evtero.Graphics;

namespace Evtero.Images
{
    /// <summary>
    /// Reads PVR (version 3) textures: a 52-byte header, metadata, then every mip level with all
    /// its faces, in a format the device takes as it is (PVRTC or plain channels).
    /// </summary>
    public static class PvrImage
    {
        /// <summary>
        /// "PVR" and version 3, as the first four bytes read little-endian.
        /// </summary>
        public const uint Version3 = 0x03525650;

        /// <summary>
        /// Header flag: colour values are premultiplied by alpha.
        /// </summary>
        private const uint FlagPremultiplied = 0x02;

        public static bool IsCompatible(Stream stream) => Image.StartsWithBytes(stream, 0x50, 0x56, 0x52, 0x03);

        public static Image CreateImage(Stream stream, ImageOption option, ImageConversionTable table)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                // GetBuffer returns the stream's backing array, which can be longer than what was
                // written, so the written length travels with it and every bounds check uses that
                // length rather than bytes.Length.
                return CreateImage(memory.GetBuffer(), (int)memory.Length, table);
            }
        }

        internal static unsafe Image CreateImage(byte[] bytes, int length, ImageConversionTable table)
        {
            int headerSize = sizeof(PvrHeader);
            // The header is copied out of the byte array as a struct, so at least its size must be
            // present first; a shorter input yields null.
            if (length < headerSize)
                return null;
            PvrHeader header;
            fixed (byte* p = bytes)
                header = *(PvrHeader*)p;
            if (header.version != Version3)
                return null;
            SurfaceFormat format = ToSurfaceFormat(header.pixels_format, header.pixels_format2);
            if (format == SurfaceFormat.Unknown)
                return null;

            int width = (int)header.width;
            int height = (int)header.height;
            // A count of zero in the header is taken as one level, and the face count the same
            // way, so a plain 2D texture still gets one surface.
            int levelCount = Math.Max((int)header.mipmap_count, 1);
            int faceCount = Math.Max((int)header.num_faces, 1);
            var levels = LevelDescription.Make(format, width, height, levelCount);

            int dataSize = 0;
            for (int level = 0; level < levelCount; level++)
                dataSize += Texture.SurfaceSize(format, levels[level].Width, levels[level].Height) * faceCount;
            int offset = headerSize + (int)header.metadata_size;
            // Pixel data starts after the header and the metadata; input too short for every level
            // and face is refused rather than read past its end.
            if (offset + dataSize > length)
                return null;

            SurfaceFormat outFormat = table?.GetOutFormat(format) ?? format;
            // At least one byte is allocated, so the image owns a real block even when the levels
            // add up to no data.
            IntPtr memory = Marshal.AllocHGlobal(Math.Max(dataSize, 1));
            Marshal.Copy(bytes, offset, memory, dataSize);
            if (outFormat != format)
                Swizzle((byte*)memory, dataSize, format, outFormat);

            var data = new IntPtr[levelCount, faceCount];
            // Levels follow one another with all faces of a level together: with two levels, six
            // faces and level sizes S0 and S1, face 5 of level 0 starts at 5*S0 and face 0 of
            // level 1 at 6*S0.
            int position = 0;
            for (int level = 0; level < levelCount; level++)
            {
                int size = Texture.SurfaceSize(format, levels[level].Width, levels[level].Height);
                for (int face = 0; face < faceCount; face++)
                {
                    data[level, face] = memory + position;
                    position += size;
                }
            }
            return new DataImage(outFormat, (header.flags & FlagPremultiplied) != 0, levels, data, memory);
        }

        /// <summary>
        /// PVRTC formats are numbered (pixels_format2 0); plain formats name their channels in
        /// the bytes of pixels_format ('r', 'g', 'b', 'a', 'l') and give their bits in the bytes
        /// of pixels_format2.
        /// </summary>
        private static SurfaceFormat ToSurfaceFormat(uint channels, uint bits)
        {
            if (bits == 0)
            {
                switch ((PvrPixelFormat)channels)
                {
                    case PvrPixelFormat.RgbPvrtc2: return SurfaceFormat.RgbPvrtc2;
                    case PvrPixelFormat.RgbaPvrtc2: return SurfaceFormat.RgbaPvrtc2;
                    case PvrPixelFormat.RgbPvrtc4: return SurfaceFormat.RgbPvrtc4;
                    case PvrPixelFormat.RgbaPvrtc4: return SurfaceFormat.RgbaPvrtc4;
                    default: return SurfaceFormat.Unknown;
                }
            }
            // For example, channel bytes 'r','g','b','a' and bit bytes 8,8,8,8 give "rgba8888",
            // while channel bytes 'r','g','b' with bit bytes 5,6,5 and a zero fourth byte give
            // "rgb565".
            switch (Name(channels) + Name(bits, true))
            {
                case "rgba8888": return SurfaceFormat.Rgba8888;
                case "bgra8888": return SurfaceFormat.Bgra8888;
                case "argb8888": return SurfaceFormat.Argb;
                case "rgb565": return SurfaceFormat.Rgb565;
                case "rgba4444": return SurfaceFormat.Rgba4444;
                case "argb4444": return SurfaceFormat.Argb4444;
                case "rgba5551": return SurfaceFormat.Rgba5551;
                case "argb1555": return SurfaceFormat.Argb1555;
                case "l8": return SurfaceFormat.Luminance;
                case "a8": return SurfaceFormat.Alpha;
                case "r8": return SurfaceFormat.R8;
                case "rg88": return SurfaceFormat.Rg88;
                default: return SurfaceFormat.Unknown;
            }
        }

        private static string Name(uint value, bool digits = false)
        {
            var name = "";
            for (int i = 0; i < 4; i++)
            {
                // The lowest byte comes first, and zero bytes are left out, so three-channel and
                // one-channel formats get short names.
                uint b = (value >> (8 * i)) & 0xFF;
                if (b != 0)
                    name += digits ? b.ToString() : ((char)b).ToString();
            }
            return name;
        }

        /// <summary>
        /// Reorders 32-bit pixels between BGRA or ARGB and RGBA in place.
        /// </summary>
        private static unsafe void Swizzle(byte* p, int size, SurfaceFormat from, SurfaceFormat to)
        {
            for (int i = 0; i + 3 < size; i += 4)
            {
                byte c0 = p[i], c1 = p[i + 1], c2 = p[i + 2], c3 = p[i + 3];
                if (from == SurfaceFormat.Bgra8888 && to == SurfaceFormat.Rgba8888
                    || from == SurfaceFormat.Rgba8888 && to == SurfaceFormat.Bgra8888)
                {
                    // Swapping bytes 0 and 2 turns BGRA into RGBA and back, so one branch serves
                    // both directions.
                    p[i] = c2;
                    p[i + 2] = c0;
                }
                else if (from == SurfaceFormat.Argb && to == SurfaceFormat.Rgba8888)
                {
                    // Moves alpha from the first byte to the last: A,R,G,B becomes R,G,B,A.
                    p[i] = c1;
                    p[i + 1] = c2;
                    p[i + 2] = c3;
                    p[i + 3] = c0;
                }
            }
        }
    }
}
