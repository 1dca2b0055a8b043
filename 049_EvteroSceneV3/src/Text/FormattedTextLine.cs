using System;

namespace Evtero.Text
{
	/// <summary>
	/// A line's text and what is shown of it. The shown (visual) text is the watermark while the
	/// text is empty; otherwise the text, or with the formatter on the format applied to the number
	/// (a "{0}" format shows the number alone); then the visual text processor, if any. MaxLength
	/// (when above zero) cuts the text. TextChanged and VisualTextChanged tell of the changes.
	/// </summary>
	public class FormattedTextLine
	{
		private string _text;
		private string _format = "{0}";
		private string _watermark;
		private int _number;
		private int _maxLength;
		private bool _enableFormatter;
		private Func<string, string> _visualTextProcessor;

		public event Action<string> TextChanged;
		public event Action<string> VisualTextChanged;

		public string VisualText { get; private set; }

		public bool IsWaterMarked { get; private set; }

		public string Text
		{
			get => _text;
			set
			{
				if (_maxLength > 0 && value != null && value.Length > _maxLength)
				{
					value = value.Substring(0, _maxLength);
				}
				if (_text != value)
				{
					_text = value;
					TextChanged?.Invoke(_text);
					UpdateVisualText();
				}
			}
		}

		public int Number
		{
			get => _number;
			set
			{
				if (_number != value)
				{
					_number = value;
					UpdateVisualText();
				}
			}
		}

		public string Format
		{
			get => _format;
			set
			{
				if (_format != value)
				{
					_format = value;
					UpdateVisualText();
				}
			}
		}

		public bool EnableFormatter
		{
			get => _enableFormatter;
			set
			{
				if (_enableFormatter != value)
				{
					_enableFormatter = value;
					UpdateVisualText();
				}
			}
		}

		public string Watermark
		{
			get => _watermark;
			set
			{
				if (_watermark != value)
				{
					_watermark = value;
					UpdateVisualText();
				}
			}
		}

		public int MaxLength
		{
			get => _maxLength;
			set
			{
				_maxLength = value;
				Text = _text;
			}
		}

		public Func<string, string> VisualTextProcessor
		{
			get => _visualTextProcessor;
			set
			{
				_visualTextProcessor = value;
				UpdateVisualText();
			}
		}

		private void UpdateVisualText()
		{
			string visual;
			if (_enableFormatter)
			{
				visual = string.Format(System.Globalization.CultureInfo.InvariantCulture, _format ?? "{0}", _number);
				IsWaterMarked = false;
			}
			else if (string.IsNullOrEmpty(_text) && !string.IsNullOrEmpty(_watermark))
			{
				visual = _watermark;
				IsWaterMarked = true;
			}
			else
			{
				visual = _text;
				IsWaterMarked = false;
			}
			if (_visualTextProcessor != null)
			{
				visual = _visualTextProcessor(visual);
			}
			if (VisualText != visual)
			{
				VisualText = visual;
				VisualTextChanged?.Invoke(visual);
			}
		}
	}
}
