/*
 * Contract for feeding received buffer segments in and taking completed messages out.
 */
using System;

namespace Nucleus.Transports.Accumulation
{
    interface IMessageAccumulator : IDisposable
    {
        void Accumulate(ArraySegment<byte> buffer, int receivedCount);
        byte[] GetNextMessage();
    }
}
