/*
 * Wraps a TextBlockRenderer as a scene node and exposes its layout settings through a static,
 * name-keyed property map that every instance shares. A glyph map source given at construction is
 * passed to the renderer and disposed along with the node.
 */
using System;
using Evtero.Components;
using Evtero.Glyph;
using Evtero.Renderers;
using Evtero.Text;
using Evtero.Utils;

namespace Evtero.Scene.V3
{
    public class TextBlockRendererNode : AbstractTextRendererNode
    {
        /// <summary>
        /// Filled once by the static initializer; the block-specific names resolve through the
        /// TextBlockRenderer property.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        private readonly IGlyphMapSource _glyphMapSource;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // LineSpacing and LineSpacingF read and write the same value; the int getter
            // truncates, so a spacing of 1.75 reads back as 1 here but as 1.75 through
            // LineSpacingF.
            map.Register<TextBlockRendererNode, int>("LineSpacing", (o, v) => o.TextBlockRenderer.LineSpacing = v,
                o => (int) o.TextBlockRenderer.LineSpacing);
            map.Register<TextBlockRendererNode, float>("LineSpacingF", (o, v) => o.TextBlockRenderer.LineSpacing = v,
                o => o.TextBlockRenderer.LineSpacing);

            map.Register<TextBlockRendererNode, bool>("HorizontalClip", (o, v) => o.TextBlockRenderer.HorizontalClip = v,
                o => o.TextBlockRenderer.HorizontalClip);
            map.Register<TextBlockRendererNode, bool>("VerticalClip", (o, v) => o.TextBlockRenderer.VerticalClip = v,
                o => o.TextBlockRenderer.VerticalClip);
            map.Register<TextBlockRendererNode, bool>("VerticalJustify", (o, v) => o.TextBlockRenderer.VerticalJustify = v,
                o => o.TextBlockRenderer.VerticalJustify);
            map.Register<TextBlockRendererNode, bool>("HorizontalJustify", (o, v) => o.TextBlockRenderer.HorizontalJustify = v,
                o => o.TextBlockRenderer.HorizontalJustify);
            map.Register<TextBlockRendererNode, Size>("FormatBounds", 
                (o, v) => o.TextBlockRenderer.FormatBounds = v,
                o => o.TextBlockRenderer.FormatBounds);
            // Markup and Tokenizer travel as integer codes: the setter picks the entry at that
            // index in the default collection, and the getter reports the current item's IntType.
            map.Register<TextBlockRendererNode, int>("Markup",
                (o, v) => o.TextBlockRenderer.MarkupCreator = MarkUpCollection.DefaultMarkup[v],
                o => ((AbstractItem) o.TextBlockRenderer.MarkupCreator).IntType);
            map.Register<TextBlockRendererNode, int>("Tokenizer",
                (o, v) => o.TextBlockRenderer.Tokenizer = (AbstractTokenizer) TokenizerCollection.DefaultTokenizer[v],
                o => ((AbstractItem) o.TextBlockRenderer.Tokenizer).IntType);
            map.Register<TextBlockRendererNode, bool>("BestFit",
                (o, v) => o.TextBlockRenderer.BestFit = v,
                o => o.TextBlockRenderer.BestFit);
            // Block-specific entries are added first, and then the shared text-renderer entries go
            // into the same map.
            return AbstractTextRendererNode.RegisterProperties(map);
        }

        public TextBlockRendererNode(Game game, TextBlockRenderer renderer) : base(game, renderer)
        {
        }

        public TextBlockRendererNode(Game game, TextBlockRenderer renderer, IGlyphMapSource glyphMapSource)
            : base(game, renderer)
        {
            // Kept on the node so that Dispose can release it; the two-argument constructor leaves
            // it null.
            _glyphMapSource = glyphMapSource;
            renderer.GlyphMapSource = _glyphMapSource;
        }

        public TextBlockRenderer TextBlockRenderer
        {
            get { return (TextBlockRenderer) TextRenderer; }
        }

        protected override void Dispose(bool disposing)
        {
            // The null-conditional call covers nodes built without a glyph map source; it is
            // released only on explicit disposal, before the base cleanup runs.
            if (disposing)
                ((IDisposable) _glyphMapSource)?.Dispose();
            base.Dispose(disposing);
        }
    }
}
