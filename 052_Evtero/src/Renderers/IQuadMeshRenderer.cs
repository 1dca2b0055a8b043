/*
 * Declares a renderer that draws a given number of quads from a vertex array.
 */
using Evtero.Graphics.Batching;

namespace Evtero.Renderers;

public interface IQuadMeshRenderer<TVertex>
{
    void Render(QuadBatch quadBatch, TVertex[] vertices, int quadsCount, ref Vector2D pos, ref Vector2D orig, ref Matrix2D transform, ref Color color);
}
