/*
 * Multiline text object whose bitmap glyph map is loaded by FontName during initialization and
 * cleared during deinitialization. Tokenizing and markup come from the objects given to the
 * constructor, or from the first default entries when none are given.
 */
using Evtero.Content;
using Evtero.Text;
using Evtero.Components;
using Evtero.Glyph;

namespace Evtero.Scene.V2
{
    public class MultilineBitmapTextSceneObject : MultilineTextRendererSceneObject
    {
        #region Static component stuff
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            // The default is null, so OnInitialize loads no font until a name is set.
            map.Register<MultilineBitmapTextSceneObject, string>("FontName", (o, v) => o.FontName = v, (o) => o.FontName, default(string));
            return MultilineTextRendererSceneObject.RegisterProperties(map);
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        #endregion

        public readonly IContentManager ContentManager;
        public string FontName;

        /// <summary>
        /// Uses entry 0 of the default tokenizer and markup collections.
        /// </summary>
        public MultilineBitmapTextSceneObject(Game game, IContentManager manager) : this(game, manager, TokenizerCollection.DefaultTokenizer[0], MarkUpCollection.DefaultMarkup[0])
        {
        }

        public MultilineBitmapTextSceneObject(Game game, IContentManager manager, AbstractTokenizer tokenizer, AbstractMarkupCreator markupCreator) : base(game, tokenizer, markupCreator)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Skipped for a null or empty name, which leaves the current GlyphMap unchanged.
            if (!string.IsNullOrEmpty(FontName))
                TextRenderer.GlyphMap = ContentManager.Load<BitmapGlyphMap>(FontName);
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();

            // Cleared on every deinitialize, whether or not a font was loaded.
            TextRenderer.GlyphMap = null;
        }
    }
}
