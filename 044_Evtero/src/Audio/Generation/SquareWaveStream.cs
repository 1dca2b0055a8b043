/*
 * Square channel that is -1 in the first half of each cycle and 1 in the second; at 441 Hz and a
 * 44100 Hz rate, sample 25 gives -1 and sample 75 gives 1.
 */
namespace Evtero.Audio.Generation
{
    public class SquareWaveStream : IChannelStream
    {
        private readonly float _invPeriod;

        public SquareWaveStream(int sampleRate, float frequence)
        {
            _invPeriod = frequence / sampleRate;
        }

        public float ReadSample(int sample)
        {
            float count = sample * _invPeriod;
            return count - (int)count < 0.5f ? -1 : 1;
        }
    }
}
