/*
 * Chooses between rendering on every frame and rendering for a single frame.
 */
namespace Evtero.Renderers
{
    public enum RenderTargetRendererMode
    {
        EveryFrame,
        OneFrame
    }
}
