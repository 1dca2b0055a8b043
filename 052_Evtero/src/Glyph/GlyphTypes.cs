using System.Collections.Generic;

namespace Evtero.Glyph
{
	/// <summary>
	/// A run of glyphs from one glyph map in one colour: the glyphs, their sub-layer glyphs
	/// (outline layers, one row a layer), how far each moves the pen, how many are used and the
	/// run's measured size.
	/// </summary>
	public struct GlyphLine
	{
		public static readonly GlyphLine EmptyGlyphLine = new GlyphLine
		{
			Glyphs = System.Array.Empty<Glyph>(),
			SubGlyphs = new SubGlyph[0, 0],
			Advance = System.Array.Empty<Vector2D>(),
			Count = 0
		};

		public Glyph[] Glyphs;
		public SubGlyph[,] SubGlyphs;
		public Vector2D[] Advance;
		public int Count;
		public Color Color;
		public AbstractGlyphMap GlyphMap;
		public SizeF Bounds;
	}

	/// <summary> Glyph runs broken into lines: Map lists, line by line, the indices of the runs in Tokens. </summary>
	public struct Markup
	{
		public IReadOnlyList<GlyphLine> Tokens;
		public IReadOnlyList<IReadOnlyList<int>> Map;
	}

	/// <summary> Laid-out lines of a text block, its size, and the extra space between lines when justified. </summary>
	public struct GlyphBlock
	{
		public GlyphBlockLine[] GlyphsLines;
		public SizeF Bounds;
		public float VerticalJustify;
	}

	/// <summary> Consecutive glyphs of a line drawn from one glyph map. </summary>
	public struct GlyphBatch
	{
		public AbstractGlyphMap GlyphMap;
		public int Count;
	}

	public interface IGlyphBlockCreator
	{
		void CreateGlyphBlock(in Markup markup, int offset, int count, out GlyphBlock glyphBlock);
	}

	public interface IGlyphBlockJustifier
	{
		void Justify(in Size bounds, bool horizontalJustify, bool verticalJustify, ref GlyphBlock glyphBlock);
	}

	/// <summary> How runs are measured: spacing, and whether glyph advances and kerning apply. </summary>
	public struct GlyphLineParameters
	{
		[System.Flags]
		public enum Flags
		{
			None = 0,
			Advance = 1 << 0,
			Kerning = 1 << 1,
		}

		public Flags Apply;
		public float LineSpacing;
		public float LetterSpacing;
	}

	/// <summary> How a laid-out line is placed in its box: stretch, alignment, the box and clipping. </summary>
	public struct RenderGlyphLineParameters
	{
		[System.Flags]
		public enum ClipFlags
		{
			None = 0,
			Horizontal = 1 << 0,
			Vertical = 1 << 1,
		}

		public Renderers.StretchMode StretchMode;
		public Renderers.StretchDirection StretchDirection;
		public Renderers.VAlignment VAlignment;
		public Renderers.HAlignment HAlignment;
		public Size Size;
		public ClipFlags Clip;
	}

	/// <summary> A caret place: the line, and the glyph index counted from the start of the text. </summary>
	public struct GlyphPosition
	{
		public int Line;
		public int Position;
	}

	/// <summary> A caret place with its pixel position from the top left of the block. </summary>
	public struct VisualCursorPosition
	{
		public GlyphPosition GlyphPosition;
		public Vector2D Position;
	}

	/// <summary> What a caret is drawn from: the line height and the baseline offset of the text. </summary>
	public struct VisualCursorParameters
	{
		public int BaseOffset;
		public int LineHeight;
	}

	/// <summary> Measuring of glyph runs. </summary>
	public static class TextUtils
	{
		/// <summary>
		/// A fixed label ready to draw: the text's glyphs from the map laid out from the origin with
		/// their advances, unaligned and unscaled.
		/// </summary>
		public static RenderGlyphLine StringToRenderGlyphLine(string text, AbstractGlyphMap glyphMap)
		{
			var provider = new GlyphLineProvider { GlyphMap = glyphMap, Text = text };
			return new RenderGlyphLineProvider(provider).GetRenderGlyphLine();
		}

		public const int DefaultLineCapacity = 64;

		/// <summary>
		/// Fills each glyph's pen advance (its width, plus kerning with the next glyph when asked,
		/// plus letter spacing) and the run's bounds: the sum of the advances by the line height
		/// times the line spacing (1 when unset).
		/// </summary>
		public static void CalculateGlyphLineBounds(ref GlyphLine line, ref GlyphLineParameters parameters)
		{
			AbstractGlyphMap map = line.GlyphMap;
			float width = 0.0f;
			bool useAdvance = (parameters.Apply & GlyphLineParameters.Flags.Advance) != 0;
			bool useKerning = (parameters.Apply & GlyphLineParameters.Flags.Kerning) != 0;
			for (int i = 0; i < line.Count; i++)
			{
				Glyph glyph = line.Glyphs[i];
				float advance = useAdvance ? glyph.Width : glyph.SourceWidth;
				if (useKerning && map != null && i + 1 < line.Count)
				{
					advance += map.GetKerningValue(glyph.Id, line.Glyphs[i + 1].Id);
				}
				if (i + 1 < line.Count)
				{
					advance += parameters.LetterSpacing;
				}
				line.Advance[i].X = advance;
				line.Advance[i].Y = 0.0f;
				width += advance;
			}
			float lineHeight = map != null ? map.LineHeight : 0;
			float spacing = parameters.LineSpacing != 0.0f ? parameters.LineSpacing : 1.0f;
			line.Bounds = new SizeF(width, lineHeight * spacing);
		}
	}
}
