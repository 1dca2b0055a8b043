/*
 * Creates a GL index buffer of elementsCount times the byte width of indexSize and keeps the
 * matching DrawElementsType for indexed drawing.
 */
using Evtero.Graphics.Buffers;
using OpenTK.Graphics.ES20;
using BufferUsage = Evtero.Graphics.Buffers.BufferUsage;

namespace Evtero.Internal.OpenGL
{
    internal class OpenGlIndexBufferView : IndexBufferView
    {
        internal readonly DrawElementsType ElementsType;

        public OpenGlIndexBufferView(OpenGlGraphicsDevice device, int elementsCount, IndexSize indexSize, BufferUsage usage, nint data)
            : base(new OpenGlDataBuffer(device, elementsCount * (int)indexSize, BufferType.IndexBuffer, usage, data), elementsCount, indexSize)
        {
            ElementsType = OpenGlHelper.IndexSize2Gl(indexSize);
        }
    }
}
