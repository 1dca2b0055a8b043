/*
 * Binds the Bink video library on Android and routes its file reading through a managed
 * BinkIoSystem. Open installs BinkFileOpen as the user open callback and passes the io system's
 * handle as the key. Bink then calls BinkFileOpen, which fills the BINKIO callback table and
 * stores that key in iodata. Later header and frame reads reach the static callbacks, which turn
 * iodata back into the BinkIoSystem and forward to it, and Bink's close disposes it. The remaining
 * overrides pass straight through to the native exports.
 */
using System;
using System.Runtime.InteropServices;
using Evtero.Video.Bink;
using Evtero.Utils;

namespace Evtero.Internal.NativeBindings.Bink
{
    public class BinkNativeImpl : BinkNative
    {
        private const string BinkLibrary = "BinkAndroid";
        
        [DllImport(BinkLibrary)]
        public static extern int BinkSetSoundSystem2(BINKAUDIOOPEN2 openFunc, IntPtr param1, IntPtr param2);
        [DllImport(BinkLibrary)]
        public static extern IntPtr BinkOpenSLES(IntPtr param1, IntPtr param2);
        [DllImport(BinkLibrary)]
        public static extern IntPtr BinkGetError();
        [DllImport(BinkLibrary)]
        public static unsafe extern IntPtr BinkOpenWithOptions(IntPtr key, BINK_OPEN_OPTIONS* options, uint flags);
        [DllImport(BinkLibrary)]
        public static extern int BinkDoFrame(IntPtr bnk);
        [DllImport(BinkLibrary)]
        public static extern void BinkNextFrame(IntPtr bnk);
        [DllImport(BinkLibrary)]
        public static extern int BinkWait(IntPtr bnk);
        [DllImport(BinkLibrary)]
        public static extern void BinkClose(IntPtr bnk);
        [DllImport(BinkLibrary)]
        public static extern int BinkPause(IntPtr bnk, int pause);
        [DllImport(BinkLibrary)]
        public static extern void BinkGoto(IntPtr bnk, uint frame, int flags);
        [DllImport(BinkLibrary)]
        public static extern int BinkStartAsyncThread(int threadIndex, IntPtr threadParameter);
        [DllImport(BinkLibrary)]
        public static extern int BinkRequestStopAsyncThread(int threadIndex);
        [DllImport(BinkLibrary)]
        public static extern int BinkWaitStopAsyncThread(int threadIndex);
        [DllImport(BinkLibrary)]
        public static extern int BinkDoFrameAsync(IntPtr bnk, int yThreadIndex, int otherThreadIndex);
        [DllImport(BinkLibrary)]
        public static extern int BinkDoFrameAsyncWait(IntPtr bnk, int timeout);
        [DllImport(BinkLibrary)]
        public static extern int BinkShouldSkip(IntPtr bnk);
        [DllImport(BinkLibrary)]
        public static extern int BinkSetVolume(IntPtr bnk, uint trackId, int volume);
        
        /// <summary>
        /// Overwrites any UserOpen the caller set, so every Bink opened here reads through the
        /// managed callbacks. options must point to writable memory for the whole call. The io
        /// system's handle is the key that Bink later hands back to BinkFileOpen.
        /// </summary>
        public override unsafe IntPtr Open(BinkIoSystem ioSystem, BINK_OPEN_OPTIONS* options, uint flags)
        {
            options->UserOpen = OpenFileDelegate.Pointer;
            return BinkOpenWithOptions(ioSystem.Handle, options, flags);
        }

        public override void Close(IntPtr bnk)
        {
            BinkClose(bnk);
        }

        public override IntPtr GetError()
        {
            return BinkGetError();
        }

        public override int StartAsyncThread(int threadIndex, IntPtr threadParameter)
        {
            return BinkStartAsyncThread(threadIndex, threadParameter);
        }

        public override int RequestStopAsyncThread(int threadIndex)
        {
            return BinkRequestStopAsyncThread(threadIndex);
        }

        public override int WaitStopAsyncThread(int threadIndex)
        {
            return BinkWaitStopAsyncThread(threadIndex);
        }

        public override int DoFrame(IntPtr bnk)
        {
            return BinkDoFrame(bnk);
        }

        public override void Goto(IntPtr bnk, uint frame, int flags)
        {
            BinkGoto(bnk, frame, flags);
        }

        public override int DoFrameAsync(IntPtr bnk, int threadIndex, int otherThreadIndex)
        {
            return BinkDoFrameAsync(bnk, threadIndex, otherThreadIndex);
        }

        public override int DoFrameAsyncWait(IntPtr bnk, int timeout)
        {
            return BinkDoFrameAsyncWait(bnk, timeout);
        }

        public override int Pause(IntPtr bnk, int pause)
        {
            return BinkPause(bnk, pause);
        }

        public override int SetVolume(IntPtr bnk, uint trackId, int volume)
        {
            return BinkSetVolume(bnk, trackId, volume);
        }

        public override int Wait(IntPtr bnk)
        {
            return BinkWait(bnk);
        }

        public override void NextFrame(IntPtr bnk)
        {
            BinkNextFrame(bnk);
        }

        public override int ShouldSkip(IntPtr bnk)
        {
            return BinkShouldSkip(bnk);
        }
        
        /// <summary>
        /// Managed signatures of the Bink callbacks. Each BINKIO entry point receives the BINKIO by
        /// reference, so writes to it land in Bink's own struct.
        /// </summary>
        public delegate IntPtr BINKAUDIOOPEN2(IntPtr param1, IntPtr param2);
        public delegate int BINKIOBGCONTROL(ref BINKIO Bnkio, uint Control);
        public delegate void BINKIOCLOSE(ref BINKIO Bnkio);
        public delegate ulong BINKIOGETBUFFERSIZE(ref BINKIO Bnkio, ulong Size);
        public delegate ulong BINKIOIDLE(ref BINKIO Bnkio);
        public delegate int BINKIOOPEN(ref BINKIO Bnkio, IntPtr key, uint flags);
        public delegate ulong BINKIOREADFRAME(ref BINKIO Bnkio, uint Framenum, long origofs, IntPtr dest, ulong size);
        public delegate ulong BINKIOREADHEADER(ref BINKIO Bnkio, long Offset, IntPtr Dest, ulong Size);
        public delegate void BINKIOSETINFO(ref BINKIO Bnkio, IntPtr Buf, ulong Size, ulong FileSize, uint simulate);
        
        /// <summary>
        /// Each callback is wrapped once in a static field, so the function pointers written into
        /// BINK_OPEN_OPTIONS and BINKIO are shared by every open stream and stay referenced by the
        /// class.
        /// </summary>
        static readonly DelegatePointer<BINKIOOPEN> OpenFileDelegate = (BINKIOOPEN)BinkFileOpen;
        static readonly DelegatePointer<BINKIOREADHEADER> ReadHeaderDelegate = (BINKIOREADHEADER)BinkFileReadHeader;
        static readonly DelegatePointer<BINKIOREADFRAME> ReadFrameDelegate = (BINKIOREADFRAME)BinkFileReadFrame;
        static readonly DelegatePointer<BINKIOGETBUFFERSIZE> GetBufferSizeDelegate = (BINKIOGETBUFFERSIZE)BinkFileGetBufferSize;
        static readonly DelegatePointer<BINKIOSETINFO> SetInfoDelegate = (BINKIOSETINFO)BinkFileSetInfo;
        static readonly DelegatePointer<BINKIOIDLE> IdleDelegate = (BINKIOIDLE)BinkFileIdle;
        static readonly DelegatePointer<BINKIOCLOSE> CloseDelegate = (BINKIOCLOSE)BinkFileClose;
        static readonly DelegatePointer<BINKIOBGCONTROL> BgControlDelegate = (BINKIOBGCONTROL)BinkFileBgControl;
        
        /// <summary>
        /// Runs inside BinkOpenWithOptions. It wires the remaining callbacks into Bink's BINKIO and
        /// keeps the key, which is the io system handle, in iodata so later callbacks can find the
        /// managed object. It returns 1 as the open result without touching the stream.
        /// </summary>
        static int BinkFileOpen(ref BINKIO bnkio, IntPtr key, uint flags)
        {
            bnkio.ReadHeader = ReadHeaderDelegate.Pointer;
            bnkio.ReadFrame = ReadFrameDelegate.Pointer;
            bnkio.GetBufferSize = GetBufferSizeDelegate.Pointer;
            bnkio.SetInfo = SetInfoDelegate.Pointer;
            bnkio.Idle = IdleDelegate.Pointer;
            bnkio.Close = CloseDelegate.Pointer;
            bnkio.BGControl = BgControlDelegate.Pointer;
            bnkio.iodata = key;
            return 1;
        }

        /// <summary>
        /// Resolves the BinkIoSystem from iodata on every call and returns whatever byte count its
        /// ReadHeader gives.
        /// </summary>
        static ulong BinkFileReadHeader(ref BINKIO bnkio, long offset, IntPtr dest, ulong size)
        {
            return NativeObject.Cast<BinkIoSystem>(bnkio.iodata).ReadHeader(offset, dest, size);
        }
		
        /// <summary>
        /// Uses the same iodata lookup as the header read; framenum and origofs pass through
        /// unchanged.
        /// </summary>
        static ulong BinkFileReadFrame(ref BINKIO bnkio, uint framenum, long origofs, IntPtr dest, ulong size)
        {
            return NativeObject.Cast<BinkIoSystem>(bnkio.iodata).ReadFrame(framenum, origofs, dest, size);
        }
		
        /// <summary>
        /// Grants exactly the buffer size Bink asks for; a request for 65536 bytes yields 65536.
        /// </summary>
        static ulong BinkFileGetBufferSize(ref BINKIO bnkio, ulong size)
        {
            return size;
        }
		
        /// <summary>
        /// Bink's report of its buffer and file size is ignored, and nothing is stored.
        /// </summary>
        static void BinkFileSetInfo(ref BINKIO bnkio, IntPtr buf, ulong size, ulong fileSize, uint simulate)
        {
        }
		
        /// <summary>
        /// Returns 0 from every idle call, and no reading happens here.
        /// </summary>
        static ulong BinkFileIdle(ref BINKIO bnkio)
        {
            return 0;
        }
		
        /// <summary>
        /// Bink's close is where the io system is disposed. Once Open succeeds, the BinkIoSystem is
        /// tied to Bink's stream and is disposed by BinkClose.
        /// </summary>
        static void BinkFileClose(ref BINKIO bnkio)
        {
            NativeObject.Cast<BinkIoSystem>(bnkio.iodata).Dispose();
        }
		
        /// <summary>
        /// Answers 0 to every background control request.
        /// </summary>
        static int BinkFileBgControl(ref BINKIO bnkio, uint control)
        {
            return 0;
        }
    }
}
