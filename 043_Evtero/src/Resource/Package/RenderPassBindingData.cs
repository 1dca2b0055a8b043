/*
 * Binds a node to a list of material indices and a list of effect indices, all by index.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct RenderPassBindingData
    {
        public uint NodeIndex;
        public uint MaterialIndicesIndex;
        public uint EffectIndicesIndex;
    }
}
