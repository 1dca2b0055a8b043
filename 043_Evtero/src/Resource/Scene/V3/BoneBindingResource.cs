/*
 * Pairs a skinner node index with an array of bone node indices.
 */
using Evtero.Utils;

namespace Evtero.Resource.Scene.V3
{
    public struct BoneBindingResource
    {
        public uint SkinnerNodeIndex;
        public UnsafeArray<int> BoneNodeIndices;
    }
}
