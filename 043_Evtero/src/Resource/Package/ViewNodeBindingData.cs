/*
 * Pairs a viewport node index with a view node index, eight bytes in all.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ViewNodeBindingData
    {
        public uint ViewPortNodeIndex;
        public uint ViewNodeIndex;
    }
}
