/*
 * A game view that raises BeginFrame with a render target view, and raises EndFrame.
 */
using Evtero.Platform;
using System;

namespace Evtero.Graphics.NullGraphics
{
    public interface INullGameView : IGameView
    {
        event Action<RenderTarget2DView> BeginFrame;
        
        event Action EndFrame;
    }
}
