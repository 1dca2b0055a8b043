/*
 * Splits text drawing into a glyph-line renderer and a text renderer that exposes its glyph-line
 * providers. The text renderer also has a clip switch and a replaceable glyph-line renderer.
 */
using Evtero.Glyph;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers;

public interface IRenderGlyphLineRenderer
{
    void Render(in RenderGlyphLine renderGlyphLine, int offset, int count, int subLayersCount, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, ref Color color, IQuadBatch quadBatch);

    /// <summary>
    /// This overload adds per-sub-layer position and color arrays to the first overload's
    /// parameters.
    /// </summary>
    void Render(in RenderGlyphLine renderGlyphLine, int offset, int count, int subLayersCount, ref Vector2D position, Vector2D[] subLayerPositions, ref Vector2D origin, ref Matrix2D transform, ref Color color, Color[] subLayerColors, IQuadBatch quadBatch);
}
public interface ITextLineRenderer : ITextRenderer
{
    bool Clip { get; set; }
    GlyphLineProvider GlyphLineProvider { get; }
    RenderGlyphLineProvider RenderGlyphLineProvider { get; }
    IRenderGlyphLineRenderer RenderGlyphLineRenderer { get; set; }
}
