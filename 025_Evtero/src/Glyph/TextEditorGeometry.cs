using Evtero.Renderers;

namespace Evtero.Glyph
{
	/// <summary>
	/// Maps a touch point onto the glyph line a text editor shows: into the editor's local space,
	/// into glyph units (the render line's stretch scale), then past the horizontal alignment
	/// offset the render line provider places the glyphs at.
	/// </summary>
	public static class TextEditorGeometry
	{
		/// <summary>
		/// The x of the point along the glyph line, in the units the visual line cursor measures
		/// advances in; offsetX is the editor's own extra offset.
		/// </summary>
		public static float LineX(RenderGlyphLineProvider provider, in TransformOrigin2D worldTransform, Point point, float offsetX)
		{
			var p = new Vector2D(point);
			TransformOrigin2D.InvertTransformVector(in worldTransform, in p, out var local);
			ref readonly RenderGlyphLine line = ref provider.GetRenderGlyphLine();
			float scaleX = line.Scale.X != 0f ? line.Scale.X : 1f;
			float x = local.X / scaleX;

			// The same box width and alignment as RenderGlyphLineProvider.GetRenderGlyphLine.
			Size box = provider.Size;
			float boxWidth = box.Width > 0 ? box.Width / scaleX : line.Bounds.Width;
			float alignX = provider.HorizontalAlignment == HAlignment.Center ? (boxWidth - line.Bounds.Width) * 0.5f
				: provider.HorizontalAlignment == HAlignment.Right ? boxWidth - line.Bounds.Width : 0f;
			return x - alignX - offsetX;
		}
	}
}
