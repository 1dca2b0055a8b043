/*
 * Marks a BufferView as holding vertex data and adds nothing beyond passing the data buffer,
 * element count and stride to BufferView.
 */
namespace Evtero.Graphics.Buffers
{
    public abstract class VertexBufferView : BufferView
    {
        protected VertexBufferView(DataBuffer dataBuffer, int elementsCount, int stride)
            : base(dataBuffer, elementsCount, stride)
        {
        }
    }
}
