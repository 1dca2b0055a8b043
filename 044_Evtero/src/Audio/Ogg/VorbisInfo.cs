/*
 * Stream parameters the native library fills in through GetInfo; the decoder uses Channels and
 * Rate for its Format.
 */
using System;

namespace Evtero.Audio.Ogg
{
    public struct VorbisInfo
    {
        public int Version;
        public int Channels;
        public int Rate;
        public int BitrateUpper;
        public int BitrateNominal;
        public int BitrateLower;
        public int BitrateWindow;
        public IntPtr CodecSetup;
    }
}
