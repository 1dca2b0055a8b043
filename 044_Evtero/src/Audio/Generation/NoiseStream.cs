/*
 * White noise channel: each read ignores the index and maps Random.NextDouble's [0, 1) onto [-1,
 * 1).
 */
using System;

namespace Evtero.Audio.Generation
{
    public class NoiseStream : IChannelStream
    {
        private readonly Random _random;

        public NoiseStream(Random random)
        {
            _random = random;
        }

        public float ReadSample(int sample)
        {
            return (float)(_random.NextDouble() * 2) - 1;
        }
    }
}
