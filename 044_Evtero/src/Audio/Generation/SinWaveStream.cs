/*
 * Sine channel stepping 2π·f/rate radians per sample; at 441 Hz and a 44100 Hz rate, sample 25
 * reaches π/2 and gives 1.
 */
using System;

namespace Evtero.Audio.Generation
{
    public class SinWaveStream : IChannelStream
    {
        private readonly float _kf;

        public SinWaveStream(int sampleRate, float frequence)
        {
            _kf = (float)(Math.PI * 2) * frequence / sampleRate;
        }

        public float ReadSample(int sample)
        {
            return (float)Math.Sin(sample * _kf);
        }
    }
}
