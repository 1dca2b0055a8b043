/*
 * Sawtooth channel that ramps from -1 toward 1 each cycle; at 441 Hz and a 44100 Hz rate, sample
 * 25 is a quarter cycle and gives -0.5.
 */
namespace Evtero.Audio.Generation
{
    public class SawWaveStream : IChannelStream
    {
        private readonly float _invPeriod;

        public SawWaveStream(int sampleRate, float frequence)
        {
            _invPeriod = frequence / sampleRate;
        }

        public float ReadSample(int sample)
        {
            var count = sample * _invPeriod;
            return (count - (int)count) * 2 - 1;
        }
    }
}
