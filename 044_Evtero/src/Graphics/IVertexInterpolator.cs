/*
 * Interpolates vertices between two Vector2D sets by amount, writing into outVertex.
 */
namespace Evtero.Graphics
{
    public interface IVertexInterpolator<TVertex>
    {
        bool Interpolator { get; }
        void Interpolate(TVertex[] inVertex, TVertex[] outVertex, Vector2D[] from, Vector2D[] to, float amount);
    }
}
