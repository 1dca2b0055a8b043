/*
 * Converts between a horizontal position and a glyph index on a single line by summing glyph
 * advances.
 */
using System.Numerics;

namespace Evtero.Glyph
{
  public partial class VisualLineCursor : AbstractVisualCursor<GlyphLineProvider>
  {
    private float _visualCursorPos;

    public float VisualPosition => this._visualCursorPos;

    private static int GlyphPos(float visualPos, in GlyphLine glyphLine)
    {
      var v = 0.0f;
      int i = 0;
      // Stops at the first glyph whose right edge passes visualPos, with no half-glyph snapping;
      // past the end it returns Count. Example: advances 10 and 10 with visualPos 15 give 1.
      for (; i < glyphLine.Count; i++)
      {
        v += glyphLine.Advance[i].X;
        if (v > visualPos)
          break;
      }
      return i;
    }

    private static float VisualCursorPos(int glyphPos, in GlyphLine glyphLine)
    {
      var pos = 0.0f;
      // An index at or past Count yields the full line width.
      for (int i = 0; i < glyphLine.Count; i++)
      {
        if (i == glyphPos)
          break;
        pos += glyphLine.Advance[i].X;
      }
      return pos;
    }
  }
}
