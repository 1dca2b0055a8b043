/*
 * Hands out BufferChunks to write; EndWrite takes the written element count and returns a
 * BufferView.
 */
using System;

namespace Evtero.Graphics.Buffers
{
    public interface IBufferWriter : IDisposable
    {
        BufferChunk BeginWrite();

        BufferChunk ContinueWrite();

        BufferView EndWrite(int writedElements);
    }
}
