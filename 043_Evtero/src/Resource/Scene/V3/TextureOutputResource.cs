/*
 * Output list for a target renderer node, with output kind codes 0 to 7, from
 * TextureRendererOutput to QuadMeshOutput.
 */
using Evtero.Utils;

namespace Evtero.Resource.Scene.V3
{
    public struct TextureOutputResource
    {
        public const int TextureRendererOutput = 0;
        public const int MaskModelOutput = 1;
        public const int BlurOutput = 2;
        public const int GlowOutput = 3;
        public const int MeshOutput = 4;
        public const int SkinnedMeshOutput = 5;
        public const int LightMapOutput = 6;
        public const int QuadMeshOutput = 7;
        /// <summary>
        /// OutputTypes and OutputNodeIndices are separate arrays; nothing in this struct keeps
        /// their lengths equal.
        /// </summary>
        public uint TargetRendererNodeIndex;
        public UnsafeArray<int> OutputTypes;
        public UnsafeArray<int> OutputNodeIndices;
    }
}
