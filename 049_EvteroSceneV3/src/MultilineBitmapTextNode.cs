/*
 * Renders multi-line text with a bitmap font, using a TextBlockRenderer built from a tokenizer and
 * a markup creator. Glyph maps are resolved through a ContentManagerGlyphMapSource over the same
 * content manager. On initialization, the font named by FontName is loaded and set as the
 * renderer's GlyphMap. On deinitialization that map is cleared. FontName is registered in this
 * class's PropertyMap, which chains to the TextBlockRendererNode entries.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Utils;
using Evtero.Text;
using Evtero.Renderers;
using Evtero.Glyph;

namespace Evtero.Scene.V3
{
    public class MultilineBitmapTextNode : TextBlockRendererNode
    {
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;
        public string FontName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MultilineBitmapTextNode, string>(
                nameof(FontName),
                (o, v) => o.FontName = v,
                o => o.FontName,
                (string)null
            );
            return TextBlockRendererNode.RegisterProperties(map);
        }

        /// <summary>
        /// Uses the first entry of the default tokenizer collection and the first entry of the
        /// default markup collection.
        /// </summary>
        public MultilineBitmapTextNode(Game game, IContentManager manager)
            : this(game, manager, TokenizerCollection.DefaultTokenizer[0], MarkUpCollection.DefaultMarkup[0])
        {
        }

        /// <summary>
        /// The content manager is used both here for the font and inside the glyph map source
        /// passed to the base.
        /// </summary>
        public MultilineBitmapTextNode(Game game, IContentManager manager, AbstractTokenizer tokenizer, AbstractMarkupCreator markupCreator) 
            : base(game, new TextBlockRenderer(tokenizer, markupCreator), new ContentManagerGlyphMapSource(manager))
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // A null or empty FontName skips loading, leaving GlyphMap as the base set it. The
            // sync path loads after base initialization, while the async path loads before
            // awaiting the base.
            if (!string.IsNullOrEmpty(FontName))
            {
                TextRenderer.GlyphMap = ContentManager.Load<BitmapGlyphMap>(FontName);
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!string.IsNullOrEmpty(FontName))
            {
                TextRenderer.GlyphMap = await ContentManager.LoadAsync<BitmapGlyphMap>(FontName);
            }
            await base.OnInitializeAsync();
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            // Cleared after base deinitialization; only the reference is dropped, and the glyph
            // map is not disposed here.
            TextRenderer.GlyphMap = null;
        }
    }
}
