/*
 * Binds FreeType through P/Invoke and exposes face setup, sizing, kerning, glyph lookup, batch
 * glyph rendering and font metrics. The batch calls first try the FT_EX_* extension exports. The
 * first time one is missing, a shared static flag switches all later batch renders and releases to
 * the managed FreeTypeGlyphBatch. GetMetrics reads the face and size records directly from
 * FreeType's memory and converts their fixed-point values to pixels, so its results reflect the
 * char size last set on the face.
 */
using System;
using System.Runtime.InteropServices;
using Evtero.TtfFont;
using Evtero.Utils;

namespace Evtero.Internal.NativeBindings.FreeType
{
    public class FreeTypeNativeImpl : FreeTypeNative
    {
        private const string FreetypeDll = "libfreetype.so";
        const CallingConvention CallConvention = CallingConvention.Cdecl;

        [DllImport(FreetypeDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FT_Library_Version(IntPtr library, out int amajor, out int aminor, out int apatch);

        [DllImport(FreetypeDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Error FT_Init_FreeType(out IntPtr alibrary);

        [DllImport(FreetypeDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Error FT_Done_FreeType(IntPtr library);

        [DllImport(FreetypeDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Error FT_New_Memory_Face(IntPtr library, IntPtr file_base, int file_size, int face_index, out IntPtr aface);

        [DllImport(FreetypeDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Error FT_Done_Face(IntPtr face);

        [DllImport(FreetypeDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern unsafe Error FT_Set_Char_Size(IntPtr face, int char_width, int char_height, uint horz_resolution, uint vert_resolution);

        [DllImport(FreetypeDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Error FT_Get_Kerning(IntPtr face, uint left_glyph, uint right_glyph, KerningMode kern_mode, out Vector akerning);

        [DllImport(FreetypeDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint FT_Get_Char_Index(IntPtr face, uint charcode);

        [DllImport(FreetypeDll, CallingConvention = CallingConvention.Cdecl)]
        unsafe static internal extern Error FT_EX_Get_GlyphBatch(IntPtr face, GlyphBitmapDescription* bitmapDescription, GlyphDescription* glyphDescription, int glyphCount, int maxFreeSizeW, int maxFreeSizeH);

        [DllImport(FreetypeDll, CallingConvention = CallingConvention.Cdecl)]
        unsafe static internal extern Error FT_EX_Get_GlyphBatchStroke(IntPtr library, IntPtr face, GlyphBitmapDescription* bitmapDescription, GlyphDescription* glyphDescription, int glyphCount, int maxFreeSizeW, int maxFreeSizeH, int strokeType, float radius);

        [DllImport(FreetypeDll, CallingConvention = CallingConvention.Cdecl)]
        unsafe static internal extern void FT_EX_Done_GlyphBatch(GlyphBitmapDescription* bitmapDescription);
        /// <summary> Set once the engine's FT_EX_* batch calls turn out missing from the loaded FreeType. </summary>
        private static bool _managedBatch;

        public override Error InitFreeType(out IntPtr library)
        {
            return FT_Init_FreeType(out library);
        }

        public override Error DoneFreeType(IntPtr library)
        {
            return FT_Done_FreeType(library);
        }

        public override Error NewMemoryFace(IntPtr library, IntPtr fileBase, int fileSize, int faceIndex, out IntPtr aface)
        {
            return FT_New_Memory_Face(library, fileBase, fileSize, faceIndex, out aface);
        }

        public override Error DoneFace(IntPtr face)
        {
            return FT_Done_Face(face);
        }

        public override Error SetCharSize(IntPtr face, int charWidth, int charHeight, uint horzResolution, uint vertResolution)
        {
            return FT_Set_Char_Size(face, charWidth, charHeight, horzResolution, vertResolution);
        }

        public override uint GetCharIndex(IntPtr face, uint charcode)
        {
            return FT_Get_Char_Index(face, charcode);
        }

        public override Error GetKerning(IntPtr face, uint leftGlyph, uint rightGlyph, KerningMode kernMode,
            out Vector akerning)
        {
            return FT_Get_Kerning(face, leftGlyph, rightGlyph, kernMode, out akerning);
        }

        /// <summary>
        /// Once _managedBatch is set, the native export is never tried again. The catch covers only
        /// a missing entry point, so an error the native batch returns comes back as its Error
        /// result.
        /// </summary>
        public override unsafe Error ExGetGlyphBatch(IntPtr face, GlyphBitmapDescription* bitmapDescription, GlyphDescription* glyphDescription,
            int glyphCount, int maxFreeSizeW, int maxFreeSizeH)
        {
            if (_managedBatch)
                return FreeTypeGlyphBatch.Render(face, bitmapDescription, glyphDescription, glyphCount, maxFreeSizeW, maxFreeSizeH);
            try
            {
                return FT_EX_Get_GlyphBatch(face, bitmapDescription, glyphDescription, glyphCount, maxFreeSizeW, maxFreeSizeH);
            }
            catch (EntryPointNotFoundException)
            {
                // A stock FreeType: the engine's batch extension is not in it.
                _managedBatch = true;
                return FreeTypeGlyphBatch.Render(face, bitmapDescription, glyphDescription, glyphCount, maxFreeSizeW, maxFreeSizeH);
            }
        }

        /// <summary>
        /// Follows the same fallback as ExGetGlyphBatch and sets the same flag. A missing stroke
        /// export therefore also moves the plain batch and the release onto the managed path.
        /// </summary>
        public override unsafe Error ExGetGlyphBatchStroke(IntPtr library, IntPtr face, GlyphBitmapDescription* bitmapDescription, GlyphDescription* glyphDescription,
            int glyphCount, int maxFreeSizeW, int maxFreeSizeH, int strokeType, float radius)
        {
            if (_managedBatch)
                return FreeTypeGlyphBatch.RenderStroke(library, face, bitmapDescription, glyphDescription, glyphCount, maxFreeSizeW, maxFreeSizeH, strokeType, radius);
            try
            {
                return FT_EX_Get_GlyphBatchStroke(library, face, bitmapDescription, glyphDescription, glyphCount, maxFreeSizeW, maxFreeSizeH, strokeType, radius);
            }
            catch (EntryPointNotFoundException)
            {
                _managedBatch = true;
                return FreeTypeGlyphBatch.RenderStroke(library, face, bitmapDescription, glyphDescription, glyphCount, maxFreeSizeW, maxFreeSizeH, strokeType, radius);
            }
        }

        /// <summary>
        /// Picks the releaser from the flag's current value.
        /// </summary>
        public override unsafe void ExDoneGlyphBatch(GlyphBitmapDescription* bitmapDescription)
        {
            if (_managedBatch)
                FreeTypeGlyphBatch.Done(bitmapDescription);
            else
                FT_EX_Done_GlyphBatch(bitmapDescription);
        }

        /// <summary>
        /// Precondition: face is a live FT_Face whose size record holds the wanted char size,
        /// normally from SetCharSize. Nothing is checked.
        /// </summary>
        public override unsafe void GetMetrics(IntPtr face, out FontMetrics fontMetrics)
        {
            var ftFace = (FaceRec*)(void*)face;
            var size = (SizeRec*)(void*)ftFace->size;

            // Size metrics are 26.6 fixed point, so dividing by 64 gives pixels; a height of 1152
            // becomes 18.
            fontMetrics.LineHeight = MathHelper.Round((int)size->metrics.height / 64f);
            fontMetrics.Ascender = MathHelper.Round((int)size->metrics.ascender / 64f);
            fontMetrics.Descender = MathHelper.Round((int)size->metrics.descender / 64f);
            // Descender is negative, so height plus descender places the baseline down from the
            // top of the line. For example, 1152 and -256 give 896, which is 14 pixels.
            fontMetrics.BaseLine = MathHelper.Round(((int)size->metrics.height + (int)size->metrics.descender) / 64f);
            // underline_position is in font units and y_scale is 16.16 fixed point. Their product
            // over 65536 is in 26.6 units, and 4194304 is 65536 times 64, so a single division
            // yields pixels.
            fontMetrics.UnderLine = MathHelper.Round(ftFace->underline_position * (int)size->metrics.y_scale / 4194304f);
            // Uses the same scaling as the underline position but is left unrounded, so a thin
            // line keeps a fractional thickness.
            fontMetrics.LineThickness = ftFace->underline_thickness * (int)size->metrics.y_scale / 4194304f;
        }
    }
}
