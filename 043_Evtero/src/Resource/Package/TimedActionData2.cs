/*
 * Like TimedActionData, with an Iterations count between Duration and ChildIndex, twelve bytes in
 * all.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TimedActionData2
    {
        public int Duration;
        public int Iterations;
        public uint ChildIndex;
    }
}
