/*
 * Hands out consecutive element slots from a BufferChunk after rounding the chunk's start up to a
 * power-of-two element alignment. SetBufferChunk must run before any Alloc, and it resets the
 * allocated count, so each chunk starts empty. Alloc only advances the count and returns a
 * pointer, so callers check CheckCapacity first.
 */
using System;
using Evtero.Utils;

namespace Evtero.Graphics.Buffers
{
    public unsafe class BufferAllocator
    {
        private readonly int _alignment;
        private byte* _pointer;
        private int _stride;
        private int _start;
        private int _capacity;
        private int _allocatedElements;
        private int _alignElements;

        public BufferAllocator(ushort alignment)
        {
            if (!MathHelper.IsPowerOfTwo(alignment))
            {
                throw new ArgumentException();
            }

            // Stored as a mask (alignment minus one), which SetBufferChunk uses to round the start
            // up.
            _alignment = alignment - 1;
        }

        public void SetBufferChunk(BufferChunk bufferChunk)
        {
            _stride = bufferChunk.Stride;
            // Addition binds tighter than &, so this rounds Start up to a multiple of the
            // alignment: with alignment 4 (mask 3) and Start 5, (5 + 3) & ~3 gives 8, so 3 padding
            // elements are skipped and capacity shrinks by 3.
            _start = bufferChunk.Start + _alignment & ~_alignment;
            _alignElements = _start - bufferChunk.Start;
            _capacity = bufferChunk.Capacity - _alignElements;
            // Start and Capacity count elements, so the byte offset of the aligned start is stride
            // times _start from the chunk's base pointer.
            _pointer = (byte*) bufferChunk.Pointer + _stride * _start;
            _allocatedElements = 0;
        }

        public int AllocatedElements => _allocatedElements;

        /// <summary>
        /// Counts from the chunk's original Start: in the example above, 3 padding elements plus 2
        /// allocated gives 5.
        /// </summary>
        public int ElementsToWrite => _alignElements + _allocatedElements;

        public int StartElement => _start;

        public bool CheckCapacity(int elementsCount)
        {
            return _allocatedElements + elementsCount <= _capacity;
        }

        public IntPtr Alloc(int elementsCount)
        {
            int offset = _allocatedElements * _stride;
            _allocatedElements += elementsCount;
            return new IntPtr(_pointer + offset);
        }
    }
}
