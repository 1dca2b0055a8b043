/*
 * Compresses a message with raw deflate at the optimal level unless an optional policy rejects it,
 * in which case it returns false with a null result.
 */
namespace Nucleus.Transports.Compression
{
    using System.IO;
    using System.IO.Compression;

    public class DeflateMessageEncoder : IMessageEncoder
    {
        private readonly System.Func<byte[], bool> _compressionPolicy;

        public DeflateMessageEncoder(System.Func<byte[], bool> compressionPolicy = null)
        {
            _compressionPolicy = compressionPolicy;
        }

        public bool Encode(byte[] bytes, out byte[] result)
        {
            // With no policy, every message is compressed.
            if (_compressionPolicy != null && !_compressionPolicy(bytes))
            {
                result = null;
                return false;
            }

            using (MemoryStream output = new MemoryStream())
            {
                // The leaveOpen argument keeps output usable after the deflate stream is disposed,
                // and that disposal flushes the final compressed block that ToArray then reads.
                using (DeflateStream deflateStream = new DeflateStream(output, CompressionLevel.Optimal, true))
                {
                    deflateStream.Write(bytes, 0, bytes.Length);
                }
                result = output.ToArray();
            }

            return true;
        }
    }
}
