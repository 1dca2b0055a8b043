/*
 * Eight-byte record that pairs a point light node index with a multi-light model node index.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PointLightNodeBindingData
    {
        public uint PointLightNodeIndex;
        public uint MultiLightModelNodeIndex;
    }
}
