/*
 * Image features as Int32 fields, plus inline padding.
 */
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Images
{
    public unsafe struct WebPBitstreamFeatures
    {
        public Int32 width;
        public Int32 height;

        public Int32 has_alpha;
        public Int32 has_animation;
        public Int32 format;                // 0 = undefined (/mixed), 1 = lossy, 2 = lossless

        /// <summary>
        /// This fixed buffer embeds 5 × 4 = 20 bytes inline, and it needs the unsafe modifier.
        /// </summary>
        public fixed UInt32 pad[5];
    }
}
