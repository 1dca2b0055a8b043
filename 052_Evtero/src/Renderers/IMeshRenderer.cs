/*
 * Declares a generic renderer that draws indexed vertex arrays into a mesh batch.
 */
using Evtero.Graphics.Batching;

namespace Evtero.Renderers;

public interface IMeshRenderer<TIndex, TVertex>
{
    void Render(IMeshBatch meshBatch, TIndex[] indices, TVertex[] vertices, ref Vector2D pos, ref Vector2D orig, ref Matrix2D transform, ref Color color);
}
