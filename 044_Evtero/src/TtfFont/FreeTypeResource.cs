/*
 * Holds a font file in unmanaged memory together with its own FreeType library handle, and creates
 * FreeTypeFont faces over that buffer. IsCompatible checks the first five bytes against two
 * signatures. FromStream copies a whole stream into a native allocation, and Dispose frees it
 * after releasing the handle reference.
 */
using Evtero.Utils;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Evtero.TtfFont
{
    /// <summary>
    /// Supports Ttf resources.
    /// </summary>
    public sealed class FreeTypeResource : TtfResource
    {
        private static readonly byte[] TtfMagicNumber = {0x00, 0x01, 0x00, 0x00, 0x00};
        private static readonly byte[] OtfMagicNumber = {0x4F, 0x54, 0x54, 0x4F, 0x00};

        private readonly IntPtr _pointer;
        private readonly int _size;
        private readonly FreeTypeHandle _handle;

        public static bool IsCompatible(Stream st)
        {
            var header = new byte[5];
            // Consumes up to five bytes without rewinding the stream. A short read leaves the
            // remaining header bytes at zero.
            st.Read(header, 0, 5);
            return IsCompatible(header, TtfMagicNumber) || IsCompatible(header, OtfMagicNumber);
        }

        private static bool IsCompatible(byte[] header, byte[] pattern)
        {
            var isCompatible = true;
            // The loop stops at the first mismatch, so a match requires every byte of the pattern
            // to be equal.
            for (var i = 0; i < pattern.Length && isCompatible; ++i)
            {
                isCompatible = pattern[i] == header[i];
            }
            return isCompatible;
        }

        public static FreeTypeResource FromStream(Stream stream)
        {
            // Stream.Length requires a seekable stream, and the value is truncated to int.
            var size = (int)stream.Length;
            IntPtr fontData = Marshal.AllocHGlobal(
                size
            );
            stream.Read(fontData, size, 0, size);
            return new FreeTypeResource(fontData, size);
        }

        public FreeTypeResource(IntPtr pointer, int size)
        {
            // Each resource creates its own library instance, and each font made from it takes its
            // own reference on that instance.
            _handle = new FreeTypeHandle();
            _handle.AddReference();
            _pointer = pointer;
            _size = size;
        }

        public override ITtfFont CreateTtfFont()
        {
            return new FreeTypeFont(_handle, _pointer, _size);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _handle.Release();
                // Faces created by CreateTtfFont still point at this buffer, so they should be
                // disposed before this resource.
                Marshal.FreeHGlobal(_pointer);
            }

            base.Dispose(disposing);
        }
    }
}
