/*
 * Decodes Ogg Vorbis streams into 16-bit PCM through OggVorbisFile. A caller can first probe a
 * stream with IsCompatible, then build a decoder with CreateOggVorbisDecoder. That method opens
 * the native file and caches its stream info, length and duration once. Reads and seeks then go
 * straight to the native file, and disposing closes it together with its I/O system.
 */
using System;
using System.IO;

namespace Evtero.Audio.Ogg
{
    public sealed class OggVorbisDecoder : Disposable, IAudioDecoder
    {
        /// <summary>
        /// The four ASCII bytes O, g, g, S that begin an Ogg page.
        /// </summary>
        static readonly byte[] MagicNumber = { (byte)'O', (byte)'g', (byte)'g', (byte)'S' };
        private readonly OggVorbisFile _oggVorbisFile;
        private readonly VorbisInfo _info;
        private readonly long _pcmLength;
        private readonly float _duration;

        public static OggVorbisDecoder CreateOggVorbisDecoder(Stream stream, int bufferSize)
        {
            var oggVorbisFile = new OggVorbisFile(new OggIoSystem(stream, bufferSize));
            // Zero means the native open succeeded; on any other result the file and its I/O
            // system are closed and null is returned, so callers must check for null.
            int ret = oggVorbisFile.Open();
            if (ret == 0)
            {
                return new OggVorbisDecoder(oggVorbisFile);
            }
            else
            {
                oggVorbisFile.Close();
                return null;
            }
        }

        public static bool IsCompatible(Stream st)
        {
            byte[] magicNumber = new byte[4];
            // Consumes up to four bytes and leaves the stream at that position, so a caller must
            // rewind before decoding.
            st.Read(magicNumber, 0, 4);
            bool magicEquals = true;
            for (int i = 0; i < MagicNumber.Length && magicEquals; i++)
            {
                magicEquals = MagicNumber[i] == magicNumber[i];
            }
            return magicEquals;
        }

        private OggVorbisDecoder(OggVorbisFile oggVorbisFile)
        {
            _oggVorbisFile = oggVorbisFile;
            _oggVorbisFile.GetInfo(out _info);
            // Converts the native length to bytes of interleaved 16-bit output: 44100 per channel
            // in stereo gives 44100 × 2 × 2 = 176400.
            _pcmLength = _oggVorbisFile.PcmLength * sizeof(short) * _info.Channels;
            _duration = _oggVorbisFile.Duration;
        }

        public long PcmLength
        {
            get
            {
                return _pcmLength;
            }
        }

        public PcmFormat Format
        {
            get
            {
                return new PcmFormat()
                {
                    Channels = _info.Channels,
                    Bits = 16,
                    SampleRate = _info.Rate
                };
            }
        }

        public float PositionTime
        {
            get
            {
                return _oggVorbisFile.PositionTime;
            }
        }

        public float Duration
        {
            get
            {
                return _duration;
            }
        }

        public unsafe int Read(byte[] buffer, int offset, int length)
        {
            // Taking buffer[offset] requires offset to name an existing element, so an empty
            // buffer or an offset at the end throws.
            fixed (byte* bufferPtr = &buffer[offset])
            {
                int readedBytes = 0;
                while (readedBytes < length)
                {
                    // The arguments 0, 2, 1 ask for little-endian, 2-byte, signed samples, which
                    // matches the 16-bit Format.
                    int result = _oggVorbisFile.Read(new IntPtr((void*)(bufferPtr + readedBytes)), length - readedBytes, 0, 2, 1, out var bitStream);
                    if (result > 0)
                    {
                        readedBytes += result;
                    }
                    else
                    {
                        if (result == 0)
                        {
                            // Zero marks the end of the stream; the bytes read so far are
                            // returned.
                            break;
                        }
                        else
                        {
                            Dev.Log.Error("libvorbisfile error {0}", result);

                            // On a native error any partial data is discarded and zero is
                            // returned, the same as at end of stream.
                            readedBytes = 0;
                            break;
                        }
                    }
                }

                return readedBytes;
            }
        }

        public bool CanSeek()
        {
            return !IsDisposed && _oggVorbisFile.IsSeekable;
        }

        public long Seek(long offset)
        {
            if (!IsDisposed)
            {
                return _oggVorbisFile.Seek(offset);
            }
            // A disposed decoder returns -1 instead of calling into the closed native file.
            return -1;
        }

        public void SeekTime(float time)
        {
            if (!IsDisposed)
            {
                _oggVorbisFile.SeekTime(time);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _oggVorbisFile.Close();
            }
        }
    }
}
