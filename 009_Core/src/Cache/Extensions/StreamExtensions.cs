/*
 * Copies a stream's remaining data into a new MemoryStream, sized up front from a caller-supplied
 * length, and rewinds it so the copy reads from its start; the async and sync methods take the
 * same steps.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Core.Cache.Extensions
{
    /// <summary>
    /// 流扩展
    /// </summary>
    internal static class StreamExtensions
    {
        /// <summary>
        /// 默认使用80KB的复制缓冲区
        /// </summary>
        private const int DefaultCopyBufferSize = 81920;

        /// <summary>
        /// 复制到内存流
        /// </summary>
        /// <param name="streamLength">流长度 </param>
        public static async Task<Stream> CopyToMemoryStreamAsync(this Stream stream, long streamLength)
        {
            // The length only presets capacity; the MemoryStream still grows if the source yields
            // more bytes.
            var memoryStream = new MemoryStream((int)streamLength);
            // The buffer is the length capped at 81920 and kept at least 1, since the copy rejects
            // a zero size; length 0 gives 1, and 200000 gives 81920.
            var bufferSize = Math.Max(Math.Min(streamLength, DefaultCopyBufferSize), 1);
            await stream.CopyToAsync(memoryStream, (int)bufferSize);
            // The copy leaves the position at the end, so rewinding lets callers read the data at
            // once.
            memoryStream.Seek(0, SeekOrigin.Begin);
            return memoryStream;
        }

        /// <summary>
        /// 复制到内存流
        /// </summary>
        /// <param name="streamLength">流长度 </param>
        public static Stream CopyToMemoryStream(this Stream stream, long streamLength)
        {
            var memoryStream = new MemoryStream((int)streamLength);
            var bufferSize = Math.Max(Math.Min(streamLength, DefaultCopyBufferSize), 1);
            stream.CopyTo(memoryStream, (int)bufferSize);
            memoryStream.Seek(0, SeekOrigin.Begin);
            return memoryStream;
        }
    }
}
