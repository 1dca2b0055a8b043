/*
 * Reads up to count bytes from a stream into unmanaged memory at buffer plus offset and returns
 * how many bytes were written. Memory streams are copied straight from their backing array,
 * inflate streams handle the read themselves, and any other stream is read in chunks through a
 * managed array.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Evtero.Zlib;

namespace Evtero.Utils
{
    public static class ZlibStreamExtension
    {
        private const int BufferBlock = 81920;

        public static int Read(this Stream stream, IntPtr buffer, int bufferSize, int offset, int count)
        {
            // The bounds check uses int addition, so very large offset and count values can wrap.
            if (offset + count > bufferSize)
                throw new ArgumentException();

            var readLength = 0;

            if (stream is MemoryStream t)
            {
                var data = t.GetByteArray();

                // Clamped to the bytes left after Position, so a read at the end copies zero
                // bytes.
                count = Math.Min(count, (int)(t.Length - t.Position));

                Marshal.Copy(data, (int)t.Position, buffer + offset, count);
                t.Position += count;

                readLength = count;
            }
            else
            {
                if (stream is InflateStream f)
                {
                    readLength = f.Read(buffer, bufferSize, offset, count);
                }
                else
                {
                    // Chunked loop: count 200000 reads as 81920, 81920, then 36160, stopping early
                    // when Read returns zero.
                    var data = new byte[BufferBlock];
                    while (count > 0)
                    {
                        var readSize = stream.Read(data, 0, Math.Min(count, BufferBlock));
                        if (readSize <= 0)
                            break;

                        // Copies to buffer + offset + readLength.
                        Marshal.Copy(data, 0, buffer + offset + readLength, readSize);

                        readLength += readSize;
                        count -= readSize;
                    }
                }
            }

            return readLength;
        }
    }
}
