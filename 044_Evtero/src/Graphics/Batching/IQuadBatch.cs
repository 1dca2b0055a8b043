/*
 * Declares a quad batch: Begin, BeginBatch and PrepareNextBatch with a texture and quad count, and
 * members that add one quad or many glyph quads. A single quad comes from a RenderQuad or from a
 * destination rectangle and UV corners. Every add takes ref origin and transform. The glyph
 * overloads differ in several ways: a one- or two-dimensional glyph array, an optional per-glyph
 * color array, and either a single position and color or arrays of positions and layer colors. The
 * two-dimensional arrays also take a layerIndex.
 */
using System;

namespace Evtero.Graphics.Batching
{
    public interface IQuadBatch
    {
        void Begin();

        void BeginBatch(Texture2D texture, int quadCount = 1);
        
        void PrepareNextBatch(Texture2D texture, int quadCount);

        void AddQuad(
            ref RenderQuad renderQuad,
            ref Vector2D position,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color);

        /// <summary>
        /// Takes the UV corners as four loose floats instead of the U1 to V2 fields of a
        /// RenderQuad.
        /// </summary>
        void AddQuad(
            ref RectangleF destRect,
            Single u1,
            Single v1,
            Single u2,
            Single v2,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color);

        void AddGlyphs(
            RenderQuad[] glyphs,
            int offset,
            int count,
            ref Vector2D position,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color);

        void AddGlyphs(
            RenderQuad[,] glyphs,
            int offset,
            int count,
            ref Vector2D position,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color,
            int layerIndex);

        void AddGlyphs(
            RenderQuad[,] glyphs,
            int offset,
            int count,
            Vector2D[] positions,
            ref Vector2D origin,
            ref Matrix2D transform,
            Color[] layerColors,
            int layerIndex);

        /// <summary>
        /// Same parameters as the first glyph overload, with a Color array added.
        /// </summary>
        void AddGlyphs(
            RenderQuad[] glyphs,
            Color[] colors,
            int offset,
            int count,
            ref Vector2D position,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color);

        void AddGlyphs(
            RenderQuad[,] glyphs,
            Color[] colors,
            int offset,
            int count,
            ref Vector2D position,
            ref Vector2D origin,
            ref Matrix2D transform,
            ref Color color,
            int layerIndex);

        void AddGlyphs(
            RenderQuad[,] glyphs,
            Color[] colors,
            int offset,
            int count,
            Vector2D[] positions,
            ref Vector2D origin,
            ref Matrix2D transform,
            Color[] layerColors,
            int layerIndex);
    }
}
