/*
 * Array form of RenderPassBindingData: the node index plus material and effect arrays.
 */
using Evtero.Utils;

namespace Evtero.Resource.Scene.V3
{
    public struct RenderPassBindingResource
    {
        public uint NodeIndex;
        public UnsafeArray<int> MaterialIndices;
        public UnsafeArray<int> Effect;
    }
}
