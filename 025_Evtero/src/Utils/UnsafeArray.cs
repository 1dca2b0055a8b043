/*
 * Views a block of unmanaged memory as elements of a struct type without owning or freeing that
 * memory. Each indexer returns a reference into the block at a byte offset of index times element
 * size, so writes go straight to the memory: with T as int, index 3 addresses bytes 12 to 15.
 * ToShortArray copies the elements of an int view into a new managed ushort array.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System;

namespace Evtero.Utils
{
    public unsafe class UnsafeArray<T>
        where T : struct
    {
        public readonly int Length;
        private readonly byte* _pointer;

        /// <summary>
        /// An empty array, the shared default of the resources' index arrays.
        /// </summary>
        public UnsafeArray() {}

        public UnsafeArray(UnsafeArrayDescription description) : this((void*) description.Pointer, description.ElementsCount) {}

        /// <summary>
        /// Length counts elements, not bytes.
        /// </summary>
        public UnsafeArray(void* pointer, int count)
        {
            _pointer = (byte*) pointer;
            Length = count;
        }

        [Conditional("DEBUG")]
        void VerifyStride(int i)
        {
            if (i > 0 && i != Unsafe.SizeOf<T>())
            {
                throw new ArgumentException("Invalid element size");
            }
        }

        [Conditional("DEBUG")]
        void VerifyRange(uint i)
        {
            if (i >= Length)
            {
                throw new IndexOutOfRangeException("index " + i + " out of range");
            }
        }

        public ref T this[int i]
        {
            get
            {
                return ref Unsafe.AsRef<T>(_pointer + i*Unsafe.SizeOf<T>());
            }
        }

        public ref T this[uint i]
        {
            get
            {
                return ref Unsafe.AsRef<T>(_pointer + (int)i * Unsafe.SizeOf<T>());
            }
        }
    }

    public static class UnsafeIntArrayExt
    {
        public static ushort[] ToShortArray(this UnsafeArray<int> array)
        {
            var result = new ushort[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                // In an unchecked context the cast keeps only the low 16 bits, so 65537 becomes 1.
                result[i] = (ushort)array[i];
            }
            return result;
        }
    }
}
