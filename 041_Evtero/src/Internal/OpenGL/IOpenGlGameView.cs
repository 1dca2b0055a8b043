using Evtero.Platform;
using System;

namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// A game view that OpenGL can be rendering within.
    /// </summary>
    public interface IOpenGlGameView : IGameView, IDisposable
    {
        /// <summary>
        /// Raised whenever an OpenGL context is ready for rendering.
        /// </summary>
        event Action ContextReady;
        /// <summary>
        /// Raised whenever an OpenGL context is lost and cannot be used.
        /// </summary>
        event Action ContextLost;
        /// <summary>
        /// Raised right before a frame is drawn.
        /// </summary>
        event Action<OpenGlRenderTargetView> BeginFrame;
        /// <summary>
        /// Raised right before buffers are swapped.
        /// </summary>
        event Action SwappingBuffers;
    }
}
