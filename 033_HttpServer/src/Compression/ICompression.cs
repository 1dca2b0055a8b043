/*
 * Pairs a body transform with the response headers that announce it.
 */
using System.Collections.Generic;

namespace HttpServer.Compression
{
    interface ICompression
    {
        IReadOnlyDictionary<string, string> Headers { get; }

        byte[] Compress(byte[] data);
    }
}
