/*
 * Renders multi-line bitmap-font text through LayeredTextBlockRendererNode. The tokenizer and
 * markup creator go straight to that base rather than into a TextBlockRenderer built here. Glyph
 * maps come from a ContentManagerGlyphMapSource. During initialization the font named by FontName
 * is loaded into the renderer's GlyphMap, and during deinitialization it is cleared. FontName is
 * registered in this class's PropertyMap, which chains to the LayeredTextBlockRendererNode
 * entries.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Utils;
using Evtero.Text;
using Evtero.Renderers;
using Evtero.Glyph;
using System;

namespace Evtero.Scene.V3
{
    public class MultilineBitmapTextNode2 : LayeredTextBlockRendererNode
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
            map.Register<MultilineBitmapTextNode2, string>(
                nameof(FontName),
                (o, v) => o.FontName = v,
                o => o.FontName,
                (string)null
            );
            return LayeredTextBlockRendererNode.RegisterProperties(map);
        }

        /// <summary>
        /// Picks index 0 of the default tokenizer and default markup collections, the same defaults
        /// MultilineBitmapTextNode uses.
        /// </summary>
        public MultilineBitmapTextNode2(Game game, IContentManager manager)
            : this(game, manager, TokenizerCollection.DefaultTokenizer[0], MarkUpCollection.DefaultMarkup[0])
        {
        }
        
        /// <summary>
        /// The base receives the tokenizer and markup creator directly and builds its own renderer
        /// from them.
        /// </summary>
        public MultilineBitmapTextNode2(Game game, IContentManager manager, AbstractTokenizer tokenizer, AbstractMarkupCreator markupCreator) 
            : base(game, tokenizer, markupCreator, new ContentManagerGlyphMapSource(manager))
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Skips loading for a null or empty FontName. The base initializes first here, whereas
            // the async override loads first.
            if (!string.IsNullOrEmpty(FontName))
            {
                TextRenderer.GlyphMap = ContentManager.Load<BitmapGlyphMap>(FontName);
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!string.IsNullOrEmpty(FontName))
            {
                // The font is loaded before the base's async initialization is awaited.
                TextRenderer.GlyphMap = (await ContentManager.LoadAsync<BitmapGlyphMap>(FontName));
            }
            await base.OnInitializeAsync();
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            // Runs after base deinitialization and only drops the reference to the glyph map.
            TextRenderer.GlyphMap = null;
        }
    }
}
