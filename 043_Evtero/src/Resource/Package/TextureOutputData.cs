/*
 * Ties a target renderer node to indices that locate its output type list and its output node
 * list.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TextureOutputData
    {
        public uint TargetRendererNodeIndex;
        public uint OutputTypeIndices;
        public uint OutputNodeIndices;
    }
}
