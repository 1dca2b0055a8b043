/*
 * Pools unmanaged memory in 31 buckets, one per rounded-up power-of-two size. Alloc rounds the
 * request up, then pops a freed block from that bucket or allocates a new one, and Free pushes the
 * block back onto its bucket. Each bucket's stack is locked on its own, so different sizes do not
 * contend. Dispose frees only the blocks sitting in the stacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Evtero.Utils
{
    public class BufferPool : Disposable
    {
        private readonly Stack<IntPtr>[] _buffers;
        private readonly ConcurrentPoolTracker<IntPtr> _tracker = new ConcurrentPoolTracker<IntPtr>();

        public BufferPool()
        {
            _buffers = new Stack<IntPtr>[31];
            for (int i = 0, n = _buffers.Length; i < n; i++)
            {
                _buffers[i] = new Stack<IntPtr>(5);
            }
        }

        public void Alloc(int capacity, out BufferHandle buffer)
        {
            Verify(capacity);
            var size = MathHelper.CeilToPowerOfTwo((uint)capacity);
            // The bucket is derived from size - 1, so every capacity that rounds to the same size
            // shares one stack.
            buffer.BucketIndex = MathHelper.BitsCount(size - 1);
            var stack = _buffers[buffer.BucketIndex];
            lock (stack)
            {
                buffer.Pointer = stack.Count > 0 ? stack.Pop() : Marshal.AllocHGlobal((int)size);
            }
        }

        public void Free(ref BufferHandle buffer)
        {
            var stack = _buffers[buffer.BucketIndex];
            lock (stack)
            {
                // Free relies on the handle's BucketIndex, so the block goes back to the stack it
                // came from. It stays allocated until Dispose.
                stack.Push(buffer.Pointer);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                for (int i = 0, n = _buffers.Length; i < n; i++)
                {
                    FreeStack(_buffers[i]);
                }
            }
        }

        private void FreeStack(Stack<IntPtr> stack)
        {
            while (stack.Count > 0)
            {
                Marshal.FreeHGlobal(stack.Pop());
            }
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are removed in other builds, and
        /// the capacity checks then do not run.
        /// </summary>
        [Conditional("DEBUG")]
        private void Verify(int capacity)
        {
            if (capacity <= 0)
                throw new ArgumentException("capacity must be greater than zero");
            if (capacity > 1024 * 1024 * 1024)
                throw new ArgumentException("capacity must be less than 1 GB");
        }
    }
}
