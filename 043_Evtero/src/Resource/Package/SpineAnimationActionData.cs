/*
 * Animation action record holding a name index, duration, track, mix duration, delay and a uint
 * Loop value; six 4-byte fields.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SpineAnimationActionData
    {
        public uint NameIndex;
        public int Duration;
        public int Track;
        public int MixDuration;
        public int Delay;
        public uint Loop;
    }
}
