/*
 * Wraps one native font face, created from an in-memory font buffer through the FreeTypeNative
 * backend. The font holds a reference on the shared FreeTypeHandle library. On disposal it frees
 * the face first, then releases that reference. Setting Size reconfigures the face and refreshes
 * the cached metrics. Character lookup and kerning go straight to the backend. Glyph batches are
 * rasterised into a native bitmap description, which FreeGlyphBatch later passes back to the
 * backend's ExDoneGlyphBatch.
 */
using Evtero.Utils;

namespace Evtero.TtfFont
{
    public sealed class FreeTypeFont : Disposable, ITtfFont
    {
        /// <summary>
        /// The size the constructor applies. Changing it affects only fonts created afterwards.
        /// </summary>
        public static int DefaultFontSize = 16;

        private readonly System.IntPtr _pFace;
        private readonly FreeTypeHandle _freeTypeLib;

        private FontMetrics _metrics;
        private int _size;

        public FreeTypeFont(FreeTypeHandle freeTypeLib, System.IntPtr fontData, int fontDataLen)
        {
            _freeTypeLib = freeTypeLib;
            _freeTypeLib.AddReference();

            // Face index 0 is passed, so only the first face in the buffer is loaded.
            FreeTypeNative.Instance.NewMemoryFace(freeTypeLib.Handle, fontData, fontDataLen, 0, out _pFace);
            // Goes through the setter, which applies the size because _size starts at 0.
            Size = DefaultFontSize;
        }

        public int Size
        {
            get
            {
                return _size;
            }
            set
            {
                // Setting the current value again skips the native calls.
                if (_size != value)
                {
                    _size = value;
                    // FreeType character sizes are 26.6 fixed point, hence the shift: 16 becomes
                    // 1024. A width of 0 means "same as height", and 72 dpi makes one point equal
                    // one pixel.
                    FreeTypeNative.Instance.SetCharSize(_pFace, 0, _size << 6, 0, 72);
                    FreeTypeNative.Instance.GetMetrics(_pFace, out _metrics);
                }
            }
        }

        /// <summary>
        /// Returned by readonly reference to avoid copying the struct. The value changes whenever
        /// Size changes.
        /// </summary>
        public ref readonly FontMetrics Metrics => ref _metrics;

        public uint GetCharIndex(int first)
        {
            return FreeTypeNative.Instance.GetCharIndex(_pFace, (uint)first);
        }

        public int GetKerningValue(int first, int second)
        {
            // Character codes are mapped to glyph indices first, because kerning is looked up
            // between glyphs.
            uint glyph1 = FreeTypeNative.Instance.GetCharIndex(_pFace, (uint)first);
            uint glyph2 = FreeTypeNative.Instance.GetCharIndex(_pFace, (uint)second);

            Vector value;
            FreeTypeNative.Instance.GetKerning(_pFace, glyph1, glyph2, KerningMode.KerningDefault, out value);

            // The kerning x value is 26.6 fixed point. The arithmetic shift floors it to whole
            // pixels, so -130 becomes -3.
            return value.x >> 6;
        }

        public void FreeGlyphBatch(in GlyphBitmapDescription description)
        {
            unsafe
            {
                // The description is pinned so the backend receives a stable pointer to it.
                fixed (GlyphBitmapDescription* pDescription = &description)
                {
                    FreeTypeNative.Instance.ExDoneGlyphBatch(pDescription);
                }
            }
        }

        public void RenderGlyphBatch(GlyphDescription[] glyphDescriptions, in Size maxFreeSize, out GlyphBitmapDescription description)
        {
            // Buffer is zeroed before the native call fills the description.
            description.Buffer = System.IntPtr.Zero;
            unsafe
            {
                // Pins both the output description and the glyph array. Indexing element 0 means
                // an empty array throws IndexOutOfRangeException.
                fixed (GlyphBitmapDescription* pBitmapDescription = &description)
                fixed (GlyphDescription* pGlyphDescriptions = &glyphDescriptions[0])
                {
                    FreeTypeNative.Instance.ExGetGlyphBatch(_pFace, pBitmapDescription,
                        pGlyphDescriptions, glyphDescriptions.Length, maxFreeSize.Width, maxFreeSize.Height);
                }
            }
        }

        public void RenderGlyphBatchStroke(GlyphDescription[] glyphDescriptions, in Size maxFreeSize,
            StrokeType type, float radius, out GlyphBitmapDescription description)
        {
            description.Buffer = System.IntPtr.Zero;
            unsafe
            {
                fixed (GlyphBitmapDescription* pBitmapDescription = &description)
                fixed (GlyphDescription* pGlyphDescriptions = &glyphDescriptions[0])
                {
                    // Stroking also takes the library handle, and passes the stroke type as its
                    // integer value.
                    FreeTypeNative.Instance.ExGetGlyphBatchStroke(_freeTypeLib.Handle, _pFace, pBitmapDescription,
                        pGlyphDescriptions, glyphDescriptions.Length,
                        maxFreeSize.Width, maxFreeSize.Height, (int)type, radius);
                }
            }
        }

        #region Disposable

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The face is freed before the library reference is released.
                FreeTypeNative.Instance.DoneFace(_pFace);

                _freeTypeLib.Release();
            }
        }

        #endregion

        #region ITtfFont

        /// <summary>
        /// The explicit interface members forward to the public methods of the same name.
        /// </summary>
        void ITtfFont.RenderGlyphBatch(GlyphDescription[] glyphDescriptions, in Size maxFreeSize, out GlyphBitmapDescription description)
        {
            RenderGlyphBatch(glyphDescriptions, in maxFreeSize, out description);
        }

        void ITtfFont.RenderGlyphBatchStroke(GlyphDescription[] glyphDescriptions, in Size maxFreeSize,
            StrokeType type, float radius, out GlyphBitmapDescription description)
        {
            RenderGlyphBatchStroke(glyphDescriptions, in maxFreeSize, type, radius, out description);
        }

        void ITtfFont.FreeGlyphBatch(in GlyphBitmapDescription bitmapDescription)
        {
            FreeGlyphBatch(in bitmapDescription);
        }

        #endregion
    }
}
