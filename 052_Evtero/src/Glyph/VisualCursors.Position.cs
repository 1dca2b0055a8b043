namespace Evtero.Glyph
{
    public partial class VisualLineCursor
    {
        protected override void OnGlyphProviderChanged(GlyphLineProvider glyphProvider)
        {
            OnCursorPositionChanged(_textCursor != null ? _textCursor.CursorPosition : 0);
        }

        /// <summary> Puts the caret after the glyph the text cursor stands behind. </summary>
        protected override void OnCursorPositionChanged(int position)
        {
            int glyphPosition = _textCursor != null ? _textCursor.CalculateGlyphPosition(position) : position;
            _visualCursorPos = VisualCursorPos(glyphPosition, in _glyphProvider.GetGlyphLine());
        }

        /// <summary> Moves the text cursor to the glyph nearest the x position. </summary>
        public void SetVisualPosition(float x)
        {
            int glyphPosition = GlyphPos(x, in _glyphProvider.GetGlyphLine());
            _textCursor?.SetCursorPosition(_textCursor.CalculateCursorPosition(glyphPosition));
        }
    }

    public partial class VisualBlockCursor
    {
        public VisualCursorPosition CursorPosition => _cursorPosition;

        protected override void OnGlyphProviderChanged(GlyphBlockProvider glyphProvider)
        {
            OnCursorPositionChanged(_textCursor != null ? _textCursor.CursorPosition : 0);
        }

        protected override void OnCursorPositionChanged(int position)
        {
            int glyphPosition = _textCursor != null ? _textCursor.CalculateGlyphPosition(position) : position;
            _cursorPosition = VisualCursorPos(glyphPosition, in _glyphProvider.GetGlyphBlock());
        }

        /// <summary> The line at the y position (clamped to the block) and the glyph its first glyph is. </summary>
        public void CalculateLine(float y, out GlyphPosition position)
        {
            ref readonly GlyphBlock block = ref _glyphProvider.GetGlyphBlock();
            GlyphBlockLine[] lines = block.GlyphsLines;
            position = default(GlyphPosition);
            float top = 0.0f;
            for (int i = 0; i < lines.Length; i++)
            {
                float bottom = top + lines[i].Bounds.Height + block.VerticalJustify;
                position.Line = i;
                if (y < bottom || i == lines.Length - 1)
                {
                    break;
                }
                position.Position += lines[i].Count;
                top = bottom;
            }
        }

        /// <summary> Moves the text cursor to the glyph nearest x on the given line. </summary>
        public void SetVisualPosition(float x, in GlyphPosition position)
        {
            int glyphPosition = GlyphPos(x, position, in _glyphProvider.GetGlyphBlock());
            if (_textCursor != null)
            {
                _textCursor.SetCursorPosition(_textCursor.CalculateCursorPosition(glyphPosition));
            }
            else
            {
                OnCursorPositionChanged(glyphPosition);
            }
        }
    }
}
