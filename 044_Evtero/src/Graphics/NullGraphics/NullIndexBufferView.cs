/*
 * An index buffer view backed by a NullDataBuffer whose byte size is the index count multiplied by
 * the numeric value of indexSize.
 */
using Evtero.Graphics.Buffers;

namespace Evtero.Graphics.NullGraphics
{
    public class NullIndexBufferView : IndexBufferView
    {
        public NullIndexBufferView(IGraphicsDevice device, int elementsCount, IndexSize indexSize, BufferUsage usage)
            : base(new NullDataBuffer(device, elementsCount * (int)indexSize, BufferType.Index, usage), elementsCount,
                indexSize)
        {
        }
    }
}
