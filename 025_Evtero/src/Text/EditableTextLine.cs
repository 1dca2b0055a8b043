/*
 * Holds one editable line of text in a StringBuilder, applies length-limited edits, and reports
 * the new string after each change. Most edits go through DoUpdateText, which raises the
 * TextChanged event and then the delegate given to the constructor; SetText is the exception and
 * raises only the event. Edits that would exceed MaxLength are dropped whole, while whole-text
 * assignment truncates instead.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Evtero.Text
{
    public class EditableTextLine
    {
        /// <summary>
        /// Zero or a negative value means no limit, as CheckLength shows.
        /// </summary>
        public int MaxLength;

        public event Action<string> TextChanged;

        private readonly Action<string> _textChangedDelegate;
        private readonly StringBuilder _text;

        public EditableTextLine(Action<string> textChangedDelegate)
        {
            _textChangedDelegate = textChangedDelegate;
            _text = new StringBuilder();
        }

        public int Length => _text.Length;

        public void SetText(string text)
        {
            // Unlike the Text setter, this skips the constructor delegate.
            if (TrySetText(text))
                TextChanged?.Invoke(_text.ToString());
        }

        public string Text
        {
            get => _text.ToString();
            set
            {
                if (TrySetText(value))
                    DoUpdateText(_text.ToString());
            }
        }

        public void Append(char symbol)
        {
            if (symbol == default(char) || !CheckLength(_text.Length + 1))
                return;
            _text.Append(symbol);
            DoUpdateText(_text.ToString());
        }

        public void Append(string text)
        {
            if (string.IsNullOrEmpty(text) || !CheckLength(_text.Length + text.Length))
                return;
            _text.Append(text);
            DoUpdateText(_text.ToString());
        }

        public void Insert(int index, char symbol)
        {
            if (symbol == default(char) || index < 0 || index > _text.Length || !CheckLength(_text.Length + 1))
                return;
            _text.Insert(index, symbol);
            DoUpdateText(_text.ToString());
        }

        public void Insert(int index, string text)
        {
            if (string.IsNullOrEmpty(text) || index < 0 || index > _text.Length || !CheckLength(_text.Length + text.Length))
                return;
            _text.Insert(index, text);
            DoUpdateText(_text.ToString());
        }

        /// <summary>
        /// Replaces the half-open range [startIndex, endIndex); the length check uses the resulting
        /// length, e.g. length 10, range 2..5 and text of 4 gives 11. Empty text is rejected, so
        /// this cannot delete.
        /// </summary>
        public void Replace(int startIndex, int endIndex, string text)
        {
            if (string.IsNullOrEmpty(text) 
                || startIndex < 0 || startIndex > endIndex || endIndex > _text.Length 
                || !CheckLength(_text.Length + text.Length - (endIndex - startIndex)))
                return;
            _text.Remove(startIndex, endIndex - startIndex);
            _text.Insert(startIndex, text);
            DoUpdateText(_text.ToString());
        }

        public void Remove(int index, int count)
        {
            // Clamps the range to the buffer: index -2 with count 5 becomes index 0, count 3; a
            // range that still has no characters does nothing.
            if (index < 0)
            {
                count += index;
                index = 0;
            }
            if (index + count > _text.Length)
                count = _text.Length - index;
            if (count <= 0)
                return;
            _text.Remove(index, count);
            DoUpdateText(_text.ToString());
        }

        /// <summary>
        /// Removes only the last char and reports whether anything was removed.
        /// </summary>
        public bool Delete()
        {
            if (_text.Length <= 0)
                return false;
            _text.Remove(_text.Length - 1, 1);
            DoUpdateText(_text.ToString());
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TrySetText(string text)
        {
            // Null or unchanged text returns false, so no notification fires.
            if (text == null || _text.ToString().Equals(text))
                return false;
            int textLength = text.Length;
            if (!CheckLength(textLength))
            {
                textLength = MaxLength;
                // Truncation backs off one char rather than keep a lone high surrogate: MaxLength
                // 3 on ab followed by an emoji (a surrogate pair at 2 and 3) keeps ab.
                if (textLength > 0 && char.IsHighSurrogate(text[textLength - 1]))
                    textLength--;
            }
            _text.Clear();
            _text.Append(text, 0, textLength);
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool CheckLength(int length) => MaxLength <= 0 || length <= MaxLength;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DoUpdateText(string value)
        {
            TextChanged?.Invoke(value);
            _textChangedDelegate?.Invoke(value);
        }
    }

}
