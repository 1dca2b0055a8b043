using Evtero.Audio;
using System;

namespace Evtero.Video.Bink {
    public class BinkAudioSyncedVideoDecoder : BinkVideoDecoderBase, IAudioSyncedVideoDecoder {
        private readonly BinkVideoDecoderThread _thread;
        private readonly SubmixVoice _voice;
        private readonly MasteringVoice _masteringVoice;

        private float _volume;

        private bool _haveFrame;

        /// <summary>
        /// Returns null when opening fails, after disposing the IO system.
        /// </summary>
        public static BinkAudioSyncedVideoDecoder CreateAudioSyncedVideoDecoder(System.IO.Stream stream, int bufferSize,
            BinkVideoDecoderThread thread,
            SubmixVoice voice) {
            var options = new BINK_OPEN_OPTIONS();

            var ioSystem = new BinkIoSystem(stream, bufferSize);
            var binkHandle = OpenBinkHandle(options,
                                            binkFlags: 0,
                                            ioSystem: ioSystem);

            if (binkHandle != System.IntPtr.Zero) {
                return new BinkAudioSyncedVideoDecoder(binkHandle, thread, voice);
            }

            ioSystem.Dispose();

            return null;
        }

        private BinkAudioSyncedVideoDecoder(System.IntPtr binkHandle, BinkVideoDecoderThread thread, SubmixVoice voice) :
            base(binkHandle) {
            // Starting gain is 1, so the effective volume is master multiplied by submix.
            _volume = 1f;

            _masteringVoice = voice.AudioDevice.MasteringVoice;
            _masteringVoice.VolumeChanged += _masteringVoice_VolumeChanged;

            _voice = voice;
            _voice.VolumeChanged += _voice_VolumeChanged;

            _thread = thread;
            // Retain starts the shared async thread if this is its first user, so it runs before
            // the first async decode.
            _thread.Retain();

            SetVolume(BinkHandle, _masteringVoice.Volume, _voice.Volume, _volume);
            // Starts decoding the first frame in the background right away.
            BinkNative.Instance.DoFrameAsync(BinkHandle, _thread.ThreadIndex, _thread.ThreadIndex);
        }

        /// <summary>
        /// Pauses or plays the video.
        /// </summary>
        /// <param name="pause">Pause or play the video.</param>
        /// <remarks>
        /// This function also pauses or plays the audio.
        /// </remarks>
        public void SetPause(bool pause) {
            BinkNative.Instance.Pause(BinkHandle, pause ? 1 : 0);
        }

        private static void SetVolume(IntPtr handle, float masterVolume, float submixVolume, float volume) {
            // The product of the three gains scaled to 32768 as full level. For example, 1 * 0.5 *
            // 1 gives 16384.
            var bnkVolume = (int)(masterVolume * submixVolume * volume * 32768.0f);
            BinkNative.Instance.SetVolume(handle, 0, bnkVolume);
        }

        private void _voice_VolumeChanged(float volume) {
            SetVolume(BinkHandle, _masteringVoice.Volume, volume, _volume);
        }

        private void _masteringVoice_VolumeChanged(float masterVolume) {
            SetVolume(BinkHandle, masterVolume, _voice.Volume, _volume);
        }

        public VideoDescription Description {
            get { return VideoDescription; }
        }

        public void SetVolume(float volume) {
            _volume = volume;
            SetVolume(BinkHandle, _masteringVoice.Volume, _voice.Volume, _volume);
        }

        /// <summary>
        /// Returns non-null frame only when it becomes available from the decoder.
        /// </summary>
        /// <returns>A frame, or null if it's unavailable.</returns>
        private VideoFrameRaw TryGetCurrentFrame() {
            if (!_haveFrame) {
                return null;
            }

            return GetCurrentFrame();
        }

        /// <summary>
        /// Decodes a frame.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// This is a non-blocking audio-synced decoder.
        /// <see cref="DecodeFrame"/> uses time values to determine when the new frame will be ready
        /// for decoding and drawing. Consecutive usage of this method may lead to continuous
        /// decoding and resulting to high CPU usage, so use with caution. 
        /// </remarks>
        public unsafe VideoFrameRaw DecodeFrame() {
            // Returns the last frame, or null before one is ready, when the video has ended, the
            // decoder says to wait, or the async decode is still running.
            var bink = (BINK*)BinkHandle;
            if (bink->FrameNum == bink->Frames || BinkNative.Instance.Wait(BinkHandle) != 0) {
                return TryGetCurrentFrame();
            }
            
            // A timeout of 0 polls without blocking.
            if (BinkNative.Instance.DoFrameAsyncWait(BinkHandle, 0) == 0) {
                return TryGetCurrentFrame();
            }

            // Decompress asynchronously and skip if needed
            BinkNative.Instance.NextFrame(BinkHandle);
            // A skipped frame is never shown; decoding of the next one starts right away.
            if (BinkNative.Instance.ShouldSkip(BinkHandle) != 0) {
                BinkNative.Instance.DoFrameAsync(BinkHandle, _thread.ThreadIndex, _thread.ThreadIndex);
                return TryGetCurrentFrame();
            } else {
                _haveFrame = true;
            }

            // Must run before the next async decode is started.
            UpdateCurrentFrame((int)bink->FrameNum);
            
            BinkNative.Instance.DoFrameAsync(BinkHandle, _thread.ThreadIndex, _thread.ThreadIndex);
            return GetCurrentFrame();
        }

        /// <summary>
        /// Unsubscribe before closing the handle, so a volume change cannot reach a closed decoder.
        /// The thread is released after the handle is closed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                _voice.VolumeChanged -= _voice_VolumeChanged;
                _masteringVoice.VolumeChanged -= _masteringVoice_VolumeChanged;

                base.Dispose(disposing: true);

                _thread.Release();
            }
        }
    }
}
