/*
 * A contract for an object that draws through a supplied RenderContext.
 */
using Evtero.Graphics;

namespace Evtero.Renderers
{
    public interface IRenderTargetRenderer
    {
        void Render(RenderContext renderContext);
    }
}
