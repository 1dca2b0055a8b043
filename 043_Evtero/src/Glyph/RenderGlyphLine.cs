/*
 * Turns a laid-out glyph line into quads positioned inside a box. The line provider's Changed
 * event sets a dirty flag. GetRenderGlyphLine rebuilds only while a flag is set; otherwise it
 * returns the cached struct by reference. The arrays are reused while large enough, so Count, not
 * array length, says how many quads are valid, and RenderSubGlyphs holds one row per layer.
 */
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Glyph
{
	/// <summary>
	/// A glyph line ready to draw: a quad a glyph (and a row of quads a sub-layer), their colours,
	/// the texture they sample, the scale the stretch mode asks for and the laid-out size.
	/// </summary>
	public struct RenderGlyphLine
	{
		public RenderQuad[] RenderGlyphs;
		public RenderQuad[,] RenderSubGlyphs;
		public Color[] Colors;
		public Texture2D Texture;
		public int Count;
		public Vector2D Scale;
		public SizeF Bounds;
	}

	/// <summary>
	/// Places a glyph line in its box: pen positions from the advances, horizontal and vertical
	/// alignment, the stretch scale, and clipping of glyphs that fall outside the box.
	/// </summary>
	public class RenderGlyphLineProvider : BaseRenderGlyphProvider
	{
		private readonly GlyphLineProvider _glyphLineProvider;
		private RenderGlyphLine _renderGlyphLine;

		public RenderGlyphLineProvider(GlyphLineProvider glyphLineProvider)
		{
			_glyphLineProvider = glyphLineProvider;
			_glyphLineProvider.Changed += () => _dirtyFlags |= DirtyFlags.Params;
		}

		public ref readonly RenderGlyphLine GetRenderGlyphLine()
		{
			if (_dirtyFlags == DirtyFlags.None)
			{
				return ref _renderGlyphLine;
			}
			// The flags are cleared up front, so the next call returns the cache unless another
			// change arrives.
			_dirtyFlags = DirtyFlags.None;

			ref readonly GlyphLine line = ref _glyphLineProvider.GetGlyphLine();
			int count = line.Count;
			int layers = line.SubGlyphs.GetLength(0);
			// RenderGlyphs and Colors grow together because both are indexed by the visible glyph
			// slot.
			if (_renderGlyphLine.RenderGlyphs == null || _renderGlyphLine.RenderGlyphs.Length < count)
			{
				_renderGlyphLine.RenderGlyphs = new RenderQuad[count];
				_renderGlyphLine.Colors = new Color[count];
			}
			if (_renderGlyphLine.RenderSubGlyphs == null || _renderGlyphLine.RenderSubGlyphs.GetLength(0) != layers || _renderGlyphLine.RenderSubGlyphs.GetLength(1) < count)
			{
				_renderGlyphLine.RenderSubGlyphs = new RenderQuad[layers, count];
			}

			SizeF bounds = line.Bounds;
			Size box = _parameters.Size;
			_renderGlyphLine.Scale = box.Width > 0 && box.Height > 0
				? Stretch.CalculateScale(_parameters.StretchMode, _parameters.StretchDirection, new SizeF(box.Width, box.Height), bounds)
				: Vector2D.One;
			// Box sizes are divided by the scale so alignment and clipping work in unscaled units.
			// For example, a width of 200 at scale 2 gives 100; a centred 60-wide line then starts
			// at x=20.
			float boxWidth = box.Width > 0 ? box.Width / _renderGlyphLine.Scale.X : bounds.Width;
			float boxHeight = box.Height > 0 ? box.Height / _renderGlyphLine.Scale.Y : bounds.Height;

			float x = _parameters.HAlignment == HAlignment.Center ? (boxWidth - bounds.Width) * 0.5f
				: _parameters.HAlignment == HAlignment.Right ? boxWidth - bounds.Width : 0.0f;
			float y = _parameters.VAlignment == VAlignment.Center ? (boxHeight - bounds.Height) * 0.5f
				: _parameters.VAlignment == VAlignment.Bottom ? boxHeight - bounds.Height : 0.0f;
			bool clipX = (_parameters.Clip & RenderGlyphLineParameters.ClipFlags.Horizontal) != 0 && box.Width > 0;
			bool clipY = (_parameters.Clip & RenderGlyphLineParameters.ClipFlags.Vertical) != 0 && box.Height > 0;

			int visible = 0;
			for (int i = 0; i < count; i++)
			{
				Glyph glyph = line.Glyphs[i];
				var quad = MakeQuad(x + glyph.Offset.X, y + line.Advance[i].Y + glyph.Offset.Y, glyph.SourceWidth, glyph.SourceHeight, glyph.U1, glyph.V1, glyph.U2, glyph.V2);
				// The pen advances before the clip test, so dropped glyphs still push later glyphs
				// along. Advance[i].Y shifts the glyph vertically.
				x += line.Advance[i].X;
				// A glyph partly outside a clipped axis is dropped whole, and visible packs the
				// survivors to the front.
				if ((clipX && (quad.X1 < 0 || quad.X2 > boxWidth)) || (clipY && (quad.Y1 < 0 || quad.Y2 > boxHeight)))
				{
					continue;
				}
				_renderGlyphLine.RenderGlyphs[visible] = quad;
				_renderGlyphLine.Colors[visible] = line.Color;
				for (int layer = 0; layer < layers; layer++)
				{
					SubGlyph sub = line.SubGlyphs[layer, i] ?? SubGlyph.EmptySubGlyph;
					// A missing sub-glyph becomes the empty one. Each layer quad is placed from
					// the pen origin (the quad minus the glyph offset) plus the layer's own
					// offset.
					_renderGlyphLine.RenderSubGlyphs[layer, visible] = MakeQuad(quad.X1 - glyph.Offset.X + sub.Offset.X, quad.Y1 - glyph.Offset.Y + sub.Offset.Y,
						sub.SourceWidth, sub.SourceHeight, sub.U1, sub.V1, sub.U2, sub.V2);
				}
				visible++;
			}
			_renderGlyphLine.Count = visible;
			_renderGlyphLine.Texture = line.GlyphMap?.Texture;
			_renderGlyphLine.Bounds = bounds;
			return ref _renderGlyphLine;
		}

		private static RenderQuad MakeQuad(float x, float y, float width, float height, float u1, float v1, float u2, float v2)
		{
			return new RenderQuad { X1 = x, Y1 = y, X2 = x + width, Y2 = y + height, U1 = u1, V1 = v1, U2 = u2, V2 = v2 };
		}
	}
}
