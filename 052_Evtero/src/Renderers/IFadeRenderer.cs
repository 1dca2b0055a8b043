/*
 * Defines the clear modes and a renderer contract that draws one fade step from its status and
 * progress.
 */
using Evtero.Components;
using Evtero.Components.Fade;
using Evtero.Graphics;

namespace Evtero.Renderers;

public enum ClearMode
{
    EveryFrame,
    OneFrame
}
public interface IFadeRenderer
{
    void Render(RenderContext renderContext, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, ref Color color, FadeStatus status, float progress);
}
