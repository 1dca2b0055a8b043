/*
 * Pairs a scroll area node index with the index of its content node.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ScrollContentBindingData
    {
        public uint ScrollAreaNodeIndex;
        public uint ContentNodeIndex;
    }
}
