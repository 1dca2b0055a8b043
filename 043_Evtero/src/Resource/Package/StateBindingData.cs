/*
 * Pairs a node index with a state index, eight bytes in all.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StateBindingData
    {
        public uint NodeIndex;
        public uint StateIndex;
    }
}
