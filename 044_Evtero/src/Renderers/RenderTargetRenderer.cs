/*
 * Base for objects that draw into their own offscreen render target and expose it as a texture.
 * Initialize creates the target, takes a reference on it, raises TextureReady and subscribes to
 * the device's DeviceReady event. Deinitialize releases that reference and unsubscribes. Render
 * calls the subclass's DoRender on every frame in EveryFrame mode; in any other mode it runs only
 * while Dirty is set. Dirty is set by construction, by Initialize, by each Mode change and by each
 * DeviceReady event.
 */
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Utils;
using System;

namespace Evtero.Renderers
{
    public abstract class RenderTargetRenderer : IRenderTargetRenderer, ITextureSource
    {
        private RenderTargetRendererMode _mode;
        protected readonly RenderSupport RenderSupport;
        protected readonly RasterizerContext RasterizerContext;
        protected RenderTarget2D RenderTarget;
        public bool Dirty;
        public SurfaceFormat DepthStencilFormat;
        public bool Premultiplied;
        public Size Size;

        public event Action<Texture2D> TextureReady;

        protected abstract void DoRender(RenderContext renderContext);

        protected RenderTargetRenderer(RenderSupport renderSupport)
        {
            Dirty = true;

            _mode = RenderTargetRendererMode.EveryFrame;
            RenderSupport = renderSupport;
            RasterizerContext = new
                RasterizerContext(RenderSupport.RasterizerStatesManager.ScissorDisableViewPortDisable);

            Premultiplied = true;
        }

        public RenderTargetRendererMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                Dirty = true;
            }
        }

        public RenderTarget2D TargetTexture => RenderTarget;

        public virtual void Initialize()
        {
            Dirty = true;

            // When Size.IsValueZero reports a zero size, the target is created as 1x1 instead.
            if (Size.IsValueZero(ref Size))
            {
                Size = new Size(1, 1);
            }

            RenderTarget = RenderSupport.GraphicsDevice.CreateRenderTarget<RenderTarget2D>(DepthStencilFormat, Size.Width, Size.Height, Premultiplied);

            // Balanced by the Release call in Deinitialize.
            RenderTarget.AddReference();

            if (TextureReady != null)
            {
                TextureReady(RenderTarget);
            }

            // A device-ready notification marks the content dirty, so the next Render redraws it
            // even when the mode is not EveryFrame.
            RenderSupport.GraphicsDevice.DeviceReady += Device_GraphicsContextualReady;
        }

        public virtual void Deinitialize()
        {
            RenderTarget.Release();
            RenderSupport.GraphicsDevice.DeviceReady -= Device_GraphicsContextualReady;
        }

        public void Render(RenderContext renderContext)
        {
            if (_mode == RenderTargetRendererMode.EveryFrame ||
                Dirty)
            {
                DoRender(renderContext);
                // Cleared only after DoRender returns, so an exception thrown there leaves Dirty
                // set for the next frame.
                Dirty = false;
            }
        }

        private void Device_GraphicsContextualReady()
        {
            Dirty = true;
        }
    }
}
