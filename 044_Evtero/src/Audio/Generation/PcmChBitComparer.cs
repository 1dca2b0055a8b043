/*
 * Equates PCM formats by channel count and bit depth only, ignoring sample rate; the hash XORs the
 * two, so 16-bit stereo hashes to 18.
 */
using System.Collections.Generic;

namespace Evtero.Audio.Generation
{
    public class PcmChBitComparer : IEqualityComparer<PcmFormat>
    {
        public bool Equals(PcmFormat x, PcmFormat y)
        {
            return x.Channels == y.Channels && x.Bits == y.Bits;
        }

        public int GetHashCode(PcmFormat obj)
        {
            return obj.Bits ^ obj.Channels;
        }
    }
}
