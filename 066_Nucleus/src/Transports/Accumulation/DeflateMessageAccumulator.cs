/*
 * Collects the compressed bytes of one message frame by frame in a memory buffer, then inflates
 * them in one call once the message is complete. Accumulate is called for each received frame and
 * GetNextMessage once at the end of the message. The buffer is then replaced, while the single
 * inflater is kept across messages.
 */
using System;
using System.IO;
using Nucleus.Compression;

namespace Nucleus.Transports.Accumulation
{
    /// <summary>
    /// Gathers the frames of a compressed message and inflates the whole message.
    /// </summary>
    internal class DeflateMessageAccumulator : IMessageAccumulator
    {
        private readonly DeflateInflater _inflater;
        private MemoryStream _compressedStream = new MemoryStream();

        public DeflateMessageAccumulator(bool deflateContextTakeover)
        {
            _inflater = new DeflateInflater(deflateContextTakeover);
        }

        public void Accumulate(ArraySegment<byte> buffer, int receivedCount)
        {
            // Only the first receivedCount bytes from the segment's offset are copied.
            _compressedStream.Write(buffer.Array, buffer.Offset, receivedCount);
        }

        public byte[] GetNextMessage()
        {
            var compressed = _compressedStream.ToArray();
            _compressedStream.Dispose();
            _compressedStream = new MemoryStream();
            return _inflater.Inflate(compressed);
        }

        public void Dispose()
        {
            _compressedStream.Dispose();
            _inflater.Dispose();
        }
    }
}
