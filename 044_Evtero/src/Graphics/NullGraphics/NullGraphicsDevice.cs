/*
 * A graphics device that creates placeholder state, texture, buffer and layout objects without a
 * GPU and reports fixed limits with a Null rendering API. It owns one NullDeviceContext bound to
 * the game view and hands it out as the immediate context. Construction runs in a fixed order: the
 * status starts as Lost, the context is built, then Initialize fills the device info, sets the
 * status to Normal and has the context rebuild its slot arrays.
 */
using System;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.States;
using Evtero.Graphics.VertexLayout;
using Evtero.Platform;

namespace Evtero.Graphics.NullGraphics
{
    public sealed class NullGraphicsDevice : IGraphicsDevice
    {
        private readonly INullGameView _gameView;
        private readonly NullDeviceContext _context;

        private GraphicsDeviceStatus _status;
        private GraphicsDeviceInfo _info;

        public NullGraphicsDevice(INullGameView gameView)
        {
            // Lost until Initialize finishes, so code that checks Status sees Normal only
            // afterwards.
            _status = GraphicsDeviceStatus.Lost;

            _gameView = gameView;
            // The context is built before _info is set, so its first Initialize sees the default
            // info; the OnDeviceReady call in Initialize corrects that.
            _context = new NullDeviceContext(gameView, this);

            Initialize();
        }

        private void Initialize()
        {
            _info = GetInfo();
            _status = GraphicsDeviceStatus.Normal;

            // Must come after the _info assignment, because the context sizes its texture and
            // sampler slots from Info.
            _context.OnDeviceReady(this);
            DeviceReady?.Invoke();
        }

        public event Action DeviceReady;
        public event Action DeviceLost;

        public IGameView GameView => _gameView;

        /// <summary>
        /// Returned as a readonly reference to the field, so callers cannot assign through it.
        /// </summary>
        public ref readonly GraphicsDeviceInfo Info => ref _info;

        public GraphicsDeviceStatus Status => _status;

        public IImmediateContext ImmediateContext => _context;

        public BlendState CreateBlendState(BlendDescription description)
        {
            return new NullBlendState(this, description);
        }

        public DepthStencilState CreateDepthStencilState(DepthStencilDescription description)
        {
            return new NullStencilState(this, description);
        }

        public SamplerState CreateSamplerState(SamplerDescription description)
        {
            return new NullSamplerState(this, description);
        }

        public RasterizerState CreateRasterizerState(RasterizerDescription description)
        {
            return new NullRasterizerState(this, description);
        }

        /// <summary>
        /// Every format is reported as supported.
        /// </summary>
        public bool CheckFormatSupport(SurfaceFormat format)
        {
            return true;
        }

        /// <summary>
        /// Wraps the raw dimensions and data pointer in a MipmapArray and defers to the overload
        /// below.
        /// </summary>
        public T CreateTexture<T>(SurfaceFormat format, int width, int height, bool premultipliedAlpha, IntPtr data)
            where T : Texture
        {
            return CreateTexture<T>(format, MipmapArray.Make(format, width, height, data), premultipliedAlpha);
        }

        public T CreateTexture<T>(SurfaceFormat format, MipmapArray mipmapArray, bool premultipliedAlpha) where T : Texture
        {
            // Only Texture2D is built; any other T, such as a cube texture, throws
            // NotSupportedException.
            if (typeof(T) == typeof(Texture2D))
            {
                return new NullTexture2D(this, format, mipmapArray, premultipliedAlpha) as T;
            }
            throw new NotSupportedException();
        }

        public T CreateRenderTarget<T>(SurfaceFormat depthStencilFormat, int width, int height, bool premultiplied) where T : Texture
        {
            // Fills in Rgba8888 as the color format.
            return CreateRenderTarget<T>(SurfaceFormat.Rgba8888, depthStencilFormat, width, height, premultiplied);
        }

        public T CreateRenderTarget<T>(SurfaceFormat format, SurfaceFormat depthStencilFormat, int width, int height, bool premultiplied) where T : Texture
        {
            // Only RenderTarget2D is built; any other T throws NotSupportedException.
            if (typeof(T) == typeof(RenderTarget2D))
            {
                return new NullRenderTarget2D(this, format, depthStencilFormat,
                    MipmapArray.Make(format, width, height), false) as
                    T;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// data is not passed on, so no index contents are kept.
        /// </summary>
        public IndexBufferView CreateIndexBuffer(IndexSize size, int indexCount, BufferUsage usage, IntPtr data)
        {
            return new NullIndexBufferView(this, indexCount, size, usage);
        }

        /// <summary>
        /// As with index buffers, data is not passed on.
        /// </summary>
        public VertexBufferView CreateVertexBuffer(int stride, int vertexCount, BufferUsage usage, IntPtr data)
        {
            return new NullVertexBufferView(this, vertexCount, stride, usage);
        }

        public InputLayout CreateInputLayout(LayoutDescription description, AbstractProgram program)
        {
            return new NullInputLayout(description, program);
        }

        /// <summary>
        /// Disposing the context detaches it from the game view's frame events.
        /// </summary>
        public void Dispose()
        {
            _context.Dispose();
        }

        /// <summary>
        /// Returns the same values on every call, so every device of this type reports identical
        /// limits.
        /// </summary>
        private static GraphicsDeviceInfo GetInfo()
        {
            return new GraphicsDeviceInfo()
            {
                MaxTextureUnit = 8,
                MaxTextureSize = 16384,
                RenderingApi = RenderingApi.Null
            };
        }
    }
}
