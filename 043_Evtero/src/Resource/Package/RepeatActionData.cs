/*
 * Repeat action record holding an iteration count and the index of its child.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct RepeatActionData
    {
        public int Iterations;
        public uint ChildIndex;
    }
}
