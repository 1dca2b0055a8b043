/*
 * Ties a scroll area node to its horizontal and vertical scroll bar nodes; the two bar indices are
 * signed.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ScrollBarBindingData
    {
        public uint ScrollAreaNodeIndex;
        public int HScrollBarNodeIndex;
        public int VScrollBarNodeIndex;
    }
}
