/*
 * Blends skinned vertex positions between two Vector2D sets by an amount, writing into result.
 */
namespace Evtero.Graphics
{
    public interface ISkinnedVertexInterpolator
    {
        bool Interpolator { get; }
        void Interpolate(BoneVertex[] boneVertices, SkinnedVertex[] skinnedVertices, Vector2D[] result, Vector2D[] from, Vector2D[] to, float amount);
    }
}
