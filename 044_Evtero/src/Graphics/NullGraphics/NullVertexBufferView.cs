/*
 * A vertex buffer view backed by a NullDataBuffer of vertex count times stride bytes, e.g. 100
 * vertices of stride 20 give 2000.
 */
using Evtero.Graphics.Buffers;

namespace Evtero.Graphics.NullGraphics
{
    internal class NullVertexBufferView : VertexBufferView
    {
        public NullVertexBufferView(IGraphicsDevice device, int elementsCount, int stride,
            BufferUsage usage) :
                base(new NullDataBuffer(device, elementsCount * stride, BufferType.Vertex, usage), elementsCount, stride)
        {
        }
    }
}
