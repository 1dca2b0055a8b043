/*
 * Stages writes to a buffer view in unmanaged memory sized for the whole view, then uploads them
 * to the view's data buffer in one SetData call on EndWrite. Callers take a chunk from BeginWrite
 * or ContinueWrite, write elements into it, and pass the number written to EndWrite, which returns
 * the view.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Graphics.Buffers
{
    public class CopyBufferWriter : Disposable, IBufferWriter
    {
        private readonly IDeviceContext _context;
        private readonly BufferView _bufferView;
        private readonly DataBuffer _dataBuffer;
        private readonly int _stride;
        private readonly int _capacity;
        private readonly IntPtr _pointer;

        public CopyBufferWriter(IDeviceContext context, BufferView bufferView)
        {
            _context = context;
            _bufferView = bufferView;
            _dataBuffer = bufferView.DataBuffer;
            _stride = _bufferView.Stride;
            _capacity = _bufferView.ElementsCount;
            // The staging block holds stride times ElementsCount bytes, one slot for every element
            // of the view.
            _pointer = Marshal.AllocHGlobal(_stride * _capacity);
        }

        public BufferChunk BeginWrite()
        {
            return new BufferChunk(_pointer, _stride, 0, _capacity);
        }

        /// <summary>
        /// Returns the same whole chunk as BeginWrite, so writes after it start again at element 0
        /// of the staging block.
        /// </summary>
        public BufferChunk ContinueWrite()
        {
            return new BufferChunk(_pointer, _stride, 0, _capacity);
        }

        public BufferView EndWrite(int writedElements)
        {
            if (writedElements != 0)
            {
                // The byte count is elements times stride; with zero elements no upload is issued.
                _context.SetData(_dataBuffer, writedElements * _stride, _pointer);
            }

            return _bufferView;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _bufferView.Dispose();
            }

            // The unmanaged block is freed on both paths, while the view, and through it the data
            // buffer, is disposed only when disposing is true.
            Marshal.FreeHGlobal(_pointer);
        }
    }
}
