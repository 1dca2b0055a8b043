/*
 * Index views take their stride from the IndexSize enum's numeric value, so that value gives the
 * bytes per index.
 */
namespace Evtero.Graphics.Buffers
{
    public abstract class IndexBufferView : BufferView
    {
        public readonly IndexSize IndexSize;

        protected IndexBufferView(DataBuffer dataBuffer, int elementsCount, IndexSize indexSize) : base(dataBuffer,
            elementsCount, (int) indexSize)
        {
            IndexSize = indexSize;
        }
    }
}
