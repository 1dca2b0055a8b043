/*
 * Render and RenderStroke both lead to the private Render, which first fetches each glyph as a
 * managed GlyphImage through RenderPlain or RenderStroked and places it in the atlas. It then
 * allocates and fills the atlas and writes each glyph's metrics and atlas offsets into its
 * GlyphDescription. The record structs mirror FreeType's memory layout, so the glyph slot and
 * bitmap glyphs can be read in place. The atlas buffer is unmanaged memory owned by the caller,
 * which must give it back through Done.
 */
using System;
using System.Runtime.InteropServices;
using Evtero.TtfFont;

namespace Evtero.Internal.NativeBindings.FreeType
{
	/// <summary>
	/// The engine's glyph batch, for FreeType builds that lack its FT_EX_* entry points: each glyph
	/// is rendered with FT_Load_Glyph into an 8-bit coverage bitmap, and the bitmaps are packed in
	/// rows into one atlas no wider than maxFreeSizeW; stroked batches go through FreeType's stroker.
	/// </summary>
	internal static unsafe class FreeTypeGlyphBatch
	{
		/// <summary>
		/// Values of FT_LOAD_RENDER, FT_LOAD_NO_BITMAP, FT_RENDER_MODE_NORMAL,
		/// FT_STROKER_LINECAP_ROUND and FT_STROKER_LINEJOIN_ROUND. They must keep these numbers,
		/// since they are passed straight to FreeType.
		/// </summary>
		private const int LoadRender = 1 << 2;
		private const int LoadNoBitmap = 1 << 3;
		private const int RenderModeNormal = 0;
		private const int StrokerLineCapRound = 1;
		private const int StrokerLineJoinRound = 0;
		/// <summary>
		/// Pixels of zero coverage left between glyphs and along the atlas's top and left edges.
		/// </summary>
		private const int Padding = 1;

		[DllImport("libfreetype.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern Error FT_Load_Glyph(IntPtr face, uint glyphIndex, int loadFlags);

		[DllImport("libfreetype.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern Error FT_Get_Glyph(IntPtr slot, out IntPtr glyph);

		[DllImport("libfreetype.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FT_Done_Glyph(IntPtr glyph);

		/// <summary>
		/// With destroy set, FreeType frees the old glyph and stores the new one through the ref,
		/// so the caller keeps only one glyph to free.
		/// </summary>
		[DllImport("libfreetype.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern Error FT_Glyph_To_Bitmap(ref IntPtr glyph, int renderMode, IntPtr origin, byte destroy);

		[DllImport("libfreetype.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern Error FT_Stroker_New(IntPtr library, out IntPtr stroker);

		[DllImport("libfreetype.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FT_Stroker_Set(IntPtr stroker, nint radius, int lineCap, int lineJoin, nint miterLimit);

		[DllImport("libfreetype.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FT_Stroker_Done(IntPtr stroker);

		[DllImport("libfreetype.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern Error FT_Glyph_Stroke(ref IntPtr glyph, IntPtr stroker, byte destroy);

		[DllImport("libfreetype.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern Error FT_Glyph_StrokeBorder(ref IntPtr glyph, IntPtr stroker, byte inside, byte destroy);

		/// <summary>FT_BitmapGlyphRec: the glyph record (library, class, format, advance), left, top, then the FT_Bitmap.</summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct BitmapGlyphRec
		{
			public IntPtr library;
			public IntPtr clazz;
			public int format;
			public nint advance_x;
			public nint advance_y;
			/// <summary>
			/// FreeType's bitmap bearings: left runs from the pen origin to the first column, and
			/// top runs upward from the baseline to the first row.
			/// </summary>
			public int left;
			public int top;
			public uint rows;
			public uint width;
			public int pitch;
			public IntPtr buffer;
			public ushort num_grays;
			public byte pixel_mode;
			public byte palette_mode;
			public IntPtr palette;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct GlyphSlotRec
		{
			public IntPtr library;
			public IntPtr face;
			public IntPtr next;
			public uint glyph_index;
			public IntPtr generic_data;
			public IntPtr generic_finalizer;
			public nint metrics_width, metrics_height;
			public nint metrics_horiBearingX, metrics_horiBearingY, metrics_horiAdvance;
			public nint metrics_vertBearingX, metrics_vertBearingY, metrics_vertAdvance;
			public nint linearHoriAdvance;
			public nint linearVertAdvance;
			public nint advance_x;
			public nint advance_y;
			public uint format;
			// FT_Bitmap holds a pointer, so it starts on an 8-byte boundary.
			public uint bitmap_align;
			public uint bitmap_rows;
			public uint bitmap_width;
			public int bitmap_pitch;
			public IntPtr bitmap_buffer;
			public ushort bitmap_num_grays;
			public byte bitmap_pixel_mode;
			public byte bitmap_palette_mode;
			public IntPtr bitmap_palette;
			public int bitmap_left;
			public int bitmap_top;
		}

		/// <summary>
		/// The batch of the plain glyphs.
		/// </summary>
		public static Error Render(IntPtr face, GlyphBitmapDescription* bitmapDescription, GlyphDescription* glyphs, int glyphCount, int maxWidth, int maxHeight)
			=> Render(IntPtr.Zero, face, bitmapDescription, glyphs, glyphCount, maxWidth, maxHeight, 0, 0f);

		/// <summary>
		/// The batch of the stroked glyphs: each outline goes through FreeType's stroker with the radius
		/// in pixels, its outer border for OutSide, inner border for Inside, both for the other types.
		/// </summary>
		public static Error RenderStroke(IntPtr library, IntPtr face, GlyphBitmapDescription* bitmapDescription, GlyphDescription* glyphs, int glyphCount,
			int maxWidth, int maxHeight, int strokeType, float radius)
			=> Render(library, face, bitmapDescription, glyphs, glyphCount, maxWidth, maxHeight, strokeType, radius);

		/// <summary>
		/// A zero library means no stroker, and the glyphs are rendered plainly. The face's active
		/// size supplies the metrics, so a size must be set on it before the call.
		/// </summary>
		private static Error Render(IntPtr library, IntPtr face, GlyphBitmapDescription* bitmapDescription, GlyphDescription* glyphs, int glyphCount,
			int maxWidth, int maxHeight, int strokeType, float radius)
		{
			var faceRec = (FaceRec*)face;
			var size = (SizeRec*)faceRec->size;
			// FreeType metrics are 26.6 fixed point and descender is negative, so height plus
			// descender gives the baseline's depth below the line top. For example, height 1216
			// and descender -320 give baseLine round(896/64) = 14 and lineHeight 19.
			int baseLine = (int)Math.Round(((long)size->metrics.height + (long)size->metrics.descender) / 64.0);
			int lineHeight = (int)Math.Round((long)size->metrics.height / 64.0);

			IntPtr stroker = IntPtr.Zero;
			if (library != IntPtr.Zero)
			{
				Error strokerError = FT_Stroker_New(library, out stroker);
				if (strokerError != Error.Ok)
				{
					return strokerError;
				}
				// The radius becomes 26.6 fixed point, so 1.5 pixels gives 96. The miter limit
				// only matters for miter joins, not for the round join used here.
				FT_Stroker_Set(stroker, (nint)Math.Round(radius * 64.0f), StrokerLineCapRound, StrokerLineJoinRound, 0);
			}

			// First pass: each glyph's coverage bitmap, and its place in the atlas.
			var images = new GlyphImage[glyphCount];
			int x = Padding, y = Padding, rowHeight = 0, width = 0;
			try
			{
				for (int i = 0; i < glyphCount; i++)
				{
					GlyphDescription* g = glyphs + i;
					Error error = stroker == IntPtr.Zero
						? RenderPlain(face, (uint)g->CharIndex, out images[i])
						: RenderStroked(face, (uint)g->CharIndex, stroker, strokeType, out images[i]);
					if (error != Error.Ok)
					{
						return error;
					}
					int w = images[i].Width;
					int h = images[i].Rows;
					// Shelf packing: a glyph that would cross maxWidth starts a new row below the
					// tallest glyph of the current one. A glyph on an empty row is placed even if
					// it is wider than maxWidth. For example, with maxWidth 32, three glyphs 10
					// wide go at x 1 and 12, and the third wraps to x 1, because 23 + 10 + 1 = 34.
					if (x + w + Padding > maxWidth && x > Padding)
					{
						x = Padding;
						y += rowHeight + Padding;
						rowHeight = 0;
					}
					g->OffsetInBitmapX = x;
					g->OffsetInBitmapY = y;
					x += w + Padding;
					rowHeight = Math.Max(rowHeight, h);
					width = Math.Max(width, x);
				}
			}
			finally
			{
				if (stroker != IntPtr.Zero)
				{
					FT_Stroker_Done(stroker);
				}
			}
			// The height is the last row plus padding, capped at maxHeight, and both sizes are at
			// least 1, so zero glyphs still give a 1-byte-wide atlas. Pixels that fall past these
			// bounds are not copied in the second pass.
			int height = Math.Min(y + rowHeight + Padding, Math.Max(maxHeight, 1));
			width = Math.Max(Math.Min(width, maxWidth), 1);

			// Cleared so that gaps and padding have zero coverage. Done frees this buffer.
			byte* atlas = (byte*)Marshal.AllocHGlobal(width * height);
			new Span<byte>(atlas, width * height).Clear();

			// Second pass: copy each bitmap where the first pass put it.
			for (int i = 0; i < glyphCount; i++)
			{
				GlyphDescription* g = glyphs + i;
				GlyphImage image = images[i];
				g->GlyphSizeWidth = image.Width;
				g->GlyphSizeHeight = image.Rows;
				g->GlyphOffsetX = image.Left;
				// Turns FreeType's baseline-up top into rows down from the line's top. For
				// example, baseLine 14 and top 10 give 4.
				g->GlyphOffsetY = baseLine - image.Top;
				g->GlyphDimensionWidth = image.Advance;
				g->GlyphDimensionHeight = lineHeight;
				for (int row = 0; row < image.Rows && g->OffsetInBitmapY + row < height; row++)
				{
					byte* to = atlas + (g->OffsetInBitmapY + row) * width + g->OffsetInBitmapX;
					for (int col = 0; col < image.Width && g->OffsetInBitmapX + col < width; col++)
					{
						to[col] = image.Pixels[row * image.Width + col];
					}
				}
			}

			bitmapDescription->Rows = height;
			bitmapDescription->Width = width;
			// One byte per pixel with rows packed end to end, so the pitch equals the width.
			bitmapDescription->Pitch = width;
			bitmapDescription->Buffer = (IntPtr)atlas;
			return Error.Ok;
		}

		/// <summary>
		/// A glyph's coverage held in managed memory, row-major with Width bytes per row, together
		/// with its bearings and its advance in whole pixels.
		/// </summary>
		private struct GlyphImage
		{
			public byte[] Pixels;
			public int Width, Rows, Left, Top, Advance;
		}

		/// <summary>
		/// Reads one byte per pixel and drops any row padding the pitch adds, so the FreeType
		/// buffer can be reused once this returns.
		/// </summary>
		private static GlyphImage Copy(byte* buffer, uint rows, uint width, int pitch, int left, int top, int advance)
		{
			var image = new GlyphImage
			{
				Width = (int)width, Rows = (int)rows, Left = left, Top = top, Advance = advance,
				Pixels = new byte[(int)width * (int)rows]
			};
			for (int row = 0; row < image.Rows; row++)
			{
				// A negative pitch means the rows are stored bottom up: row 0 is still the top one.
				byte* from = pitch >= 0 ? buffer + row * pitch : buffer + (image.Rows - 1 - row) * -pitch;
				for (int col = 0; col < image.Width; col++)
				{
					image.Pixels[row * image.Width + col] = from[col];
				}
			}
			return image;
		}

		private static Error RenderPlain(IntPtr face, uint glyphIndex, out GlyphImage image)
		{
			image = default;
			// FT_LOAD_RENDER loads and renders into the face's single glyph slot. The next load
			// overwrites that slot, so the bitmap is copied at once.
			Error error = FT_Load_Glyph(face, glyphIndex, LoadRender);
			if (error != Error.Ok)
			{
				return error;
			}
			var slot = (GlyphSlotRec*)((FaceRec*)face)->glyph;
			image = Copy((byte*)slot->bitmap_buffer, slot->bitmap_rows, slot->bitmap_width, slot->bitmap_pitch,
				slot->bitmap_left, slot->bitmap_top, (int)((long)slot->advance_x >> 6));
			return Error.Ok;
		}

		private static Error RenderStroked(IntPtr face, uint glyphIndex, IntPtr stroker, int strokeType, out GlyphImage image)
		{
			image = default;
			// FT_LOAD_NO_BITMAP skips embedded bitmaps so that an outline is loaded, which the
			// stroker needs.
			Error error = FT_Load_Glyph(face, glyphIndex, LoadNoBitmap);
			if (error != Error.Ok)
			{
				return error;
			}
			var slot = (GlyphSlotRec*)((FaceRec*)face)->glyph;
			// The advance comes from the unstroked glyph, so stroking does not change the spacing.
			int advance = (int)((long)slot->advance_x >> 6);
			// FT_Get_Glyph gives a standalone copy of the slot's glyph that this method owns.
			// Because every later call uses destroy, that copy is freed by the single
			// FT_Done_Glyph.
			error = FT_Get_Glyph((IntPtr)slot, out IntPtr glyph);
			if (error != Error.Ok)
			{
				return error;
			}
			switch ((StrokeType)strokeType)
			{
				case StrokeType.Inside:
					error = FT_Glyph_StrokeBorder(ref glyph, stroker, 1, 1);
					break;
				case StrokeType.OutSide:
					error = FT_Glyph_StrokeBorder(ref glyph, stroker, 0, 1);
					break;
				default:
					error = FT_Glyph_Stroke(ref glyph, stroker, 1);
					break;
			}
			if (error == Error.Ok)
			{
				// This replaces the stroked outline with an FT_BitmapGlyph, which makes the cast
				// to BitmapGlyphRec valid.
				error = FT_Glyph_To_Bitmap(ref glyph, RenderModeNormal, IntPtr.Zero, 1);
			}
			if (error == Error.Ok)
			{
				var bitmapGlyph = (BitmapGlyphRec*)glyph;
				image = Copy((byte*)bitmapGlyph->buffer, bitmapGlyph->rows, bitmapGlyph->width, bitmapGlyph->pitch,
					bitmapGlyph->left, bitmapGlyph->top, advance);
			}
			FT_Done_Glyph(glyph);
			return error;
		}

		public static void Done(GlyphBitmapDescription* bitmapDescription)
		{
			if (bitmapDescription->Buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(bitmapDescription->Buffer);
				// Zeroing the pointer makes a second call a no-op.
				bitmapDescription->Buffer = IntPtr.Zero;
			}
		}
	}
}
