/*
 * An abstract backend for the FreeType calls used by the font classes. A platform supplies the
 * implementation through the static Instance, which the shown callers use directly. Most members
 * return an Error code. The Ex methods render a batch of glyphs into a native bitmap, and
 * ExDoneGlyphBatch frees it.
 */
using System;
namespace Evtero.TtfFont
{
    public abstract class FreeTypeNative
    {
        /// <summary>
        /// Must be assigned before any FreeTypeHandle or FreeTypeFont is created, because their
        /// constructors call through it.
        /// </summary>
        internal static FreeTypeNative Instance;

        public abstract Error InitFreeType(out IntPtr alibrary);

        public abstract Error DoneFreeType(IntPtr library);

        public abstract Error NewMemoryFace(IntPtr library, IntPtr fileBase, int fileSize, int faceIndex,
            out IntPtr aface);


        public abstract Error DoneFace(IntPtr face);

        /// <summary>
        /// charWidth and charHeight are in 26.6 fixed point; the resolutions are in dots per inch.
        /// </summary>
        public abstract Error SetCharSize(IntPtr face, int charWidth, int charHeight,
            uint horzResolution, uint vertResolution);

        public abstract uint GetCharIndex(IntPtr face, uint charcode);

        public abstract Error GetKerning(IntPtr face, uint leftGlyph, uint rightGlyph,
            KerningMode kernMode, out Vector akerning);

        public abstract unsafe Error ExGetGlyphBatch(
            IntPtr face,
            GlyphBitmapDescription* bitmapDescription,
            GlyphDescription* glyphDescription, int glyphCount,
            int maxFreeSizeW, int maxFreeSizeH
        );

        public abstract unsafe Error ExGetGlyphBatchStroke(
            IntPtr library, IntPtr face,
            GlyphBitmapDescription* bitmapDescription,
            GlyphDescription* glyphDescription, int glyphCount,
            int maxFreeSizeW, int maxFreeSizeH, int strokeType, float radius
        );

        public abstract unsafe void ExDoneGlyphBatch(GlyphBitmapDescription* bitmapDescription);

        public abstract void GetMetrics(IntPtr face, out FontMetrics fontMetrics);
    }
}
