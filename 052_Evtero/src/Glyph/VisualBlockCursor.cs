/*
 * Moves a text cursor over a multi-line glyph block and converts between glyph indexes and visual
 * positions. NextLine and PreviousLine shift the cursor's Y by a line height, let CalculateLine
 * map that Y to a line, then keep X through SetVisualPosition. GlyphPos turns an X on a line into
 * a glyph index, moving past a glyph once X lies beyond its middle. VisualCursorPos does the
 * reverse by summing line heights and glyph advances.
 */
using System;
using System.Numerics;

namespace Evtero.Glyph
{
  public partial class VisualBlockCursor : AbstractVisualCursor<GlyphBlockProvider>
  {
    private VisualCursorPosition _cursorPosition;

    public void NextLine()
    {
      GlyphBlockLine[] lines = this._glyphProvider.GetGlyphBlock().GlyphsLines;
      // The step uses the current line's height, so the cursor moves down by that line.
      if (this._cursorPosition.GlyphPosition.Line < lines.Length)
      {
        float nextLinePos = this._cursorPosition.Position.Y + lines[this._cursorPosition.GlyphPosition.Line].Bounds.Height;
        this.CalculateLine(nextLinePos, out GlyphPosition position);
        this.SetVisualPosition(this._cursorPosition.Position.X, in position);
      }
    }

    public void PreviousLine()
    {
      GlyphBlockLine[] lines = this._glyphProvider.GetGlyphBlock().GlyphsLines;
      if (lines.Length == 0)
        return;
      var line = this._cursorPosition.GlyphPosition.Line - 1;
      if (line < 0)
        line = 0;
      float nextLinePos = this._cursorPosition.Position.Y - lines[line].Bounds.Height;
      this.CalculateLine(nextLinePos, out GlyphPosition position);
      this.SetVisualPosition(this._cursorPosition.Position.X, in position);
    }

    private static int GlyphPos(float visualPositionX, GlyphPosition position, in GlyphBlock glyphBlock)
    {
      var lines = glyphBlock.GlyphsLines;
      // check empty text
      if (lines.Length > 0)
      {
        // A line index past the end means the position lies below the last line. If that line is
        // empty or ends in '\r', the end of text is returned. Otherwise Position is moved back by
        // the line's Count and the last line is searched.
        if (position.Line >= lines.Length)
        {
          position.Line--;
          var line = lines[position.Line];
          if (line.Count == 0 || line.Glyphs[line.Count - 1].Id == '\r')
            return position.Position; // end of text
          position.Position -= line.Count;
        }
        var glyphLine = lines[position.Line];
        // calc x position
        var start = position.Position;
        // end is the line's last glyph, and the loop never steps onto it from here, so a '\r'
        // closing a line stays out of reach.
        var end = position.Position + glyphLine.Count - 1;
        var xPosition = 0.0f;
        while (position.Position < end)
        {
          var adv = glyphLine.Advance[position.Position - start].X;
          xPosition += adv;
          // A glyph is passed once X lies beyond its middle. Example: three glyphs with advance 10
          // and X = 12. The first gives 10 - 5 = 5, not past 12, so Position becomes 1. The second
          // gives 20 - 5 = 15, past 12, so the cursor stops at 1.
          if (xPosition - adv * 0.5f > visualPositionX)
            break;
          position.Position++;
        }
        // last line fix
        if (position.Position == end && position.Line == lines.Length - 1 && glyphLine.Glyphs[position.Position - start].Id != '\r')
        {
          // Only on the last line, and only if it ends in something other than '\r', can X beyond
          // the middle of the final glyph put the cursor after it.
          xPosition += glyphLine.Advance[position.Position - start].X * 0.5f;
          if (xPosition < visualPositionX)
            position.Position++;
        }
      }
      return position.Position;
    }

    private static VisualCursorPosition VisualCursorPos(int glyphPos, in GlyphBlock glyphBlock)
    {
      VisualCursorPosition visualCursorPosition = new VisualCursorPosition() { GlyphPosition = new GlyphPosition() { Position = glyphPos } };
      var lines = glyphBlock.GlyphsLines;
      // With no lines the walk is skipped, and this placeholder line is the one scanned for X.
      var glyphLine = GlyphBlockLine.EmptyGlyphLine;
      int lineStartsAt = 0;
      // Moves down while the index lies beyond the current line, adding each line's height plus
      // VerticalJustify. The last line always ends the walk, so an index past the end lands there.
      while (visualCursorPosition.GlyphPosition.Line < lines.Length)
      {
        glyphLine = lines[visualCursorPosition.GlyphPosition.Line];
        if (!(lineStartsAt + glyphLine.Count <= glyphPos) || visualCursorPosition.GlyphPosition.Line == lines.Length - 1)
          break;
        lineStartsAt += glyphLine.Count;
        visualCursorPosition.Position.Y += glyphLine.Bounds.Height + glyphBlock.VerticalJustify;
        ++visualCursorPosition.GlyphPosition.Line;
      }
      var pos = 0;
      // X sums the advances of glyphs before the index on the found line; an index past the line
      // sums them all.
      for (; pos < glyphLine.Count; ++pos)
      {
        if (lineStartsAt + pos == glyphPos)
          break;
        visualCursorPosition.Position.X += glyphLine.Advance[pos].X;
      }
      // On the last line, an index right after a '\r' shows at the start of the following empty
      // row. X resets, and Y grows by one line height without VerticalJustify.
      if (pos > 0 && visualCursorPosition.GlyphPosition.Line == lines.Length - 1 && glyphLine.Glyphs[pos - 1].Id == '\r')
      {
        visualCursorPosition.Position.X = 0.0f;
        visualCursorPosition.Position.Y += glyphLine.Bounds.Height;
      }
      return visualCursorPosition;
    }
  }
}
