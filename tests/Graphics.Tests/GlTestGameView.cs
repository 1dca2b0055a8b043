/*
 * Stands in for the platform's game view. The constructor builds an RGBA8 renderbuffer-backed
 * framebuffer in the GL context that is current, so it must be created after EglContext.
 * RunOneFrame raises BeginFrame, RenderFrame and SwappingBuffers in that order, and the engine's
 * handlers draw into the framebuffer. Pause, Resume and Exit only raise their events, and the
 * display setters ignore their values. ReadPixel reads single pixels back, and Dispose deletes
 * both GL objects.
 */
using System;
using Evtero.Graphics;
using Evtero.Internal.OpenGL;
using Evtero.Platform;
using Evtero.Threading;
using OpenTK.Graphics.ES20;

namespace Graphics.Tests
{
    /// <summary>
    /// The test's window: a framebuffer of its own in the current GL context, drawn one frame at
    /// a time, whose pixels the test reads back.
    /// </summary>
    internal sealed class GlTestGameView : IOpenGlGameView
    {
        private readonly OpenGlRenderTargetView _targetView;
        /// <summary>
        /// The same instance serves as both the game and the loading thread environment.
        /// </summary>
        private readonly IThreadEnvironment _gameThreadEnvironment = new GameThreadEnvironment();
        private readonly int _renderBuffer;

        public GlTestGameView(int width, int height)
        {
            // The framebuffer stays bound after the constructor, so drawing goes to it until
            // something rebinds.
            GL.GenFramebuffers(1, out int frameBuffer);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, frameBuffer);
            GL.GenRenderbuffers(1, out _renderBuffer);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, _renderBuffer);
            // Rgba8 comes from OpenTK's ES 3.0 enum, so this call goes through the ES30 bindings.
            OpenTK.Graphics.ES30.GL.RenderbufferStorage(OpenTK.Graphics.ES30.RenderbufferTarget.Renderbuffer,
                OpenTK.Graphics.ES30.RenderbufferInternalFormat.Rgba8, width, height);
            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferSlot.ColorAttachment0,
                RenderbufferTarget.Renderbuffer, _renderBuffer);
            GL.Viewport(0, 0, width, height);
            // The engine's render target for this view is the framebuffer id with its size;
            // CurrentDisplayMode and ReadPixel take the size from it.
            _targetView = new OpenGlRenderTargetView(frameBuffer, width, height);
            RefreshRateDivider = 1;
        }

        public event Action ContextReady;
        public event Action ContextLost;
        public event Action<OpenGlRenderTargetView> BeginFrame;
        public event Action SwappingBuffers;
        public event Action<DisplayMode> DisplayModeChange;
        public event Action RenderFrame;
        public event Action Paused;
        public event Action Resumed;
        public event Action Exited;

        public IThreadEnvironment GameThreadEnvironment => _gameThreadEnvironment;
        public IThreadEnvironment LoadingThreadEnvironment => _gameThreadEnvironment;

        /// <summary>
        /// Run draws a single frame and returns instead of looping.
        /// </summary>
        public void Run() => RunOneFrame();

        public void RunOneFrame()
        {
            // Each event is raised only if something subscribed to it.
            BeginFrame?.Invoke(_targetView);
            RenderFrame?.Invoke();
            SwappingBuffers?.Invoke();
        }

        public void Pause() => Paused?.Invoke();
        public void Resume() => Resumed?.Invoke();
        public void Exit() => Exited?.Invoke();

        public uint RefreshRateDivider { get; set; }
        public ScreenOrientation SupportedOrientation { set { } }
        public bool KeepScreenOn { set { } }
        public bool Fullscreen { set { } }
        public FrameBufferFormat FrameBufferFormat => new FrameBufferFormat(0, 0);
        /// <summary>
        /// Reports the framebuffer size with no orientation.
        /// </summary>
        public DisplayMode CurrentDisplayMode => new DisplayMode(_targetView.Width, _targetView.Height, ScreenOrientation.Unsupported);
        public RenderTarget2DView TargetView => _targetView;

        /// <summary>
        /// The RGBA bytes of the pixel at (x, y), y counted from the top as the game draws.
        /// </summary>
        public byte[] ReadPixel(int x, int y)
        {
            var pixel = new byte[4];
            // Rebinds the view's framebuffer so the read comes from it even if the frame left
            // another one bound.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, _targetView.FrameBufferId);
            // GL rows count from the bottom, so the row is flipped: in a 64-high view, y 20 reads
            // GL row 64 - 1 - 20 = 43.
            GL.ReadPixels(x, _targetView.Height - 1 - y, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, pixel);
            return pixel;
        }

        public void Dispose()
        {
            // The ids are copied into locals because the delete calls take them by ref.
            int frameBuffer = _targetView.FrameBufferId;
            GL.DeleteFramebuffers(1, ref frameBuffer);
            int renderBuffer = _renderBuffer;
            GL.DeleteRenderbuffers(1, ref renderBuffer);
        }
    }
}
