/*
 * Base for device buffers whose size, type and usage are fixed at construction; Size is used as a
 * byte count when the whole buffer is mapped and uploaded.
 */
namespace Evtero.Graphics.Buffers
{
    public abstract class DataBuffer : GraphicsObject
    {
        public readonly BufferType BufferType;
        public readonly BufferUsage BufferUsage;
        public readonly int Size;

        protected DataBuffer(IGraphicsDevice device, int size, BufferType bufferType,
            BufferUsage bufferUsage) : base(device)
        {
            Size = size;
            BufferType = bufferType;
            BufferUsage = bufferUsage;
        }
    }
}
