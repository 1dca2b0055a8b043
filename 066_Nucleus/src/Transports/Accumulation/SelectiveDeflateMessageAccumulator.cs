/*
 * Collects received message bytes in one of two accumulators, chosen on each call by a compressed
 * flag: a deflate accumulator or a plain memory-stream accumulator. A caller rents a pooled
 * buffer, fills it, and passes it to Accumulate. Accumulate hands the bytes on and returns the
 * buffer to the shared pool, even when accumulation throws. GetNextMessage, called with the same
 * flag, then yields the collected bytes.
 */
namespace Nucleus.Transports.Accumulation
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Buffers;

    public class SelectiveDeflateMessageAccumulator : ISelectiveDeflateMessageAccumulator
    {
        private readonly int _bufferSize;
        private readonly ArrayPool<byte> _pool = ArrayPool<byte>.Shared;
        private readonly IMessageAccumulator _deflateMessageAccumulator;
        private readonly IMessageAccumulator _uncompressedMessageAccumulator;

        /// <summary>
        /// The bufferSize value is only the minimum length asked of the pool, and
        /// deflateContextTakeover is passed straight to the deflate accumulator.
        /// </summary>
        public SelectiveDeflateMessageAccumulator(int bufferSize = 4096, bool deflateContextTakeover = true)
        {
            _bufferSize = bufferSize;
            _deflateMessageAccumulator = new DeflateMessageAccumulator(deflateContextTakeover);
            _uncompressedMessageAccumulator = new UncompressedMessageAccumulator();
        }

        public void Dispose()
        {
            _deflateMessageAccumulator.Dispose();
            _uncompressedMessageAccumulator.Dispose();
        }

        public ArraySegment<byte> RentBuffer()
        {
            // The pool may return an array longer than requested, and the segment covers the whole
            // array, so its Count can exceed bufferSize.
            return new ArraySegment<byte>(_pool.Rent(_bufferSize));
        }

        public void Accumulate(ArraySegment<byte> buffer, int receivedCount, bool compressed)
        {
            try
            {
                if (compressed)
                {
                    _deflateMessageAccumulator.Accumulate(buffer, receivedCount);
                }
                else
                {
                    _uncompressedMessageAccumulator.Accumulate(buffer, receivedCount);
                }
            }
            finally
            {
                // The array goes back to the pool here, so the caller must not touch the buffer
                // after Accumulate returns, and it must have come from RentBuffer.
                _pool.Return(buffer.Array);
            }
        }

        public byte[] GetNextMessage(bool compressed)
        {
            if (!compressed)
            {
                return _uncompressedMessageAccumulator.GetNextMessage();
            }

            return _deflateMessageAccumulator.GetNextMessage();
        }
    }

    internal class UncompressedMessageAccumulator : IMessageAccumulator, IDisposable
    {
        private MemoryStream _uncompressedStream;

        public UncompressedMessageAccumulator()
        {
            _uncompressedStream = new MemoryStream();
        }

        public void Dispose()
        {
            _uncompressedStream.Dispose();
        }

        public void Accumulate(ArraySegment<byte> buffer, int receivedCount)
        {
            // Writes receivedCount bytes starting at the segment's offset, ignoring the segment's
            // Count.
            _uncompressedStream.Write(buffer.Array, buffer.Offset, receivedCount);
        }

        public byte[] GetNextMessage()
        {
            // The bytes are copied out, and then the stream is replaced so the next message starts
            // empty; with nothing accumulated, the result is an empty array.
            var result = _uncompressedStream.ToArray();

            _uncompressedStream.Dispose();
            _uncompressedStream = new MemoryStream();
            return result;
        }
    }
}
