/*
 * A bitmap-font version of the text field: it loads the BitmapGlyphMap named by FontName through
 * the content manager and sets it as the renderer's glyph map. The font is loaded when the node
 * initialises and cleared on teardown. FontName must therefore be set before initialisation, and a
 * null or empty name leaves GlyphMap unchanged.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Renderers;
using System.Threading.Tasks;

namespace Evtero.Scene.V3.Widgets
{
    public class BitmapTextEditNode : AbstractTextEditNode
    {
        public readonly IContentManager ContentManager;
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public string FontName;

        public override PropertyMap GetPropertyMap()
        {
            return BitmapTextEditNode.PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<BitmapTextEditNode, string>("FontName", (o, v) => o.FontName = v, o => o.FontName, (string)null);
            // Chains into AbstractTextEditNode, so this map holds FontName plus every entry of the
            // text field and WidgetNode.
            return AbstractTextEditNode.RegisterProperties(map);
        }

        public BitmapTextEditNode(Game game, IContentManager contentManager, int capacity)
            : base(game, capacity)
        {
            ContentManager = contentManager;
        }

        protected override void OnInitialize()
        {
            // The synchronous path loads the font after the base initialises, while the
            // asynchronous path loads it before awaiting the base.
            base.OnInitialize();
            if(!string.IsNullOrEmpty(FontName))
            {
                TextLineRenderer.GlyphMap = (AbstractGlyphMap)ContentManager.Load<BitmapGlyphMap>(FontName);
            }          
        }

        protected override async Task OnInitializeAsync()
        {
            if (!string.IsNullOrEmpty(FontName))
            {
                TextLineRenderer.GlyphMap = (AbstractGlyphMap)( await ContentManager.LoadAsync<BitmapGlyphMap>(FontName) );
            }
            await base.OnInitializeAsync();
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            // The base teardown runs first, then the glyph map reference is dropped. A later
            // initialisation loads it again from FontName.
            TextLineRenderer.GlyphMap = null;
        }
    }
}
