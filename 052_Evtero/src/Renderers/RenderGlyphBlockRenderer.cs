/*
 * Draws a laid-out text block as glyph quads in two phases. First, every style sub-layer replays
 * all texture batches with the lines' sub-glyphs; then the batches are replayed once more with the
 * main glyphs, so main glyphs are added after all sub-layers. Batches and RenderQuadsInfo are
 * parallel: entry i lists, per line, a range of quads drawn with batch i's texture. The block's
 * scale is folded into the transform once up front. The second overload takes per-sub-layer
 * positions and colors from arrays, and both overloads use the single position and color for main
 * glyphs.
 */
using Evtero.Glyph;
using Evtero.Graphics.Batching;
using Evtero.Graphics.Primitives;
using System.Diagnostics;

namespace Evtero.Renderers
{
    public static class RenderGlyphBlockRenderer
    {
        public static void Render(in RenderGlyphBlock renderGlyphBlock, int subLayersCount, ref Vector2D position, ref Vector2D origin,
            ref Matrix2D transform, ref Color color, IQuadBatch quadBatch)
        {
            var pixelOrigin = origin;
            var pixelTransform = transform;
            Vector2D scale = renderGlyphBlock.Scale;
            // Scale goes into the transform, so the origin is divided by it to stay in unscaled
            // units: origin (20, 10) at scale 2 becomes (10, 5), which the scaled transform brings
            // back to (20, 10). At scale One both are used unchanged.
            if (!Vector2D.Equals(in scale, in Vector2D.One))
            {
                pixelOrigin.X /= scale.X;
                pixelOrigin.Y /= scale.Y;
                Matrix2D.Scale(ref pixelTransform, scale.X, scale.Y, out pixelTransform);
            }

            var renderGlyphLines = renderGlyphBlock.RenderGlyphLines;

            // Begin is called once, but each batch is prepared again on every pass, so two
            // sub-layers and three batches give nine PrepareNextBatch calls: six for the
            // sub-layers and three for the main glyphs.
            quadBatch.Begin();
            //Render styles sub layers
            for (int subLayer = 0; subLayer < subLayersCount; subLayer++)
                for (int i = 0; i < renderGlyphBlock.Batches.Length; i++)
                {
                    ref var batch = ref renderGlyphBlock.Batches[i];
                    // Each batch is prepared with its texture and total quad count before its quad
                    // ranges are added.
                    quadBatch.PrepareNextBatch(batch.Texture, batch.QuadCount);

                    var renderQuadsInfo = renderGlyphBlock.RenderQuadsInfo[i];
                    for (int j = 0; j < renderQuadsInfo.Length; j++)
                    {
                        ref readonly var renderQuadInfo = ref renderQuadsInfo[j];
                        // LineNumber picks the glyph line, QuadIndex and Count select a slice of
                        // that line's sub-glyphs, and the line's Colors array is passed for both
                        // sub-glyphs and main glyphs.
                        ref readonly var glyphLine = ref renderGlyphLines[renderQuadInfo.LineNumber];
                        quadBatch.AddGlyphs(glyphLine.RenderSubGlyphs, glyphLine.Colors,
                            renderQuadInfo.QuadIndex, renderQuadInfo.Count,
                            ref position, ref pixelOrigin, ref pixelTransform, ref color, subLayer);
                    }
                }

            //Render fonts sub layer
            for (int i = 0; i < renderGlyphBlock.Batches.Length; i++)
            {
                ref var batch = ref renderGlyphBlock.Batches[i];
                quadBatch.PrepareNextBatch(batch.Texture, batch.QuadCount);

                var renderQuadsInfo = renderGlyphBlock.RenderQuadsInfo[i];
                for (int j = 0; j < renderQuadsInfo.Length; j++)
                {
                    ref readonly var renderQuadInfo = ref renderQuadsInfo[j];
                    ref readonly var glyphLine = ref renderGlyphLines[renderQuadInfo.LineNumber];
                    quadBatch.AddGlyphs(glyphLine.RenderGlyphs, glyphLine.Colors, renderQuadInfo.QuadIndex, renderQuadInfo.Count,
                        ref position, ref pixelOrigin, ref pixelTransform, ref color);
                }
            }
        }

        /// <summary>
        /// Same two phases as the overload above; here subLayerPositions and subLayerColors are
        /// passed whole with the sub-layer index in place of one position and color, which are used
        /// only for the main glyphs.
        /// </summary>
        public static void Render(in RenderGlyphBlock renderGlyphBlock, int subLayersCount, ref Vector2D position, Vector2D[] subLayerPositions,
            ref Vector2D origin, ref Matrix2D transform, ref Color color, Color[] subLayerColors, IQuadBatch quadBatch)
        {
            var pixelOrigin = origin;
            var pixelTransform = transform;
            Vector2D scale = renderGlyphBlock.Scale;
            if (!Vector2D.Equals(in scale, in Vector2D.One))
            {
                pixelOrigin.X /= scale.X;
                pixelOrigin.Y /= scale.Y;
                Matrix2D.Scale(ref pixelTransform, scale.X, scale.Y, out pixelTransform);
            }

            var renderGlyphLines = renderGlyphBlock.RenderGlyphLines;

            quadBatch.Begin();
            //Render styles sub layers
            for (int subLayer = 0; subLayer < subLayersCount; subLayer++)
                for (int i = 0; i < renderGlyphBlock.Batches.Length; i++)
                {
                    ref var batch = ref renderGlyphBlock.Batches[i];
                    quadBatch.PrepareNextBatch(batch.Texture, batch.QuadCount);

                    var renderQuadsInfo = renderGlyphBlock.RenderQuadsInfo[i];
                    for (int j = 0; j < renderQuadsInfo.Length; j++)
                    {
                        ref readonly var renderQuadInfo = ref renderQuadsInfo[j];
                        ref readonly var glyphLine = ref renderGlyphLines[renderQuadInfo.LineNumber];
                        quadBatch.AddGlyphs(glyphLine.RenderSubGlyphs, glyphLine.Colors,
                            renderQuadInfo.QuadIndex, renderQuadInfo.Count,
                            subLayerPositions, ref pixelOrigin, ref pixelTransform, subLayerColors, subLayer);
                    }
                }

            //Render fonts sub layer
            for (int i = 0; i < renderGlyphBlock.Batches.Length; i++)
            {
                ref var batch = ref renderGlyphBlock.Batches[i];
                quadBatch.PrepareNextBatch(batch.Texture, batch.QuadCount);

                var renderQuadsInfo = renderGlyphBlock.RenderQuadsInfo[i];
                for (int j = 0; j < renderQuadsInfo.Length; j++)
                {
                    ref readonly var renderQuadInfo = ref renderQuadsInfo[j];
                    ref readonly var glyphLine = ref renderGlyphLines[renderQuadInfo.LineNumber];
                    quadBatch.AddGlyphs(glyphLine.RenderGlyphs, glyphLine.Colors, renderQuadInfo.QuadIndex, renderQuadInfo.Count,
                        ref position, ref pixelOrigin, ref pixelTransform, ref color);
                }
            }
        }

        /// <summary>
        /// Calls to this method are removed outside DEBUG builds; when the debug option is on and
        /// the transform is not identity, it draws one untextured quad over the given bounds.
        /// </summary>
        [Conditional("DEBUG")]
        private static void CheckTransform(Vector2D position, Vector2D origin, Matrix2D transform, SizeF bounds, IQuadBatch quadBatch)
        {
            if (Dev.DebugOptions.MarkTransformedText && !Matrix2D.Equals(ref transform, ref Matrix2D.Identity))
            {
                var quad = new RectangleF(position.X, position.Y, bounds.Width, bounds.Height);
                quadBatch.BeginBatch(null, 1);
                quadBatch.AddQuad(ref quad, 0, 0, 0, 0, ref origin, ref transform, ref Dev.DebugOptions.DefaultTransformedTextColor);
            }
        }
    }
}
