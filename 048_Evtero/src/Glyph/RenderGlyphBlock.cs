using Evtero.Graphics;

namespace Evtero.Glyph
{
	/// <summary> One laid-out line of a block: its quads, their colours, and where the line starts horizontally. </summary>
	public struct RenderGlyphBlockLine
	{
		public RenderQuad[] RenderGlyphs;
		public RenderQuad[,] RenderSubGlyphs;
		public Color[] Colors;
		public int Count;
		public float OffsetX;
	}

	/// <summary> Quads of a block drawn with one texture. </summary>
	public struct RenderGlyphBatch
	{
		public Texture2D Texture;
		public int QuadCount;
	}

	/// <summary> A stretch of one line's quads that belongs to a batch. </summary>
	public struct RenderQuadInfo
	{
		public int LineNumber;
		public int QuadIndex;
		public int Count;
	}

	/// <summary>
	/// A text block ready to draw: its lines, the batches by texture with, for each, the stretches
	/// of lines that use it, and the scale the stretch mode asks for.
	/// </summary>
	public struct RenderGlyphBlock
	{
		public RenderGlyphBlockLine[] RenderGlyphLines;
		public RenderGlyphBatch[] Batches;
		public RenderQuadInfo[][] RenderQuadsInfo;
		public Vector2D Scale;
		public SizeF Bounds;
		/// <summary> Where the first line starts: the vertical alignment's offset in the box. </summary>
		public float OffsetY;
	}
}
