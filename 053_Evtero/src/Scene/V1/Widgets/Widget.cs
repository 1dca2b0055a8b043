/*
 * Base scene object for styled widgets: it carries an Enable flag with a change event, a content
 * manager and a Style. The style's graphics content is loaded on initialize and unloaded on
 * deinitialize.
 */
using Evtero.Content;
using Evtero.Scene.V1.Widgets.Styles;
using Evtero.Scene.V2;
using System;

namespace Evtero.Scene.V1.Widgets
{
    public abstract class Widget : SceneObject
    {
        private bool enable;
        public event Action<Widget, bool> EnabledChanged;

        protected IContentManager ContentManager;

        public Widget(Game game, IContentManager contentManager, Style style) : base(game)
        {
            enable = true;
            Style = style;
            ContentManager = contentManager;
            // Without an explicit style, the default factory picks one by this object's runtime
            // type. GetType already reports the subclass inside the base constructor, but subclass
            // fields are not yet set, and RenderSupport is read at this point.
            if (Style == null)
            {
                Style = StyleFactory.DefaultFactory.GetStyle(this, contentManager);
            }
        }

        public Widget(Game game, IContentManager contentManager) : this(game, contentManager, null)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            if (Style != null)
            {
                Style.LoadGfxContent();
            }
        }

        protected override void OnDeinitialize()
        {
            // Unloads before base deinitialization, mirroring the load after base initialization.
            if (Style != null)
            {
                Style.UnLoadGfxContent();
            }
            base.OnDeinitialize();
        }

        public bool Enable
        {
            get { return enable; }
            set
            {
                // The event fires only on an actual change.
                if (enable != value)
                {
                    enable = value;
                    DoEnabledChange(enable);
                }
            }
        }

        public void DoEnabledChange(bool enable)
        {
            if (EnabledChanged != null)
            {
                this.EnabledChanged(this, enable);
            }
        }

        public Style Style { get; set; }

        /// <summary>
        /// Returns null when the style is absent or not a T.
        /// </summary>
        public T GetStyle<T>() where T : Style
        {
            return Style as T;
        }
    }
}
