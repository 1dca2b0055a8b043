/*
 * Tracks an insertion point in an EditableTextLine as a UTF-16 index and moves, inserts and
 * deletes around it, stepping over surrogate pairs so each pair counts as one glyph. Left, Right,
 * Home, End, the CursorPosition setter, Insert and Backspace report the new position through
 * PositionChanged and through the constructor delegate. SetCursorPosition raises only the event.
 * When the text shrinks, the cursor is pulled back to the new end and no one is notified.
 */
using System;


namespace Evtero.Text
{

  public class TextCursor
  {
    private readonly EditableTextLine _editableText;
    private readonly Action<int> _cursorChangedDelegate;
    private int _cursorPos = 0;
    
    public TextCursor(EditableTextLine editableText, Action<int> cursorChangedDelegate)
    {
      this._editableText = editableText;
      this._cursorChangedDelegate = cursorChangedDelegate;
      this._editableText.TextChanged += this.EditedLine_TextChanged;
    }
    
    public event Action<int> PositionChanged;
    
    private void DoUpdatePosition()
    {
      if (PositionChanged != null)
      {
        PositionChanged(_cursorPos);
      }
      if (_cursorChangedDelegate != null)
      {
        _cursorChangedDelegate(_cursorPos);
      }
    }

    private void EditedLine_TextChanged(string text)
    {
      if (_cursorPos > text.Length)
        _cursorPos = text.Length;
    }

    /// <summary>
    /// Clamps position into 0..Length and stores it, returning true only on a real change; with
    /// length 5, a request for 9 becomes 5.
    /// </summary>
    private bool TrySetCursorPosition(int position)
    {
      //correct position
      if (position < 0)
        position = 0;
      if (position > _editableText.Length)
        position = _editableText.Length;
      //change position
      if (position != _cursorPos)
      {
        _cursorPos = position;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Counts glyphs before cursorPosition, two code units per pair; for "a", a pair, "b" and
    /// position 3 it returns 2. Positions past the end make IsSurrogatePair throw.
    /// </summary>
    public int CalculateGlyphPosition(int cursorPosition)
    {
      string text = _editableText.Text;
      int glyphCount = 0;
      int i = 0;
      while (i < cursorPosition)
      {
        if (char.IsSurrogatePair(text, i))
          i++;
        i++;
        glyphCount++;
      }
      return glyphCount;
    }

    /// <summary>
    /// Walks glyphPosition glyphs from the start and returns the code-unit index reached; in the
    /// same text, glyph 2 gives index 3.
    /// </summary>
    public int CalculateCursorPosition(int glyphPosition)
    {
      string text = _editableText.Text;
      // This clamp is in code units; the loop below also stops at the end of the text, so a glyph
      // count past the last glyph gives the text length.
      if (glyphPosition > text.Length)
        glyphPosition = text.Length;
      int i = 0;
      int index = 0;
      while (index < glyphPosition && i < text.Length)
      {
        if (char.IsSurrogatePair(text, i))
          i++;
        index++;
        i++;
      }
      return i;
    }

    public bool Left()
    {
      if (_cursorPos > 0)
      {
        _cursorPos--;
        // After one step back, it steps again if the cursor was just after a pair: from index 3 in
        // "a", a pair, "b", it ends at 1.
        if (_cursorPos > 0 && char.IsSurrogatePair(_editableText.Text, _cursorPos - 1))
          _cursorPos--;
        DoUpdatePosition();
        return true;
      }
      else
      {
        return false;
      }
    }

    public bool Right()
    {
      if (_cursorPos < _editableText.Length)
      {
        // A pair that starts at the cursor is crossed in one move, so index 1 goes to 3.
        if (char.IsSurrogatePair(_editableText.Text, _cursorPos))
          _cursorPos++;
        _cursorPos++;
        DoUpdatePosition();
        return true;
      }
      else
      {
        return false;
      }
    }

    public bool Home()
    {
      if (_cursorPos != 0)
      {
        _cursorPos = 0;
        DoUpdatePosition();
        return true;
      }
      else
      {
        return false;
      }
    }

    public bool End()
    {
      if (_cursorPos != _editableText.Length)
      {
        _cursorPos = _editableText.Length;
        DoUpdatePosition();
        return true;
      }
      else
      {
        return false;
      }
    }

    public int CursorPosition
    {
      get => this._cursorPos;
      set
      {
        if (TrySetCursorPosition(value))
          DoUpdatePosition();
      }
    }

    /// <summary>
    /// Unlike the setter, this notifies only PositionChanged.
    /// </summary>
    public void SetCursorPosition(int position)
    {
      if (TrySetCursorPosition(position))
      {
        if (PositionChanged != null)
          PositionChanged(_cursorPos);
      }
    }

    public void Insert(char symbol)
    {
      int oldLength = _editableText.Length;
      _editableText.Insert(_cursorPos, symbol);
      // Advances by how much the line grew, so the cursor lands after whatever was actually
      // inserted.
      _cursorPos += _editableText.Length - oldLength;
      DoUpdatePosition();
    }

    public void Insert(string text)
    {
      int oldLength = _editableText.Length;
      _editableText.Insert(_cursorPos, text);
      _cursorPos += _editableText.Length - oldLength;
      DoUpdatePosition();
    }

    public bool Delete()
    {
      if (_cursorPos < _editableText.Length)
      {
        // Removes two units when a pair starts at the cursor; the index stays, and no change is
        // reported.
        int hasSurr = 1;
        if (char.IsSurrogatePair(_editableText.Text, _cursorPos))
          hasSurr = 2;
        _editableText.Remove(_cursorPos, hasSurr);
        return true;
      }
      else
      {
        return false;
      }
    }

    public bool Backspace()
    {
      if (_cursorPos > 0)
      {
        int hasSurr = 1;
        // Steps back over one unit, or two for a pair, and removes from there: with the cursor at
        // 3 after a pair at 1, it removes units 1 and 2 and ends at 1.
        _cursorPos--;
        if (_cursorPos > 0 && char.IsSurrogatePair(_editableText.Text, _cursorPos - 1))
        {
          hasSurr = 2;
          _cursorPos--;
        }
        _editableText.Remove(_cursorPos, hasSurr);
        DoUpdatePosition();
        return true;
      }
      else
      {
        return false;
      }
    }
  }
}
