/*
 * Timed action record holding a signed duration and the index of its child.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TimedActionData
    {
        public int Duration;
        public uint ChildIndex;
    }
}
