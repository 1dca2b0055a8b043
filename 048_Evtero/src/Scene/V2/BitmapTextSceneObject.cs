/*
 * Text scene object that draws with a bitmap glyph map, loaded by name through a content manager
 * when the object initializes.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
    public class BitmapTextSceneObject : TextRendererSceneObject
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        /// <summary>
        /// Must be set before initialization; OnInitialize reads it once, so later changes do not
        /// reload the glyph map.
        /// </summary>
        public string FontName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<BitmapTextSceneObject, string>(
                "FontName",
                (o, v) => o.FontName = v,
                o => o.FontName,
                null);

            // Chains to TextRendererSceneObject's registration for the inherited entries.
            return TextRendererSceneObject.RegisterProperties(map);
        }

        public BitmapTextSceneObject(Game game, IContentManager manager)
            : base(game, new TextLineRenderer())
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty name leaves the renderer's current glyph map untouched.
            if (!string.IsNullOrEmpty(FontName))
            {
                TextRenderer.GlyphMap = ContentManager.Load<BitmapGlyphMap>(FontName);
            }
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();

            // Cleared after base deinitialization so the renderer no longer references the loaded
            // map.
            TextRenderer.GlyphMap = null;
        }
    }
}
