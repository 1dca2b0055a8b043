using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.OpenSL
{
    /// <summary>
    /// Provides an interface for OpenSL.
    /// </summary>
    public static class SL
    {
        /// <summary>
        /// The calling convention to call OpenSL functions with.
        /// </summary>
        private const CallingConvention CallConvention = CallingConvention.Cdecl;
        /// <summary>
        /// The library that OpenSL is located in.
        /// </summary>
        private const string libName = "libOpenSLAndroid.so";

        /// <summary>
        /// The buffer queue callback delegate.
        /// </summary>
        /// <param name="slBufferQueueItf">Address of the buffer object being processed.</param>
        /// <param name="instance">Address of the object instance.</param>
        [UnmanagedFunctionPointer(CallConvention)]
        public delegate void BufferQueueDelegate(IntPtr slBufferQueueItf, IntPtr instance);

        /// <summary>
        /// An error code when working with OpenSL.
        /// </summary>
        public enum Error : int
        {
            /// <summary>
            /// There were no errors.
            /// </summary>
            SL_RESULT_SUCCESS,
            /// <summary>
            /// Preconditions were violated.
            /// </summary>
            SL_RESULT_PRECONDITIONS_VIOLATED,
            /// <summary>
            /// The parameters were not valid.
            /// </summary>
            SL_RESULT_PARAMETER_INVALID,
            /// <summary>
            /// Memory could not be initialized.
            /// </summary>
            SL_RESULT_MEMORY_FAILURE,
            /// <summary>
            /// OpenSL resource issue.
            /// </summary>
            SL_RESULT_RESOURCE_ERROR,
            /// <summary>
            /// Resource was lost and the object is unusable.
            /// </summary>
            SL_RESULT_RESOURCE_LOST,
            /// <summary>
            /// I/O issue.
            /// </summary>
            SL_RESULT_IO_ERROR,
            /// <summary>
            /// Buffer was insufficient.
            /// </summary>
            SL_RESULT_BUFFER_INSUFFICIENT,
            /// <summary>
            /// Content was corrupt.
            /// </summary>
            SL_RESULT_CONTENT_CORRUPTED,
            /// <summary>
            /// Content was unsupported.
            /// </summary>
            SL_RESULT_CONTENT_UNSUPPORTED,
            /// <summary>
            /// Content was not found.
            /// </summary>
            SL_RESULT_CONTENT_NOT_FOUND,
            /// <summary>
            /// Permission was denied.
            /// </summary>
            SL_RESULT_PERMISSION_DENIED,
            /// <summary>
            /// Feature unsupported.
            /// </summary>
            SL_RESULT_FEATURE_UNSUPPORTED,
            /// <summary>
            /// Internal error in OpenSL.
            /// </summary>
            SL_RESULT_INTERNAL_ERROR,
            /// <summary>
            /// Unknown error.
            /// </summary>
            SL_RESULT_UNKNOWN_ERROR,
            /// <summary>
            /// Operation was aborted.
            /// </summary>
            SL_RESULT_OPERATION_ABORTED,
            /// <summary>
            /// Lost control because another interface has explicit control.
            /// </summary>
            SL_RESULT_CONTROL_LOST
        }

        /// <summary>
        /// The state of an audio player.
        /// </summary>
        public enum PlayerState : int
        {
            /// <summary>
            /// The player is stopped.
            /// </summary>
            SL_PLAYSTATE_STOPPED = 1,
            /// <summary>
            /// The player is paused.
            /// </summary>
            SL_PLAYSTATE_PAUSED,
            /// <summary>
            /// The player is playing.
            /// </summary>
            SL_PLAYSTATE_PLAYING
        }

        /// <summary>
        /// The state of the player buffer.
        /// </summary>
        public enum BufferState : int
        {
            /// <summary>
            /// The player has finished reading all buffers.
            /// </summary>
            SL_PLAYSTATE_BUFFER_FINISH = 4,
            /// <summary>
            /// The player is reading a buffer and there are still more remaining.
            /// </summary>
            SL_PLAYSTATE_BUFFER_OK = 5
        }

        /// <summary>
        /// The bits that a sample can have.
        /// </summary>
        public enum SampleFormat : int
        {
            /// <summary>
            /// 8-bit signed integer samples.
            /// </summary>
            SL_PCMSAMPLEFORMAT_FIXED_8 = 8,
            /// <summary>
            /// 16-bit signed integer samples.
            /// </summary>
            SL_PCMSAMPLEFORMAT_FIXED_16 = 16,
            /// <summary>
            /// 20-bit signed integer samples.
            /// </summary>
            SL_PCMSAMPLEFORMAT_FIXED_20 = 20,
            /// <summary>
            /// 24-bit signed integer samples.
            /// </summary>
            SL_PCMSAMPLEFORMAT_FIXED_24 = 24,
            /// <summary>
            /// 28-bit signed integer samples.
            /// </summary>
            SL_PCMSAMPLEFORMAT_FIXED_28 = 28,
            /// <summary>
            /// 32-bit signed integer samples.
            /// </summary>
            SL_PCMSAMPLEFORMAT_FIXED_32 = 32
        }

        /// <summary>
        /// The bandwidth / sampling rate of an audio channel.
        /// </summary>
        public enum SamplingRate : int
        {
            /// <summary>
            /// 8kHz / 8000Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_8 = 8000 * 1000,
            /// <summary>
            /// 11.025kHz / 11025Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_11_025 = 11025 * 1000,
            /// <summary>
            /// 12kHz / 12000Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_12 = 12000 * 1000,
            /// <summary>
            /// 16kHz / 16000Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_16 = 16000 * 1000,
            /// <summary>
            /// 22.05kHz / 22050Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_22_05 = 22050 * 1000,
            /// <summary>
            /// 24kHz / 24000Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_24 = 24000 * 1000,
            /// <summary>
            /// 32kHz / 32000Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_32 = 32000 * 1000,
            /// <summary>
            /// 44.1kHz / 44100Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_44_1 = 44100 * 1000,
            /// <summary>
            /// 48kHz / 48000Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_48 = 48000 * 1000,
            /// <summary>
            /// 64kHz / 64000Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_64 = 64000 * 1000,
            /// <summary>
            /// 88.2kHz / 88200Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_88_2 = 88200 * 1000,
            /// <summary>
            /// 96kHz / 96000Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_96 = 96000 * 1000,
            /// <summary>
            /// 192kHz / 192000Hz sampling rate.
            /// </summary>
            SL_SAMPLINGRATE_192 = 192000 * 1000
        }

        /// <summary>
        /// Calls the native interface to create an OpenSL engine.
        /// </summary>
        /// <param name="engine">Where the engine reference will be returned.</param>
        /// <returns>An error code returned from the native interface.</returns>
        [DllImport(libName, EntryPoint = nameof(CreateEngine), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error CreateEngine(out IntPtr engine);

        /// <summary>
        /// Calls the native interface to destroy an OpenSL engine.
        /// </summary>
        /// <param name="engine">Which engine to destroy.</param>
        [DllImport(libName, EntryPoint = nameof(EngineDone), CallingConvention = CallingConvention.Cdecl)]
        public static extern void EngineDone(IntPtr engine);

        /// <summary>
        /// Calls the native interface to create a player.
        /// </summary>
        /// <param name="engine">The engine to create the player with.</param>
        /// <param name="player">The output reference to the created player.</param>
        /// <param name="channels">The input channels.</param>
        /// <param name="bitsPerSample">The bits per sample.</param>
        /// <param name="sampleRate">The input sample rate.</param>
        /// <returns>Error code returned by the native interface.</returns>
        [DllImport(libName, EntryPoint = nameof(CreatePlayer), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error CreatePlayer(
            IntPtr engine,
            out IntPtr player,
            int channels,
            SampleFormat bitsPerSample,
            SamplingRate sampleRate
        );

        /// <summary>
        /// Calls the native interface to destroy the OpenSL player.
        /// </summary>
        /// <param name="player">The player to call on.</param>
        [DllImport(libName, EntryPoint = nameof(PlayerDone), CallingConvention = CallingConvention.Cdecl)]
        public static extern void PlayerDone(IntPtr player);

        /// <summary>
        /// Calls the native interface to play on the specified player.
        /// </summary>
        /// <param name="player">The player to call on.</param>
        /// <returns>Error code returned by the native interface.</returns>
        [DllImport(libName, EntryPoint = nameof(Play), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error Play(IntPtr player);

        /// <summary>
        /// Calls the native interface to pause on the specified player.
        /// </summary>
        /// <param name="player">The player to call on.</param>
        /// <returns>Error code returned by the native interface.</returns>
        [DllImport(libName, EntryPoint = nameof(Pause), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error Pause(IntPtr player);

        /// <summary>
        /// Calls the native interface to stop playback on the specified player.
        /// </summary>
        /// <param name="player">The player to call on.</param>
        /// <returns>Error code returned by the native interface.</returns>
        [DllImport(libName, EntryPoint = nameof(Stop), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error Stop(IntPtr player);

        /// <summary>
        /// Calls the native interface to get the state of the specified player.
        /// </summary>
        /// <param name="player">The player to call on.</param>
        /// <param name="state">Where the player state will return.</param>
        /// <returns>Error code returned by the native interface.</returns>
        [DllImport(libName, EntryPoint = nameof(GetPlayerState), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error GetPlayerState(IntPtr player, out PlayerState state);

        /// <summary>
        /// Calls the native interface to get the buffer state of the specified player.
        /// </summary>
        /// <param name="player">The player to call on.</param>
        /// <param name="state">Where the buffer state will return.</param>
        /// <returns>Error code returned by the native interface.</returns>
        [DllImport(libName, EntryPoint = nameof(GetBufferState), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error GetBufferState(IntPtr player, out BufferState state);

        /// <summary>
        /// Calls the native interface to set the volume of the specified player.
        /// </summary>
        /// <param name="player">The player to call on.</param>
        /// <param name="level">The level to apply.</param>
        /// <returns>Error code returned by the native interface.</returns>
        [DllImport(libName, EntryPoint = nameof(SetVolume), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error SetVolume(IntPtr player, short level);

        /// <summary>
        /// Calls the native interface to set the stereo position of the specified player.
        /// </summary>
        /// <param name="player">The player to call on.</param>
        /// <param name="stereoPosition">The stereo position to set.</param>
        /// <returns>Error code returned by the native interface.</returns>
        [DllImport(libName, EntryPoint = nameof(SetStereoPosition), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error SetStereoPosition(IntPtr player, short stereoPosition);

        /// <summary>
        /// Calls the native interface to set the current buffer to read from.
        /// </summary>
        /// <param name="player">The player to call on.</param>
        /// <param name="buffer">The pointer to the buffer.</param>
        /// <param name="size">The size of the buffer.</param>
        /// <returns>Error code returned by the native interface.</returns>
        [DllImport(libName, EntryPoint = nameof(SetBuffer), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error SetBuffer(IntPtr player, IntPtr buffer, int size);

        /// <summary>
        /// The native side keeps calling the delegate after this returns, so the caller must hold a
        /// reference to it for the player's whole life, or the garbage collector may free it while
        /// the queue still fires.
        /// </summary>
        [DllImport(libName, EntryPoint = nameof(RegisterCallback), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error RegisterCallback(IntPtr player, BufferQueueDelegate callback, IntPtr instance);

        /// <summary>
        /// Mirrors the other player calls: the player must come from CreatePlayer and not yet be
        /// passed to PlayerDone.
        /// </summary>
        [DllImport(libName, EntryPoint = nameof(ClearQueue), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error ClearQueue(IntPtr player);

        /// <summary>
        /// Takes only the player, so any finish signal surfaces through state such as
        /// GetBufferState rather than a managed delegate.
        /// </summary>
        [DllImport(libName, EntryPoint = nameof(RegisterFinishBufferCallback), CallingConvention = CallingConvention.Cdecl)]
        public static extern Error RegisterFinishBufferCallback(IntPtr player);
    }
}
