/*
 * String entry given as a signed Length and a signed Offset, eight bytes in all.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StringData
    {
        public int Length;
        public int Offset;
    }
}
