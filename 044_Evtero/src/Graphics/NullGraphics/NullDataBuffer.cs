/*
 * A data buffer whose context-lost and context-ready hooks do nothing, so it holds only what its
 * base constructor records.
 */
using Evtero.Graphics.Buffers;

namespace Evtero.Graphics.NullGraphics
{
    public class NullDataBuffer : DataBuffer
    {
        public NullDataBuffer(IGraphicsDevice device, int size, BufferType bufferType, BufferUsage bufferUsage) : base(
            device, size, bufferType, bufferUsage)
        {
        }

        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
        }
    }
}
