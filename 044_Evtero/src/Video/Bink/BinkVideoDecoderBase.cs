/*
 * Shared base for Bink decoders: it opens native handles with the flags both decoders need and
 * tracks which native frame-buffer slot holds the latest decoded frame. Subclasses call
 * UpdateCurrentFrame after a native decode and GetCurrentFrame to read the result. Dispose closes
 * the native handle.
 */
using Evtero.Utils;
using System;

namespace Evtero.Video.Bink {
    public partial class BinkVideoDecoderBase : Disposable {
        protected readonly IntPtr BinkHandle;
        protected readonly VideoDescriptionYuv VideoDescription;

        private readonly VideoFrameYuvRaw[] _frames;
        private readonly unsafe BINKFRAMEBUFFERS* _frameBuffers;
        private int _texturesIndex;

        /// <summary>
        /// Reads the first three bytes and compares them with the two accepted signatures; a stream
        /// shorter than that leaves zeros and yields false. The stream position stays advanced.
        /// </summary>
        public static bool IsCompatible(System.IO.Stream ms) {
            var buffer = new byte[3];
            ms.Read(buffer, 0, 3);

            return (buffer[0] == 'B' && buffer[1] == 'I' && buffer[2] == 'K') ||
                (buffer[0] == 'K' && buffer[1] == 'B' && buffer[2] == '2');
        }

        internal static unsafe IntPtr OpenBinkHandle(BINK_OPEN_OPTIONS openOptions, uint binkFlags,
                                                           BinkIoSystem ioSystem) {
            // Every handle gets these flags on top of the caller's. The options struct is a
            // by-value copy, so its address stays valid for the Open call.
            binkFlags |= NativeConstants.BINKALPHA;
            // 1 byte IO bufer size for accurate file reading. BinkIoSystem handles all read stuff.
            openOptions.IOBufferSize = 1;
            binkFlags |= NativeConstants.BINKIOSIZE;
            binkFlags |= NativeConstants.BINKIOPROCESSOR;

            binkFlags |= NativeConstants.BINKNOTHREADEDIO;
            var binkHandle = BinkNative.Instance.Open(ioSystem, &openOptions, binkFlags);
            if (binkHandle == IntPtr.Zero) {
                Dev.Log.Error("Failed to create bink video decoder {0}", System.Runtime.InteropServices.Marshal.PtrToStringAnsi(BinkNative.Instance.GetError()));
            }

            return binkHandle;
        }

        /// <summary>
        /// Example: with 2 frames, 64x64 Y/A buffers and 32x32 chroma buffers, this gives 2*2*4096
        /// + 2*2*1024/4 = 17408.
        /// </summary>
        private unsafe int CalculateFrameBufferSize() {
            return (int)(
                2 * _frameBuffers->TotalFrames * _frameBuffers->YABufferHeight * _frameBuffers->YABufferWidth +
                2 * _frameBuffers->TotalFrames * _frameBuffers->cRcBBufferHeight * _frameBuffers->cRcBBufferWidth / 4);
        }

        private static unsafe void SetFrameData(BINKFRAMEPLANESET* fp, VideoFrameYuvRaw fr) {
            fr.FrameBuffer = fp->YPlane.Buffer;
            fr.UBuffer = fp->cRPlane.Buffer;
            fr.VBuffer = fp->cBPlane.Buffer;
            fr.ABuffer = fp->APlane.Buffer;
        }

        /// <summary>
        /// The native frame-buffer index chooses which entry of _frames becomes current, and that
        /// entry receives the caller's frame number.
        /// </summary>
        protected unsafe void UpdateCurrentFrame(int frameNumber) {
            _texturesIndex = (int)_frameBuffers->FrameNum;
            _frames[_texturesIndex].FrameNumber = frameNumber;
        }

        /// <summary>
        /// Returns the same stored object for a given slot, so a later decode into that slot
        /// changes what earlier callers hold.
        /// </summary>
        protected VideoFrameYuvRaw GetCurrentFrame() {
            return _frames[_texturesIndex];
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                BinkNative.Instance.Close(BinkHandle);
            }
        }
    }
}
