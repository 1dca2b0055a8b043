/*
 * Random-access Bink decoder that decodes the requested frame index on demand through the native
 * Goto and DoFrame calls. The factory opens a handle over a BinkIoSystem and returns null when
 * opening fails, disposing the I/O system in that case.
 */
using System;

namespace Evtero.Video.Bink {
    public class BinkVideoDecoder : BinkVideoDecoderBase, IVideoDecoder {
        private int _currentFrameNumber;

        public static BinkVideoDecoder CreateVideoDecoder(System.IO.Stream stream, int bufferSize) {
            var options = new BINK_OPEN_OPTIONS {TotTracks = 0, TrackNums = IntPtr.Zero};

            var ioSystem = new BinkIoSystem(stream, bufferSize);
            var binkHandle = OpenBinkHandle(openOptions: options,
                                            binkFlags: NativeConstants.BINKSNDTRACK,
                                            ioSystem: ioSystem);

            if (binkHandle != IntPtr.Zero) {
                return new BinkVideoDecoder(binkHandle);
            }

            ioSystem.Dispose();

            return null;
        }

        private BinkVideoDecoder(IntPtr binkHandle)
            : base(binkHandle) {
        }

        public VideoDescription Description {
            get { return VideoDescription; }
        }

        public VideoFrameRaw DecodeFrame(int frameNumber) {
            // The unsigned cast also rejects negative indices, because -1 becomes a huge value.
            if ((uint)frameNumber >= Description.TotalFrames) {
                throw new ArgumentOutOfRangeException();
            }

            // The native side counts frames from 1, so the field holds index plus one; its initial
            // 0 never matches a valid request. For example, DecodeFrame(4) seeks to 5 and decodes,
            // and a second DecodeFrame(4) returns the cached frame with no native work.
            if (frameNumber + 1 != _currentFrameNumber) {
                _currentFrameNumber = frameNumber + 1;
                
                BinkNative.Instance.Goto(BinkHandle, (uint)_currentFrameNumber, 0);
                BinkNative.Instance.DoFrame(BinkHandle);

                UpdateCurrentFrame(frameNumber);
            }

            return GetCurrentFrame();
        }
    }
}
