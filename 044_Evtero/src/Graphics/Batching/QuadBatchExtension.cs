/*
 * Adds by-value overloads to IQuadBatch for callers that hold plain values, passing each argument
 * on by ref to the matching interface method. The parameters are local copies, so anything the
 * callee writes through those refs never reaches the caller's variables.
 */
namespace Evtero.Graphics.Batching;

public static class QuadBatchExtension
{
	public static void AddQuad(this IQuadBatch quadBatch, RenderQuad renderQuad, Vector2D position, Vector2D origin,
		Matrix2D transform, Color color)
	{
		quadBatch.AddQuad(ref renderQuad, ref position, ref origin, ref transform, ref color);
	}

	public static void AddQuad(this IQuadBatch quadBatch, RectangleF destRect, float u1, float v1, float u2, float v2, Vector2D origin,
		Matrix2D transform, Color color)
	{
		quadBatch.AddQuad(ref destRect, u1, v1, u2, v2, ref origin, ref transform, ref color);
	}

	public static void AddGlyphs(this IQuadBatch quadBatch, RenderQuad[] glyphs, Color[] colors, int offset, int count, Vector2D position,
		Vector2D origin, Matrix2D transform, Color color)
	{
		quadBatch.AddGlyphs(glyphs, colors, offset, count, ref position, ref origin, ref transform, ref color);
	}

	public static void AddGlyphs(this IQuadBatch quadBatch, RenderQuad[,] glyphs, Color[] colors, int offset, int count,
		Vector2D position, Vector2D origin, Matrix2D transform, Color color, int layerIndex)
	{
		// layerIndex passes through unchanged to the interface method for two-dimensional glyph
		// arrays.
		quadBatch.AddGlyphs(glyphs, colors, offset, count, ref position, ref origin, ref transform, ref color, layerIndex);
	}

	public static void AddGlyphs(this IQuadBatch quadBatch, RenderQuad[,] glyphs, Color[] colors, int offset, int count,
		Vector2D[] positions, Vector2D origin, Matrix2D transform, Color[] layerColors, int layerIndex)
	{
		// Positions and layerColors are arrays and pass by reference; only origin and transform
		// are copied.
		quadBatch.AddGlyphs(glyphs, colors, offset, count, positions, ref origin, ref transform, layerColors, layerIndex);
	}
}
