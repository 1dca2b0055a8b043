/*
 * Fields of a canonical RIFF WAVE header in file order, from the RIFF chunk through the data chunk
 * size, followed by DataOffset.
 */
namespace Evtero.Audio.Wav
{
    public struct WavHeader
    {
        public uint FileDescription;
        public uint FileSize;
        public uint WavDescription;
        public uint FormatDescription;
        public uint SectionSize;
        public ushort WaveType;
        public ushort Channels;
        public uint SamplePerSec;
        public uint BytesPerSec;
        public ushort BlockAlignment;
        public ushort BitsPerSample;
        public uint DataDescription;
        public uint DataSize;
        public long DataOffset;
    }
}
