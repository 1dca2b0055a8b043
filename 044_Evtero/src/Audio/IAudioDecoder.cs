/*
 * Contract for streaming decoders that offer PCM through byte reads, offset seeking and time
 * seeking; OggVorbisDecoder implements it.
 */
using System;

namespace Evtero.Audio
{
    public interface IAudioDecoder : IDisposable
    {
        int Read(byte[] buffer, int offset, int length);
        bool CanSeek();
        long Seek(long offset);
        long PcmLength { get; }
        PcmFormat Format { get; }
        void SeekTime(float time);
        float PositionTime { get; }
        float Duration { get; }
    }
}
