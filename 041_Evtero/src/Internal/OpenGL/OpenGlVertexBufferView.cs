/*
 * Vertex buffer view that creates its own GL vertex data buffer of size elementsCount times stride
 * (4 elements of stride 20 give 80) and passes both counts to the base view.
 */
using Evtero.Graphics.Buffers;

namespace Evtero.Internal.OpenGL
{
    internal class OpenGlVertexBufferView : VertexBufferView
    {
        public OpenGlVertexBufferView(OpenGlGraphicsDevice device, int elementsCount, int stride, BufferUsage bufferUsage, System.IntPtr data)
            :base(new OpenGlDataBuffer(device, elementsCount * stride, BufferType.Vertex, bufferUsage, data), elementsCount, stride)
        {
        }
    }
}
