/*
 * Rasterizer state holding scissor and viewport rectangle indices, each with a 2-byte enable flag;
 * 12 bytes in all.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct RasterizerData
    {
        public uint ScissorRectangleIndex;
        public uint ViewPortRectangleIndex;
        public ushort ScissorTestEnable;
        public ushort ViewPortEnable;
    }
}
