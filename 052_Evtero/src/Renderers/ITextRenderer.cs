/*
 * Declares the text renderer contract, which holds the source text and a separate visual text,
 * each with its own change event. It also covers formatting, glyph map, alignment, stretching,
 * spacing, kerning and watermark settings. Drawing size and scale come back through out
 * parameters, and Draw takes its transform and color by value.
 */
using System;
using Evtero.Glyph;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers;

public interface ITextRenderer
{
    string VisualText { get; }
    int Number { get; set; }
    string Format { get; set; }
    AbstractGlyphMap GlyphMap { get; set; }
    HAlignment HorizontalAlignment { get; set; }
    VAlignment VerticalAlignment { get; set; }
    Size Size { get; set; }
    StretchDirection StretchDirection { get; set; }
    StretchMode StretchMode { get; set; }
    string Text { get; set; }

    event Action<string> TextChanged;
    event Action<string> VisualTextChanged;

    SizeF TextBounds { get; }
    float LetterSpacing { get; set; }
    bool UseAdvance { get; set; }
    bool UseKerning { get; set; }
    /// <summary>
    /// Takes a string and returns a string.
    /// </summary>
    Func<string, string> VisualTextProcessor { get; set; }
    bool EnableFormatter { get; set; }
    bool IsWaterMarked { get; }
    int MaxLength { get; set; }
    string Watermark { get; set; }
    void GetDrawingSize(out Evtero.Size size);
    void GetDrawingScale(out Evtero.Vector2D scale);
    void Draw(Evtero.Vector2D position, Evtero.Vector2D origin, Evtero.Matrix2D transform, Evtero.Color color, IQuadBatch quadBatch);
}
