/*
 * Turns the block provider's GlyphBlock into drawable quads and groups them for drawing. A scale
 * comes from the stretch mode, and every position is worked out in unscaled block units. Each
 * glyph and each of its sub-layer glyphs gets a quad at the pen x, and the pen then moves by the
 * glyph's advance. Runs of quads are gathered per texture, so one batch can span several lines.
 * RenderQuadsInfo[i] lists the (line, first quad, count) runs that belong to Batches[i].
 */
using System.Collections.Generic;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Glyph
{
	public partial class RenderGlyphBlockProvider
	{
		/// <summary>
		/// Places the block's lines: quads from the pen advances, each line aligned in the box
		/// width, lines stacked from the top (plus the justify spacing) and the whole block aligned
		/// vertically; quads are grouped into batches by glyph map texture.
		/// </summary>
		public ref readonly RenderGlyphBlock GetRenderGlyphBlock()
		{
			ref readonly GlyphBlock block = ref _glyphBlockProvider.GetGlyphBlock();
			GlyphBlockLine[] lines = block.GlyphsLines ?? System.Array.Empty<GlyphBlockLine>();

			Size box = _parameters.Size;
			SizeF bounds = block.Bounds;
			// Scale is computed only when the box has both a width and a height; otherwise it
			// stays 1.
			_renderGlyphBlock.Scale = box.Width > 0 && box.Height > 0
				? Stretch.CalculateScale(_parameters.StretchMode, _parameters.StretchDirection, new SizeF(box.Width, box.Height), bounds)
				: Vector2D.One;
			_renderGlyphBlock.Bounds = bounds;
			// The box is converted into block units. A box 200 wide with scale 2 gives 100.
			float boxWidth = box.Width > 0 ? box.Width / _renderGlyphBlock.Scale.X : bounds.Width;
			float boxHeight = box.Height > 0 ? box.Height / _renderGlyphBlock.Scale.Y : bounds.Height;
			// Box height 100 and block height 60 give 20 when centred and 40 when bottom-aligned.
			float y = _parameters.VAlignment == VAlignment.Center ? (boxHeight - bounds.Height) * 0.5f
				: _parameters.VAlignment == VAlignment.Bottom ? boxHeight - bounds.Height : 0.0f;
			_renderGlyphBlock.OffsetY = y;

			var renderLines = new RenderGlyphBlockLine[lines.Length];
			var batches = new List<RenderGlyphBatch>();
			var infos = new List<List<RenderQuadInfo>>();
			var batchIndex = new Dictionary<Texture2D, int>();

			for (int l = 0; l < lines.Length; l++)
			{
				GlyphBlockLine line = lines[l];
				int layers = line.SubGlyphs?.GetLength(0) ?? 0;
				float x = _parameters.HAlignment == HAlignment.Center ? (boxWidth - line.Bounds.Width) * 0.5f
					: _parameters.HAlignment == HAlignment.Right ? boxWidth - line.Bounds.Width : 0.0f;
				var renderLine = new RenderGlyphBlockLine
				{
					RenderGlyphs = new RenderQuad[line.Count],
					RenderSubGlyphs = new RenderQuad[layers, line.Count],
					Colors = line.Colors ?? new Color[line.Count],
					Count = line.Count,
					OffsetX = x
				};
				int glyph = 0;
				// glyph keeps counting across batches, so the batches cut the line into
				// consecutive ranges; the inner loop also stops at line.Count.
				foreach (GlyphBatch batch in line.GlyphLineBatches ?? System.Array.Empty<GlyphBatch>())
				{
					Texture2D texture = batch.GlyphMap?.Texture;
					int start = glyph;
					for (int n = 0; n < batch.Count && glyph < line.Count; n++, glyph++)
					{
						Glyph g = line.Glyphs[glyph];
						float gx = x + g.Offset.X;
						float gy = y + line.Advance[glyph].Y + g.Offset.Y;
						renderLine.RenderGlyphs[glyph] = new RenderQuad { X1 = gx, Y1 = gy, X2 = gx + g.SourceWidth, Y2 = gy + g.SourceHeight, U1 = g.U1, V1 = g.V1, U2 = g.U2, V2 = g.V2 };
						for (int layer = 0; layer < layers; layer++)
						{
							SubGlyph s = line.SubGlyphs[layer, glyph] ?? SubGlyph.EmptySubGlyph;
							float sx = x + s.Offset.X, sy = y + line.Advance[glyph].Y + s.Offset.Y;
							renderLine.RenderSubGlyphs[layer, glyph] = new RenderQuad { X1 = sx, Y1 = sy, X2 = sx + s.SourceWidth, Y2 = sy + s.SourceHeight, U1 = s.U1, V1 = s.V1, U2 = s.U2, V2 = s.V2 };
						}
						// The pen moves only after the sub-layer quads, so they share their
						// glyph's x.
						x += line.Advance[glyph].X;
					}
					// Glyphs from a map with no texture still get quads and still move the pen,
					// but they join no batch.
					if (texture == null || glyph == start)
					{
						continue;
					}
					// A new texture opens a batch and its info list at the same index, which keeps
					// Batches and RenderQuadsInfo aligned.
					if (!batchIndex.TryGetValue(texture, out int index))
					{
						index = batches.Count;
						batchIndex.Add(texture, index);
						batches.Add(new RenderGlyphBatch { Texture = texture });
						infos.Add(new List<RenderQuadInfo>());
					}
					RenderGlyphBatch b = batches[index];
					b.QuadCount += glyph - start;
					batches[index] = b;
					// Two lines of five glyphs on one texture give QuadCount 10 and the runs
					// (0,0,5) and (1,0,5).
					infos[index].Add(new RenderQuadInfo { LineNumber = l, QuadIndex = start, Count = glyph - start });
				}
				renderLines[l] = renderLine;
				// The next line starts below this one's height plus the justify gap.
				y += line.Bounds.Height + block.VerticalJustify;
			}

			_renderGlyphBlock.RenderGlyphLines = renderLines;
			_renderGlyphBlock.Batches = batches.ToArray();
			_renderGlyphBlock.RenderQuadsInfo = new RenderQuadInfo[infos.Count][];
			for (int i = 0; i < infos.Count; i++)
			{
				_renderGlyphBlock.RenderQuadsInfo[i] = infos[i].ToArray();
			}
			// The whole block is rebuilt on every call; the flags are only cleared here.
			_dirtyFlags = DirtyFlags.None;
			return ref _renderGlyphBlock;
		}
	}
}
