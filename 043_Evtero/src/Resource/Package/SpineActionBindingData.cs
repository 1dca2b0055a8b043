/*
 * Eight-byte record that pairs SpineNodeIndex with SpineActionIndex.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SpineActionBindingData
    {
        public uint SpineNodeIndex;
        public uint SpineActionIndex;
    }
}
