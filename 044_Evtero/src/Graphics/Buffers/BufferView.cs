/*
 * Pairs a data buffer with its element count and stride, and owns the buffer: disposing the view
 * also disposes its DataBuffer.
 */
namespace Evtero.Graphics.Buffers
{
    public abstract class BufferView : Disposable
    {
        public readonly DataBuffer DataBuffer;
        public readonly int ElementsCount;
        public readonly int Stride;

        protected BufferView(DataBuffer dataBuffer, int elementsCount, int stride)
        {
            DataBuffer = dataBuffer;
            ElementsCount = elementsCount;
            Stride = stride;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DataBuffer.Dispose();
            }
        }
    }
}
