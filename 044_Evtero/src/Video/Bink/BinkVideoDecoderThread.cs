/*
 * Reference-counts one native async decode thread shared by several decoders. The first Retain
 * starts the thread. The Release that brings the count back to zero asks it to stop and blocks
 * until it has stopped.
 */
using System;
using System.Threading;

namespace Evtero.Video.Bink {
    /// <summary>
    /// Simple synchronization of one async thread, shared by several <see cref="BinkAudioSyncedVideoDecoder"/> instances.
    /// </summary>
    public class BinkVideoDecoderThread {
        private int _useCount;

        public readonly int ThreadIndex;

        public readonly IntPtr AsyncParameter;

        public BinkVideoDecoderThread(int threadIndex, IntPtr asyncParameter) {
            ThreadIndex = threadIndex;
            AsyncParameter = asyncParameter;
            _useCount = 0;
        }

        public void Retain() {
            if (Interlocked.Increment(ref _useCount) == 1) {
                BinkNative.Instance.StartAsyncThread(ThreadIndex, AsyncParameter);
            }
        }

        public void Release() {
            int useCount = Interlocked.Decrement(ref _useCount);
            // Throws when released more times than retained.
            if (useCount < 0) {
                throw new InvalidOperationException();
            }

            if (useCount == 0) {
                BinkNative.Instance.RequestStopAsyncThread(ThreadIndex);
                BinkNative.Instance.WaitStopAsyncThread(ThreadIndex);
            }
        }
    }
}
