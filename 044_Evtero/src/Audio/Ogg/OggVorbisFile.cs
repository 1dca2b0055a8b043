/*
 * Thin wrapper around a native Vorbis file handle: each member forwards to OggNative.Instance with
 * the handle, which Open fills in. Open must therefore succeed before any other call. Close both
 * closes the handle and disposes the I/O system, so the I/O system is gone afterwards.
 */
using System;

namespace Evtero.Audio.Ogg
{
    public class OggVorbisFile
    {
        private readonly OggIoSystem _ioSystem;
        private IntPtr _vorbisFile;

        public OggVorbisFile(OggIoSystem ioSystem)
        {
            _ioSystem = ioSystem;
        }

        public int Open()
        {
            // Returns the native result code; OggVorbisDecoder treats zero as success.
            return OggNative.Instance.Open(_ioSystem, out _vorbisFile);
        }

        public int Read(IntPtr buffer, int length, int bigendianp, int word, int sgned, out int bitstream)
        {
            return OggNative.Instance.Read(_vorbisFile, buffer, length, bigendianp, word, sgned, out bitstream);
        }

        public bool IsSeekable
        {
            get
            {
                return OggNative.Instance.IsSeekable(_vorbisFile);
            }
        }

        public long Seek(long offset)
        {
            return OggNative.Instance.Seek(_vorbisFile, offset);
        }

        public long SeekTime(float time)
        {
            return OggNative.Instance.SeekTime(_vorbisFile, time);
        }

        public void GetInfo(out VorbisInfo info)
        {
            OggNative.Instance.GetInfo(_vorbisFile, out info);
        }

        public long PcmLength
        {
            get
            {
                return OggNative.Instance.GetLength(_vorbisFile);
            }
        }

        public float PositionTime
        {
            get
            {
                return OggNative.Instance.GetPositionTime(_vorbisFile);
            }
        }

        public float Duration
        {
            get
            {
                return OggNative.Instance.GetDuration(_vorbisFile);
            }
        }

        public int Close()
        {
            // The handle is closed first, while the I/O system it was opened with still exists.
            int result = OggNative.Instance.Close(_vorbisFile);
            _ioSystem.Dispose();
            return result;
        }
    }
}
