/*
 * Plain fields describing a decoded MP3 stream: rate, channels, encoding, lengths, seekability and
 * frame duration.
 */
namespace Evtero.Audio.Mp3
{
    public struct Mpg123Info
    {
        public long Rate;
        public int Channels;
        public int Encoding;
        public int SampleLength;
        public int FrameLenght;
        public bool IsSeekable;
        public int EncodingSize;
        public double FrameDuration;
    }
}
