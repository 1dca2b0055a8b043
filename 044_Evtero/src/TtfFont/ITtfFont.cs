/*
 * A disposable TrueType font at a settable size. It maps characters to indices, reports metrics
 * and kerning, and renders glyph batches into bitmaps that are later given to FreeGlyphBatch.
 */
using System;

namespace Evtero.TtfFont
{
    public interface ITtfFont : IDisposable
    {
        Int32 Size { get; set; }

        /// <summary>
        /// Returned by readonly reference, so callers can read the metrics in place but cannot
        /// modify them through it.
        /// </summary>
        ref readonly FontMetrics Metrics { get; }

        UInt32 GetCharIndex(Int32 first);

        Int32 GetKerningValue(Int32 first, Int32 second);

        void RenderGlyphBatch(GlyphDescription[] glyphDescriptions, in Size maxFreeSize, out GlyphBitmapDescription description);
        void RenderGlyphBatchStroke(GlyphDescription[] glyphDescriptions, in Size maxFreeSize, StrokeType type, Single radius, out GlyphBitmapDescription description);

        void FreeGlyphBatch(in GlyphBitmapDescription bitmapDescription);
    }
}
