/*
 * Declares a generic renderer that draws one primitive into a mesh batch.
 */
using Evtero.Graphics.Batching;

namespace Evtero.Renderers;

public interface IPrimitiveRender<TPrimitive>
{
    void Render(IMeshBatch batch, TPrimitive mesh, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, ref Color color);
}
