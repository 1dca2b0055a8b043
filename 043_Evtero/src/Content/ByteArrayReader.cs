/*
 * Reads the whole resource stream into a byte array of Stream.Length bytes; the async form runs
 * the same read on the thread pool.
 */
using Evtero.Utils;
using System;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class ByteArrayReader : IContentTypeReader<byte[]>
    {
        public byte[] ReadType(TypeReaderContext context, object instance)
        {
            // Length is cast to int, so a stream longer than int.MaxValue bytes does not fit this
            // path.
            return context.Stream.ToByteArray((int)context.Stream.Length);
        }

        public Task<byte[]> ReadTypeAsync(TypeReaderContext context, object instance)
        {
            return Task.Run(() => ReadType(context, instance));
        }

        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }

        public async Task<object> ReadObjectAsync(TypeReaderContext context, object instance)
        {
            return await ReadTypeAsync(context, instance);
        }
    }
}
