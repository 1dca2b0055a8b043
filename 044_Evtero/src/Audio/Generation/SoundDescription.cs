namespace Evtero.Audio.Generation
{
    /// <summary>
    /// A sound to generate: its format and length in seconds, the signal of the left (or only)
    /// and right channel, and the amplitude (1 is full scale).
    /// </summary>
    public class SoundDescription
    {
        public PcmFormat Format;
        public float Duration;
        public float Amplitude = 1.0f;
        public IChannelStream LeftMonoChannel;
        public IChannelStream RightChannel;
    }
}
