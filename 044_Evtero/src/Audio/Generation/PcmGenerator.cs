/*
 * Fills PCM buffers with synthesized audio from a SoundDescription's channel streams. Every public
 * overload ends in the IntPtr one. That overload checks that the buffer is large enough, then
 * picks a writer from a table keyed by bit depth and channel count. The byte-array overloads pin
 * the array for the call, so the pointer stays valid while the writer runs. Each writer asks the
 * streams for a frame index, so both stereo channels read the same index, and scales by Amplitude
 * before storing interleaved samples.
 */
using System;
using System.Collections.Generic;
using Evtero.Utils;

namespace Evtero.Audio.Generation
{
    public static class PcmGenerator
    {
        static readonly PcmChBitComparer Comparer = StaticSingleton<PcmChBitComparer>.Instance;
        /// <summary>
        /// Looked up with the channel/bit comparer, so every sample rate maps to the same writer;
        /// only 8-bit and 16-bit mono and stereo are present.
        /// </summary>
        static readonly Dictionary<PcmFormat, Action<IntPtr, int, SoundDescription>> Functions = CreateFunctions();

        static Dictionary<PcmFormat, Action<IntPtr, int, SoundDescription>> CreateFunctions()
        {
            return new Dictionary<PcmFormat, Action<IntPtr, int, SoundDescription>>(4, Comparer)
            {
                 { new PcmFormat() { Bits = 16, Channels = 1 }, Generate16BitMono },
                 { new PcmFormat() { Bits = 16, Channels = 2 }, Generate16BitStereo },
                 { new PcmFormat() { Bits = 8,  Channels = 1 }, Generate8BitMono },
                 { new PcmFormat() { Bits = 8,  Channels = 2 }, Generate8BitStereo },
            };
        }

        /// <summary>
        /// The result is exactly SizeInBytes long, so the writer fills precisely the described
        /// duration.
        /// </summary>
        public static unsafe byte[] Generate(SoundDescription description)
        {
            var dataLength = PcmFormat.SizeInBytes(description.Format, description.Duration);
            var result = new byte[dataLength];
            fixed (byte* ptr = result)
            {
                Generate(new IntPtr(ptr), result.Length, description);
            }
            return result;
        }

        public static unsafe void Generate(byte[] buffer, int offset, SoundDescription description)
        {
            fixed (byte* ptr = buffer)
            {
                // Passes every byte from offset to the end as size, and the writers fill all of
                // them, so more than the duration's worth may be written.
                Generate(new IntPtr(ptr + offset), buffer.Length - offset, description);
            }
        }

        public static void Generate(IntPtr buffer, int size, SoundDescription description)
        {
            var requiredBytes = PcmFormat.SizeInBytes(description.Format, description.Duration);
            // A buffer shorter than the duration needs throws before anything is written.
            if (size < requiredBytes) throw new InvalidOperationException();

            Functions.TryGetValue(description.Format, out Action<IntPtr, int, SoundDescription> action);
            // Formats missing from the table return silently and leave the buffer unchanged.
            if (action != null)
            {
                action(buffer, size, description);
            }
        }
        static unsafe void Generate8BitMono(IntPtr data, int size, SoundDescription description)
        {
            var monoChannel = description.LeftMonoChannel;
            // 8-bit PCM is unsigned around 127.5: with Amplitude 1, a sample of 1 gives 255 and a
            // sample of -1 gives 0.
            var amplitude = description.Amplitude * 127.5f;
            var buffer = (byte*)data;
            for (int i = 0; i < size; i++)
            {
                *buffer++ = (byte)((monoChannel.ReadSample(i) * amplitude) + 127.5f);
            }
        }

        static unsafe void Generate8BitStereo(IntPtr data, int size, SoundDescription description)
        {
            var leftChannel = description.LeftMonoChannel;
            var rightChannel = description.RightChannel;
            var amplitude = description.Amplitude * 127.5f;
            var buffer = (byte*)data;
            // Each frame is two bytes, hence size >> 1 frames: 100 bytes hold 50 left/right pairs.
            for (int i = 0; i < (size >> 1); i++)
            {
                *buffer++ = (byte)((leftChannel.ReadSample(i) * amplitude) + 127.5f);
                *buffer++ = (byte)((rightChannel.ReadSample(i) * amplitude) + 127.5f);
            }
        }

        static unsafe void Generate16BitMono(IntPtr data, int size, SoundDescription description)
        {
            var monoChannel = description.LeftMonoChannel;
            var amplitude = description.Amplitude * short.MaxValue;
            var buffer = (ushort*)data;
            for (int i = 0; i < (size >> 1); i++)
            {
                *buffer++ = (ushort)(short)(monoChannel.ReadSample(i) * amplitude);
            }
        }

        static unsafe void Generate16BitStereo(IntPtr data, int size, SoundDescription description)
        {
            var leftChannel = description.LeftMonoChannel;
            var rightChannel = description.RightChannel;
            var amplitude = description.Amplitude * short.MaxValue;
            var buffer = (ushort*)data;
            // Frames here are four bytes, two 16-bit samples, hence size >> 2 frames.
            for (int i = 0; i < (size >> 2); i++)
            {
                *buffer++ = (ushort)(short)(leftChannel.ReadSample(i) * amplitude);
                *buffer++ = (ushort)(short)(rightChannel.ReadSample(i) * amplitude);
            }
        }
    }
}
