namespace Evtero.Glyph
{
    public partial class GlyphBlockProvider
    {
        /// <summary>
        /// The text laid out in Bounds: glyph runs are made again when the text, map or parameters
        /// changed, and the block when they or the bounds changed.
        /// </summary>
        public ref readonly GlyphBlock GetGlyphBlock()
        {
            PrepareGlyphLines();
            if ((_boundsDirtyFlags & BoundsDirtyFlags.Bounds1) != 0)
            {
                _boundsDirtyFlags &= ~BoundsDirtyFlags.Bounds1;
                CreateGlyphBlock(in _bounds1, out _glyphBlock1);
            }
            return ref _glyphBlock1;
        }

        /// <summary> The same text laid out in SecondaryBounds. </summary>
        public ref readonly GlyphBlock GetSecondaryGlyphBlock()
        {
            PrepareGlyphLines();
            if ((_boundsDirtyFlags & BoundsDirtyFlags.Bounds2) != 0)
            {
                _boundsDirtyFlags &= ~BoundsDirtyFlags.Bounds2;
                CreateGlyphBlock(in _bounds2, out _glyphBlock2);
            }
            return ref _glyphBlock2;
        }
    }
}
