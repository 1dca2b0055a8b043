/*
 * Produces a raw deflate body and advertises it with a Content-Encoding: deflate header;
 * TestContext picks it when a request's Accept-Encoding mentions deflate but not gzip.
 */
using System.Collections.Generic;
using HttpServer.HttpHeaders;

namespace HttpServer.Compression
{
    using System.IO;
    using HttpServer.HttpHeaders;
    using System.IO.Compression;

    class DeflateCompression : ICompression
    {
        public DeflateCompression()
        {
            Headers = new Dictionary<string, string>
            {
                {HeaderKeys.ContentEncoding, HeaderValues.Deflate}
            };
        }

        public IReadOnlyDictionary<string, string> Headers { get; }

        public byte[] Compress(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                // The deflate stream must be disposed before ToArray so its final block reaches
                // ms; ToArray still works on the then-closed MemoryStream.
                using (DeflateStream stream = new DeflateStream(ms, CompressionLevel.Optimal))
                    stream.Write(data, 0, data.Length);

                return ms.ToArray();
            }
        }
    }
}
