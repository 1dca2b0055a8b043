/*
 * Base for widget renderers: holds the render support, its graphics device and a content manager.
 * It offers load and unload hooks that Widget calls on initialize and deinitialize, and declares
 * the Draw that widgets call with their transform, size and a filled StyleOption.
 */
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Models;

namespace Evtero.Scene.V1.Widgets.Styles
{
    public abstract class Style
    {
        private readonly IGraphicsDevice _device;
        private readonly RenderSupport _renderSupport;
        private readonly IContentManager _manager;

        public IGraphicsDevice GraphicsDevice
        {
            get { return _device; }
        }

        public IContentManager ContentManager
        {
            get { return _manager; }
        }

        public RenderSupport RenderSupport
        {
            get { return _renderSupport; }
        }

        protected Style(RenderSupport renderSupport, IContentManager manager)
        {
            _renderSupport = renderSupport;
            // The device is read from renderSupport once, here.
            _device = renderSupport.GraphicsDevice;
            _manager = manager;
        }

        public virtual void LoadGfxContent()
        {
        }

        public virtual void UnLoadGfxContent()
        {
        }

        public abstract void Draw(TransformModel model, Size size, StyleOption styleOption, RenderContext renderContext);
    }
}
