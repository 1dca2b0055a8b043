using System;
using System.Runtime.InteropServices;
using Evtero.TtfFont;

namespace Evtero.Internal.NativeBindings.FreeType
{
	/// <summary>
	/// The engine's glyph batch, for FreeType builds that lack its FT_EX_* entry points: each glyph
	/// is rendered with FT_Load_Glyph into an 8-bit coverage bitmap, and the bitmaps are packed in
	/// rows into one atlas no wider than maxFreeSizeW. Stroked batches are rendered plain.
	/// </summary>
	internal static unsafe class FreeTypeGlyphBatch
	{
		private const int LoadRender = 1 << 2;
		private const int Padding = 1;

		[DllImport("libfreetype.so", CallingConvention = CallingConvention.Cdecl)]
		private static extern Error FT_Load_Glyph(IntPtr face, uint glyphIndex, int loadFlags);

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

		public static Error Render(IntPtr face, GlyphBitmapDescription* bitmapDescription, GlyphDescription* glyphs, int glyphCount, int maxWidth, int maxHeight)
		{
			var faceRec = (FaceRec*)face;
			var size = (SizeRec*)faceRec->size;
			int baseLine = (int)Math.Round(((long)size->metrics.height + (long)size->metrics.descender) / 64.0);
			int lineHeight = (int)Math.Round((long)size->metrics.height / 64.0);

			// First pass: metrics and places in the atlas.
			int x = Padding, y = Padding, rowHeight = 0, width = 0;
			for (int i = 0; i < glyphCount; i++)
			{
				GlyphDescription* g = glyphs + i;
				Error error = FT_Load_Glyph(face, (uint)g->CharIndex, 0);
				if (error != Error.Ok)
				{
					return error;
				}
				var slot = (GlyphSlotRec*)faceRec->glyph;
				int w = (int)((long)slot->metrics_width >> 6) + 2;
				int h = (int)((long)slot->metrics_height >> 6) + 2;
				if (x + w + Padding > maxWidth && x > Padding)
				{
					x = Padding;
					y += rowHeight + Padding;
					rowHeight = 0;
				}
				g->OffsetInBitmapX = x;
				g->OffsetInBitmapY = y;
				g->GlyphSizeWidth = w;
				g->GlyphSizeHeight = h;
				x += w + Padding;
				rowHeight = Math.Max(rowHeight, h);
				width = Math.Max(width, x);
			}
			int height = Math.Min(y + rowHeight + Padding, Math.Max(maxHeight, 1));
			width = Math.Max(Math.Min(width, maxWidth), 1);

			byte* atlas = (byte*)Marshal.AllocHGlobal(width * height);
			new Span<byte>(atlas, width * height).Clear();

			// Second pass: render and copy each glyph where the first pass put it.
			for (int i = 0; i < glyphCount; i++)
			{
				GlyphDescription* g = glyphs + i;
				Error error = FT_Load_Glyph(face, (uint)g->CharIndex, LoadRender);
				if (error != Error.Ok)
				{
					Marshal.FreeHGlobal((IntPtr)atlas);
					return error;
				}
				var slot = (GlyphSlotRec*)faceRec->glyph;
				int rows = (int)Math.Min(slot->bitmap_rows, (uint)g->GlyphSizeHeight);
				int cols = (int)Math.Min(slot->bitmap_width, (uint)g->GlyphSizeWidth);
				g->GlyphSizeWidth = cols;
				g->GlyphSizeHeight = rows;
				g->GlyphOffsetX = slot->bitmap_left;
				g->GlyphOffsetY = baseLine - slot->bitmap_top;
				g->GlyphDimensionWidth = (int)((long)slot->advance_x >> 6);
				g->GlyphDimensionHeight = lineHeight;
				var source = (byte*)slot->bitmap_buffer;
				for (int row = 0; row < rows && g->OffsetInBitmapY + row < height; row++)
				{
					byte* from = source + row * slot->bitmap_pitch;
					byte* to = atlas + (g->OffsetInBitmapY + row) * width + g->OffsetInBitmapX;
					for (int col = 0; col < cols && g->OffsetInBitmapX + col < width; col++)
					{
						to[col] = from[col];
					}
				}
			}

			bitmapDescription->Rows = height;
			bitmapDescription->Width = width;
			bitmapDescription->Pitch = width;
			bitmapDescription->Buffer = (IntPtr)atlas;
			return Error.Ok;
		}

		public static void Done(GlyphBitmapDescription* bitmapDescription)
		{
			if (bitmapDescription->Buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(bitmapDescription->Buffer);
				bitmapDescription->Buffer = IntPtr.Zero;
			}
		}
	}
}
