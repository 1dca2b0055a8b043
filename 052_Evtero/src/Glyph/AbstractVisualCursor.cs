/*
 * Keeps a visual cursor in step with a glyph provider and a text cursor. Setting GlyphProvider or
 * TextCursor moves the event subscriptions from the old object to the new one and replays the
 * current state at once. A provider change copies BaseOffset and LineHeight into Parameters,
 * raises ParametersChanged only when either value differs, and then always calls
 * OnGlyphProviderChanged. Cursor moves reach OnCursorPositionChanged only while a provider is set.
 */
using Evtero.Text;
using System;

namespace Evtero.Glyph
{
	public abstract class AbstractVisualCursor<T> where T : BaseGlyphProvider
	{
		protected AbstractVisualCursor() {}


		protected abstract void OnGlyphProviderChanged(T glyphProvider);

		protected abstract void OnCursorPositionChanged(int position);


		public event Action<VisualCursorParameters> ParametersChanged;

		public VisualCursorParameters Parameters => _parameters;


		public TextCursor TextCursor
		{
			set
			{
				if (_textCursor != value)
				{
					if (_textCursor != null)
					{
						_textCursor.PositionChanged -= TextCursor_PositionChanged;
					}

					_textCursor = value;

					if (_textCursor != null)
					{
						_textCursor.PositionChanged += TextCursor_PositionChanged;
						// Pushes the current position at once so the subclass is not stale until
						// the next move; it is dropped if no provider is set yet.
						TextCursor_PositionChanged(_textCursor.CursorPosition);
					}
				}
			}
		}

		public T GlyphProvider
		{
			get { return _glyphProvider; }
			set
			{
				if (_glyphProvider != value)
				{
					if (_glyphProvider != null)
					{
						_glyphProvider.Changed -= _glyphLineProvider_Changed;
					}

					_glyphProvider = value;

					if (_glyphProvider != null)
					{
						_glyphProvider.Changed += _glyphLineProvider_Changed;
						// Replays the provider state on attach, so Parameters and the subclass
						// reflect the new provider before its first Changed event.
						_glyphLineProvider_Changed();
					}
				}
			}
		}


		private void TextCursor_PositionChanged(int position)
		{
			if (_glyphProvider != null)
			{
				OnCursorPositionChanged(position);
			}
		}

		private void _glyphLineProvider_Changed()
		{
			var baseOffset = _glyphProvider.BaseOffset;
			var lineHeight = _glyphProvider.LineHeight;

			// Comparing first keeps ParametersChanged quiet for provider changes that leave offset
			// and line height as they were.
			if (baseOffset != _parameters.BaseOffset || lineHeight != _parameters.LineHeight)
			{
				_parameters.BaseOffset = baseOffset;
				_parameters.LineHeight = lineHeight;

				ParametersChanged?.Invoke(_parameters);
			}

			OnGlyphProviderChanged(_glyphProvider);
		}


		private VisualCursorParameters _parameters;
		protected T _glyphProvider;
		protected TextCursor _textCursor;
	}
}
