/*
 * Collects elements in one unmanaged staging block sized for the largest buffer, then copies them
 * into the smallest of three device buffers that can hold them. BeginWrite and ContinueWrite both
 * hand out the whole block from element 0, so each write replaces the previous one. EndWrite picks
 * the buffer from the written count and copies only that many elements.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Graphics.Buffers
{
    public class SmartCopyBufferWriter : Disposable, IBufferWriter, IDisposable
    {
        private readonly IDeviceContext _context;

        /// <summary>
        /// Slot 2 stays empty, because EndWrite's flag could only be 2 for a count above the middle
        /// capacity but not above the minimum one.
        /// </summary>
        private readonly BufferView[] _buffers; // 0 - сваливаем в буфер 64, 1 - сваливаем в буфер 256, 3 - сваливаем в буфер 1024
        private readonly int _stride;

        private readonly int _minCapacity;
        private readonly int _middleCapacity;
        private readonly int _maxCapacity;

        private readonly IntPtr _pointer;

        public SmartCopyBufferWriter(IDeviceContext context, BufferView minBuffer,
            BufferView middleBuffer, BufferView maxBuffer)
        {
            _context = context;

            _buffers = new BufferView[4];
            _buffers[0] = minBuffer;
            _buffers[1] = middleBuffer;
            _buffers[3] = maxBuffer;
            // A single stride, taken from the largest buffer, is used to size the staging block
            // and to copy into all three buffers.
            _stride = _buffers[3].Stride;

            _minCapacity = minBuffer.ElementsCount;
            _middleCapacity = middleBuffer.ElementsCount;
            _maxCapacity = maxBuffer.ElementsCount;
            _pointer = Marshal.AllocHGlobal(_stride * _maxCapacity);
        }

        public BufferChunk BeginWrite()
        {
            return new BufferChunk(_pointer, _stride, 0, _maxCapacity); // BEG [ 0, CAP [
        }

        public BufferChunk ContinueWrite()
        {
            return new BufferChunk(_pointer, _stride, 0, _maxCapacity); // BEG [ 0, CAP [
        }

        /// <summary>
        /// The shifts turn negative differences into bits: bit 0 is set when the count exceeds the
        /// minimum capacity, and bit 1 when it exceeds the middle one. With capacities 64, 256 and
        /// 1024, 50 elements give 0, 100 give 1, and 300 give 1 | 2 = 3.
        /// </summary>
        public BufferView EndWrite(int writedElements)
        {
            // Проверка диапазонов:
            // <================> min
            //                         <=======> middle
            //                                         <=====> max
            int bufferFlag = (_minCapacity - writedElements >> 31 & 1) |
                             (_middleCapacity - writedElements >> 30 & 2);
            BufferView buffer = _buffers[bufferFlag];

            // An empty write copies nothing but still returns the minimum buffer.
            if (writedElements != 0)
            {
                _context.SetData(buffer.DataBuffer, writedElements * _stride, _pointer);
            }

            return buffer;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _buffers[0].Dispose();
                _buffers[1].Dispose();
                _buffers[3].Dispose();
            }
            // The staging block is freed whether or not disposing is true.
            Marshal.FreeHGlobal(_pointer);
        }
    }
}
