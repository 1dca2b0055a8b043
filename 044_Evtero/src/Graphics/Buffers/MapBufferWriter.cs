/*
 * Writes elements straight into a mapped device buffer, so a frame's data can either restart at
 * the beginning or be appended after what is already written. BeginWrite maps with WriteDiscard
 * and resets the count. ContinueWrite maps with WriteNoOverwrite and offers only the space after
 * the committed elements. EndWrite adds the written count and unmaps. The context-lost and
 * context-ready callbacks reset the mapped pointer and the count.
 */
using System;

namespace Evtero.Graphics.Buffers
{
    public class MapBufferWriter : GraphicsObject, IBufferWriter, IDisposable
    {
        private readonly IDeviceContext _context;
        private readonly BufferView _buffer;
        private readonly DataBuffer _dataBuffer;
        private readonly int _stride;
        private readonly int _capacity;

        private IntPtr _pointer;
        /// <summary>
        /// Elements committed since the last discard; ContinueWrite starts its chunk here and
        /// reduces the capacity by the same amount, so with capacity 1000 and 600 committed it
        /// offers 400 elements starting at element 600.
        /// </summary>
        private int _writedElements;

        public MapBufferWriter(IGraphicsDevice device, IDeviceContext context, BufferView buffer)
            : base(device)
        {
            _context = context;
            _buffer = buffer;
            _dataBuffer = buffer.DataBuffer;
            _stride = _buffer.Stride;
            _capacity = _buffer.ElementsCount;
        }

        public BufferChunk BeginWrite()
        {
            // When a mapping is already active, the pointer is reused and the count is left as it
            // is.
            if (_pointer == IntPtr.Zero)
            {
                _pointer = _context.Map(_dataBuffer, BufferMapMode.WriteDiscard);
                _writedElements = 0;
            }

            return new BufferChunk(_pointer, _stride, 0, _capacity); // BEG [ 0, CAP [
        }

        public BufferChunk ContinueWrite()
        {
            if (_pointer == IntPtr.Zero)
            {
                _pointer = _context.Map(_dataBuffer, BufferMapMode.WriteNoOverwrite);
            }

            return new BufferChunk(_pointer, _stride, _writedElements, _capacity - _writedElements); // BEG [ NEXT, CAP - NEXT [
        }

        public BufferView EndWrite(int writedElements)
        {
            // Without an active mapping, nothing is unmapped and writedElements is not added to
            // the count.
            if (_pointer != IntPtr.Zero)
            {
                _writedElements += writedElements;
                _context.UnMap(_dataBuffer);
                _pointer = IntPtr.Zero;
            }

            return _buffer;
        }

        protected override void OnContextLost()
        {
            // Only the pointer is dropped, without calling UnMap, so the next write maps afresh.
            _pointer = IntPtr.Zero;
        }

        protected override void OnContextReady()
        {
            // After the context is restored, appended data starts again from element 0.
            _writedElements = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _buffer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
