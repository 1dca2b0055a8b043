/*
 * Contract for feeding rented buffers in and pulling messages out, with a per-call compressed
 * flag.
 */
using System;

namespace Nucleus.Transports.Accumulation
{
    internal interface ISelectiveDeflateMessageAccumulator
    {
        ArraySegment<byte> RentBuffer();

        void Accumulate(ArraySegment<byte> buffer, int receivedCount, bool isCompressed);

        byte[] GetNextMessage(bool isCompressed);
    }
}
