/*
 * Text edit that draws with a bitmap glyph map loaded by FontName through the content manager.
 * FontName is read only at initialization, so it must be set before then, and the map is cleared
 * on deinitialization.
 */
using System;
using Evtero.Components;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Renderers;

namespace Evtero.Scene.V2.Widgets
{
    public class BitmapTextEdit : AbstractTextEdit
    {
        public static readonly PropertyMap PropertyMap
            = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        public String FontName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<BitmapTextEdit, String>("FontName",
                (o, v) => o.FontName = v,
                o => o.FontName);
            return AbstractTextEdit.RegisterProperties(map);
        }

        public BitmapTextEdit(Game game, IContentManager contentManager) : base(game, new TextLineRenderer())
        {
            ContentManager = contentManager;
        }

        public TextLineRenderer NormalTextLineRenderer
        {
            // The cast relies on the renderer being the TextLineRenderer created in the
            // constructor.
            get { return (TextLineRenderer)TextLineRenderer; }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // A null or empty FontName leaves the glyph map unset.
            if (!String.IsNullOrEmpty(FontName))
            {
                NormalTextLineRenderer.GlyphMap = ContentManager.Load<BitmapGlyphMap>(FontName);
            }
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            NormalTextLineRenderer.GlyphMap = null;
        }
    }
}
