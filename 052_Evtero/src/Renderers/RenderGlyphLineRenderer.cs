/*
 * Draws a range of one laid-out glyph line into a quad batch, with each style sub layer under the
 * main glyphs. Both public overloads lead to one private Render. The overload without arrays
 * passes nulls, so its sub layers reuse the main position and colour. The line's scale is folded
 * into copies of origin and transform. The glyph range is then cut into chunks. For each chunk a
 * batch is begun, every sub layer is added and then the main glyphs, all at the same offset.
 */
using Evtero.Dev;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using System.Diagnostics;

namespace Evtero.Renderers
{
    public class RenderGlyphLineRenderer : IRenderGlyphLineRenderer
    {
        /// <summary>
        /// In integer division 65532 / 6 is 10922 glyphs for one batch, and all layers share it.
        /// </summary>
        private const int MaxGlyphsInOneBatchCount = 65532 / 6;

        //NOTES: сложение положения/размера/поворота происходит без округления - никаких int, только float.

        public void Render(in RenderGlyphLine renderGlyphLine, int offset, int count, int subLayersCount, ref Vector2D position, //позиция-смещение верхнего левого тайла текста в абсолютных координатах экрана
            ref Vector2D origin, //точка в пространстве тайла относительно которой выполняется поворот
            ref Matrix2D transform, ref Color color, IQuadBatch quadBatch)
        {
            // Passing null arrays sends the private Render down its shared-position branch.
            Render(in renderGlyphLine, offset, count, subLayersCount, ref position, ref origin, ref transform, ref color, quadBatch, null, null);
        }
        public void Render(in RenderGlyphLine renderGlyphLine, int offset, int count, int subLayersCount, ref Vector2D position, //позиция-смещение верхнего левого тайла текста в абсолютных координатах экрана
            Vector2D[] subLayerPositions,
            ref Vector2D origin, //точка в пространстве тайла относительно которой выполняется поворот
            ref Matrix2D transform, ref Color color, Color[] subLayerColors, IQuadBatch quadBatch)
        {
            // The arrays move to the end here to match the private signature, whose order differs
            // from this overload's.
            Render(in renderGlyphLine, offset, count, subLayersCount, ref position, ref origin, ref transform, ref color, quadBatch, subLayerPositions, subLayerColors);
        }

        /// <summary>
        /// Draws glyphsPerLayerCount glyphs starting at offset for each of the subLayersCount + 1
        /// layers.
        /// </summary>
        private static void Render(in RenderGlyphLine renderGlyphLine, int offset, int glyphsPerLayerCount, int subLayersCount, 
            ref Vector2D position,
            ref Vector2D origin, //точка в пространстве тайла относительно которой выполняется поворот
            ref Matrix2D transform, ref Color color, IQuadBatch quadBatch, 
            Vector2D[] subLayerPositions,
            Color[] subLayerColors)
        {
            // Copies are scaled so the caller's origin and transform stay unchanged for later
            // calls.
            Vector2D b_origin = origin;
            Matrix2D b_transform = transform;
            Vector2D scale = renderGlyphLine.Scale;
            if (!Vector2D.Equals(scale, Vector2D.One))
            {
                // The origin is divided by the scale because the scale moves into the transform.
                // With origin.X 10 and scale.X 2, b_origin.X becomes 5.
                b_origin.X /= scale.X;
                b_origin.Y /= scale.Y;
                Matrix2D.Scale(ref b_transform, scale.X, scale.Y, out b_transform);
            }
            int layersCount = subLayersCount + 1;
            // Layers split the batch limit. Two sub layers give 3 layers and 10922 / 3 = 3640
            // glyphs per layer per batch, while zero sub layers keep all 10922.
            int maxGlyphsPerLayerInBatch = MaxGlyphsInOneBatchCount / layersCount;
            //frame
            int renderedGlyphsPerLayerSum = 0;
            bool hasPosArray = subLayerPositions != null;

            // A count of zero or less never enters the loop, so no batch is begun.
            while (glyphsPerLayerCount > renderedGlyphsPerLayerSum)
            {
                int reminderGlyphsPerLayerCount = glyphsPerLayerCount - renderedGlyphsPerLayerSum;
                // With 8000 glyphs and 3640 per batch, the chunks are 3640, 3640 and then 720.
                int renderGlyphsPerLayerCount = reminderGlyphsPerLayerCount > maxGlyphsPerLayerInBatch ? maxGlyphsPerLayerInBatch : reminderGlyphsPerLayerCount;
                int renderGlyphsCount = renderGlyphsPerLayerCount * layersCount;
                // The count reserved is the chunk times the layer count, matching the quads the
                // layer loops below add.
                quadBatch.BeginBatch(renderGlyphLine.Texture, renderGlyphsCount);

                //RenderSubGlyphs
                if (hasPosArray)
                {
                    for (int i = 0; i < subLayersCount; i++)
                    {
                        // Each call passes the layer index i along with the position and colour
                        // arrays, for the same glyph range as the main layer.
                        quadBatch.AddGlyphs(renderGlyphLine.RenderSubGlyphs, offset, renderGlyphsPerLayerCount, subLayerPositions,
                            ref b_origin, ref b_transform, subLayerColors, i);
                    }
                }
                else
                {
                    // Without arrays, sub layers share the main position, color, origin and
                    // transform.
                    for (int i = 0; i < subLayersCount; i++)
                    {
                        quadBatch.AddGlyphs(renderGlyphLine.RenderSubGlyphs, offset, renderGlyphsPerLayerCount, ref position,
                            ref b_origin, ref b_transform, ref color, i);
                    }
                }
                //RenderGlyphs
                quadBatch.AddGlyphs(renderGlyphLine.RenderGlyphs, offset, renderGlyphsPerLayerCount, ref position, ref b_origin,
                    ref b_transform, ref color);

                // One shared offset advances all layers together, so sub glyph i and main glyph i
                // always land in the same batch.
                offset += renderGlyphsPerLayerCount;
                renderedGlyphsPerLayerSum += renderGlyphsPerLayerCount;
            }
        }

        /// <summary>
        /// The Conditional attribute keeps calls to this method only in DEBUG builds. When the
        /// debug flag is set and the transform isn't identity, it adds one untextured quad over the
        /// bounds in the marker colour.
        /// </summary>
        [Conditional("DEBUG")]
        private static void CheckTransform(Vector2D position, Vector2D origin, Matrix2D transform, SizeF bounds, IQuadBatch quadBatch)
        {
            if (DebugOptions.MarkTransformedText && !Matrix2D.Equals(transform, Matrix2D.Identity))
            {
                RectangleF quad = new RectangleF(position.X, position.Y, bounds.Width, bounds.Height);
                quadBatch.BeginBatch(null, 1);
                quadBatch.AddQuad(ref quad, 0, 0, 0, 0, ref origin, ref transform, ref DebugOptions.DefaultTransformedTextColor);
            }
        }
    }
}
