/*
 * Wraps data in the gzip format at optimal compression and supplies the matching Content-Encoding:
 * gzip header; TestContext prefers it whenever Accept-Encoding mentions gzip.
 */
using System.Collections.Generic;
using HttpServer.HttpHeaders;

namespace HttpServer.Compression
{
    using System.IO;
    using System.IO.Compression;

    class GZipCompression : ICompression
    {
        public GZipCompression()
        {
            Headers = new Dictionary<string, string>
            {
                {HeaderKeys.ContentEncoding, HeaderValues.Gzip}
            };
        }

        public IReadOnlyDictionary<string, string> Headers { get; }

        public byte[] Compress(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                // Disposing the gzip stream writes its trailer into ms, so ToArray has to come
                // after this statement.
                using (GZipStream stream = new GZipStream(ms, CompressionLevel.Optimal))
                    stream.Write(data, 0, data.Length);

                return ms.ToArray();
            }
        }
    }
}
