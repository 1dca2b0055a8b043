/*
 * Passes the body through unchanged and adds no headers, the fallback when a request names neither
 * gzip nor deflate.
 */
using System.Collections.Generic;

namespace HttpServer.Compression
{
    using System.IO.Compression;

    class NoCompression : ICompression
    {
        public NoCompression()
        {
            Headers = new Dictionary<string, string>();
        }

        public IReadOnlyDictionary<string, string> Headers { get; }

        public byte[] Compress(byte[] data)
        {
            return data;
        }
    }
}
