/*
 * Describes a writable block as a base pointer, an element stride in bytes, and a start element
 * and capacity that both count elements.
 */
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Graphics.Buffers
{
    public struct BufferChunk
    {
        public readonly IntPtr Pointer;
        public readonly int Start;
        public readonly int Stride;
        public readonly int Capacity;

        public BufferChunk(IntPtr pointer, int stride, int start, int capacity)
        {
            Pointer = pointer;
            Stride = stride;
            Start = start;
            Capacity = capacity;
        }
    }
}
