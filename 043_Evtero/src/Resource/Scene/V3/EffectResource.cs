/*
 * Effect list for one node: Effects holds codes named by the constants 0 to 14, and NodeIndex
 * gives the node.
 */
using Evtero.Utils;

namespace Evtero.Resource.Scene.V3
{
    public struct EffectResource
    {
        public const int Null = 0;
        public const int Brightness = 1;
        public const int Contrast = 2;
        public const int Saturation = 3;
        public const int Hue = 4;
        public const int Yuv = 5;
        public const int VertexColor = 6;
        public const int ColorOffset = 7;
        public const int Mask = 8;
        public const int MultiTexture = 9;
        public const int Blur = 10;
        public const int MultiMask = 12;
        public const int SignedDistanceField = 13;
        public const int MultiLight = 14;
        /// <summary>
        /// Count is one past the highest code, 14; no constant uses 11, so there are 15 slots for
        /// 14 named effects.
        /// </summary>
        public const int Count = 15;
        public UnsafeArray<int> Effects;
        public uint NodeIndex;
    }
}
