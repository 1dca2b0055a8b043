/*
 * Vertex bound to one bone with a weight, at a 2D position.
 */
using System.Runtime.CompilerServices;

namespace Evtero.Graphics
{
    public struct BoneVertex
    {
        public Vector2D Position;
        public int BoneIndex;
        public float Weight;
    }
}
