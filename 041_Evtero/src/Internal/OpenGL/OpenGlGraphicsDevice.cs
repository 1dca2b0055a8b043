/*
 * An OpenGL graphics device that gets its capabilities and backend implementations from a
 * device-specific provider, passes them to its device context, and creates state, texture,
 * render-target, buffer and input-layout objects bound to itself. The constructor subscribes to
 * the game view's context-ready and context-lost events, creates the context and then initializes
 * at once. Each later context-ready event repeats that initialization, replacing DeviceSpecific
 * and setting the status to Normal. Context-lost raises DeviceLost and then marks the device
 * Unavailable, and disposal detaches both handlers and disposes the context.
 */
using System;
using Evtero.Device;
using Evtero.Graphics;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.States;
using Evtero.Graphics.VertexLayout;
using Evtero.Internal.OpenGL.States;

/// <summary>
/// In the OpenGlContext. We uses required component such as shader, or draw vertex.
/// </summary>
namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// OpenGl specific graphics device. Platforms using OpenGL should inherit this class.
    /// </summary>
    public class OpenGlGraphicsDevice : Disposable, IGraphicsDevice
    {
        public event Action DeviceReady;

        public event Action DeviceLost;

        public IImmediateContext ImmediateContext { get { return Context; } }

        private readonly AbstractDeviceSpecificProvider _deviceSpecificProvider;
        private readonly IOpenGlGameView _gameView;

        private GraphicsDeviceStatus _status;

        public GraphicsDeviceSpecific DeviceSpecific;

        /// <summary>
        /// Gives a read-only reference to the Info held by the current DeviceSpecific, so it
        /// follows whatever the latest Initialize stored.
        /// </summary>
        public ref readonly GraphicsDeviceInfo Info => ref DeviceSpecific.Info;
        public readonly OpenGlDeviceContext Context;

        public OpenGlGraphicsDevice(IOpenGlGameView gameView, AbstractDeviceSpecificProvider deviceSpecificProvider)
        {
            _deviceSpecificProvider = deviceSpecificProvider;
            _gameView = gameView;
            _status = GraphicsDeviceStatus.Unavailable;

            gameView.ContextReady += OnAdapterReady;
            gameView.ContextLost += OnAdapterLost;

            // The context must exist before Initialize runs, because Initialize hands the
            // provider's result to Context.OnDeviceReady.
            Context = new OpenGlDeviceContext(gameView, this);
            Initialize();
        }

        private void Initialize()
        {
            // Every call builds a fresh GraphicsDeviceSpecific from the provider and overwrites
            // the previous one, including the input layout factory used by CreateInputLayout.
            DeviceSpecific = _deviceSpecificProvider.GetDeviceSpecific();
            _status = GraphicsDeviceStatus.Normal;

            // The context receives the new data before DeviceReady is raised, so subscribers are
            // notified only after the context has been updated.
            Context.OnDeviceReady(ref DeviceSpecific);

            // During construction no outside handler can be attached yet, so only
            // re-initializations from ContextReady reach external subscribers.
            if (DeviceReady != null) DeviceReady();
        }

        private void OnAdapterReady()
        {
            Initialize();
        }

        private void OnAdapterLost()
        {
            // Handlers run while Status still reports Normal; it becomes Unavailable only after
            // they return.
            if (DeviceLost != null) DeviceLost();
            _status = GraphicsDeviceStatus.Unavailable;
        }

        public GraphicsDeviceStatus Status { get { return _status; } }

        #region Creation API

        public BlendState CreateBlendState(BlendDescription description)
        {
            return new OpenGlBlendState(this, description);
        }

        public DepthStencilState CreateDepthStencilState(DepthStencilDescription description)
        {
            return new OpenGlDepthStencilState(this, description);
        }

        public SamplerState CreateSamplerState(SamplerDescription description)
        {
            return new OpenGlSamplerState(this, description);
        }

        public RasterizerState CreateRasterizerState(RasterizerDescription description)
        {
            return new OpenGlRasterizerState(this, description);
        }

        /// <summary>
        /// Any format not listed falls through and returns false. Bgra8UNorm is reported only when
        /// the provider set the Bgra8unormExt bit.
        /// </summary>
        public bool CheckFormatSupport(SurfaceFormat format)
        {
            var result = false;

            switch (format)
            {
                case SurfaceFormat.Unknown:
                case SurfaceFormat.Color:
                case SurfaceFormat.Alpha8:
                case SurfaceFormat.Color128bpp:
                case SurfaceFormat.Dxt1:
                case SurfaceFormat.Dxt3:
                    result = true;
                    break;
                case SurfaceFormat.Bgra8UNorm:
                    result = ((DeviceSpecific.Info.Capabilities & GraphicsDeviceCapabilities.Bgra8unormExt) != 0);
                    break;
            }

            return result;
        }

        public unsafe T CreateTexture<T>(SurfaceFormat format, int width, int height, bool premultiplied, IntPtr data)
            where T : Texture
        {
            // The mip chain is built from the format, size and data pointer, then the overload
            // below picks the concrete texture type.
            var mipmapArray = MipmapArray.Make(format, width, height, data);
            return CreateTexture<T>(format, mipmapArray, premultiplied);
        }

        public T CreateTexture<T>(SurfaceFormat format, MipmapArray mipmapArray, bool premultipliedAlpha) where T : Texture
        {
            // T is compared by exact type, so only Texture2D and TextureCube are accepted; a
            // subclass or any other T throws NotSupportedException.
            if (typeof(T) == typeof(Texture2D))
            {
                var result = new OpenGlTexture2D(this, format, mipmapArray, premultipliedAlpha) as T;
                return result;
            }

            if (typeof(T) == typeof(TextureCube))
            {
                return new OpenGlTextureCube(this, format, mipmapArray, premultipliedAlpha) as T;
            }

            throw new NotSupportedException();
        }

        public T CreateRenderTarget<T>(SurfaceFormat depthStencilFormat, int width, int height, bool premultiplied) where T : Texture
        {
            // The colour format defaults to SurfaceFormat.Color.
            return CreateRenderTarget<T>(SurfaceFormat.Color, depthStencilFormat, width, height, premultiplied);
        }

        public T CreateRenderTarget<T>(SurfaceFormat format, SurfaceFormat depthStencilFormat, int width, int height, bool premultiplied) where T : Texture
        {
            // Only RenderTarget2D is accepted; the MipmapArray is made with IntPtr.Zero and only
            // its Descriptions are passed on.
            if (typeof(T) == typeof(RenderTarget2D))
                return new OpenGlRenderTarget2D(this, format, depthStencilFormat, 
                    MipmapArray.Make(format, width, height, IntPtr.Zero).Descriptions, 
                    premultiplied) as T;
            throw new NotSupportedException();
        }

        public IndexBufferView CreateIndexBuffer(IndexSize size, int indexCount, BufferUsage usage, IntPtr data)
        {
            return new OpenGlIndexBufferView(this, indexCount, size, usage, data);
        }

        public VertexBufferView CreateVertexBuffer(int stride, int vertexCount, BufferUsage usage, IntPtr data)
        {
            return new OpenGlVertexBufferView(this, vertexCount, stride, usage, data);
        }

        public InputLayout CreateInputLayout(LayoutDescription description, AbstractProgram program)
        {
            // The factory is the VAO or non-VAO variant chosen by the provider from the
            // capabilities it detected.
            return DeviceSpecific.InputLayoutFactory.CreateInputLayout(description, program);
        }

        #endregion Creation API

        /// <summary>
        /// Managed cleanup happens only when disposing is true; with false this override does
        /// nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The gameView event handlers are detached and the context is released.
            if (disposing)
            {
                _gameView.ContextReady -= OnAdapterReady;
                _gameView.ContextLost -= OnAdapterLost;
                Context.Dispose();
            }
        }
    }
}
