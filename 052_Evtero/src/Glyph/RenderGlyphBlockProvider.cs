/*
 * Wraps a GlyphBlockProvider for rendering, and every Changed event from that provider sets this
 * provider's Params dirty flag, so its render block is marked out of date whenever the glyph
 * block's inputs change.
 */
using Evtero.Components;

namespace Evtero.Glyph
{
    public partial class RenderGlyphBlockProvider : BaseRenderGlyphProvider
    {
        private readonly GlyphBlockProvider _glyphBlockProvider;

        private RenderGlyphBlock _renderGlyphBlock;

        // =============================================================================================================

        public RenderGlyphBlockProvider(GlyphBlockProvider glyphBlockProvider)
        {
            _glyphBlockProvider = glyphBlockProvider;

            _glyphBlockProvider.Changed += () =>
            {
                _dirtyFlags |= DirtyFlags.Params;
            };
        }
    }
}
