/*
 * Abstract gateway to the native Bink decoder. Decoders and the shared decoder thread make every
 * native call through the static Instance, so a concrete implementation must be assigned to it
 * before any decoder is opened. Handles are raw pointers that Open returns and Close frees, and
 * thread indices name native async decode threads.
 */
using System;

namespace Evtero.Video.Bink {
    public abstract class BinkNative {
        internal static BinkNative Instance;

        public abstract unsafe IntPtr Open(BinkIoSystem ioSystem, BINK_OPEN_OPTIONS* options, uint flags);

        public abstract void Close(IntPtr bnk);

        public abstract IntPtr GetError();

        public abstract int StartAsyncThread(int threadIndex, IntPtr threadParameter);

        public abstract int RequestStopAsyncThread(int threadIndex);

        public abstract int WaitStopAsyncThread(int threadIndex);

        public abstract int DoFrame(IntPtr bnk);

        public abstract void Goto(IntPtr bnk, uint frame, int flags);

        public abstract int DoFrameAsync(IntPtr bnk, int threadIndex, int otherThreadIndex);

        public abstract int DoFrameAsyncWait(IntPtr bnk, int timeout);

        public abstract int Pause(IntPtr bnk, int pause);

        public abstract int SetVolume(IntPtr bnk, uint trackId, int volume);

        public abstract int Wait(IntPtr bnk);

        public abstract void NextFrame(IntPtr bnk);

        public abstract int ShouldSkip(IntPtr bnk);
    }
}
