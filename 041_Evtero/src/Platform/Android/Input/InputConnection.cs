/*
 * Bridges the Android soft keyboard to a plain text and cursor model. The keyboard edits a private
 * SpannableStringBuilder, and a watcher span attached to it reports text and selection changes.
 * Those reports, like text, cursor and input type changes from the app side, go through
 * BatcherCounter, so inside a BeginBatchEdit and EndBatchEdit pair they wait until the outermost
 * batch ends. TextChanged and CursorPositionChanged fire only when the value differs from the
 * cached one, while the restart and selection requests tell the view to resync the keyboard.
 */
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

using Evtero.Input;
using Evtero.Utils;

using System;
using System.Collections.Generic;

namespace Evtero.Platform.Android.Input
{
	public class InputConnection : BaseInputConnection
	{
		private readonly IEditable _editable;
		private readonly Watcher _watcher;
		/// <summary>
		/// Shared by every deferred change, so the keyboard's batch nesting controls when
		/// app-visible events fire.
		/// </summary>
		private readonly BatcherCounter _batcher;

		private SoftInputType _inputType;
		private ActionButtonType _buttonType;
		/// <summary>
		/// These caches hold the last value reported through the events, and the setters compare
		/// against them, not against the editable.
		/// </summary>
		private volatile string _text;
		private volatile int _cursorPosition;

		public event Action? Done;
		public event Action<string>? TextChanged;
		public event Action<int>? CursorPositionChanged;
		public event Action? RequestRestartInput;
		public event Action<int>? RequestUpdateSelection;

		/// <summary>
		/// The base is created as a full editor over the target view, and the watcher is attached
		/// before any text exists.
		/// </summary>
		public InputConnection(AndroidView targetView)
			: base(targetView, true)
		{
			_batcher = new BatcherCounter();
			_editable = new SpannableStringBuilder();
			_watcher = new Watcher(_editable);

			_watcher.TextChanged += OnTextChanged;
			_watcher.CursorChanged += OnCursorPositionChanged;
		}

		private void OnTextChanged()
		{
			// Delegates to the same method on the same target compare equal, so many text changes
			// inside one batch queue this check only once.
			_batcher.RunAfterBatch(() =>
			{
				string text = _editable.ToString() ?? string.Empty;
				if (_text != text)
				{
					_text = text;
					TextChanged?.Invoke(_text);
				}
			});
		}

		private void OnCursorPositionChanged()
		{
			_batcher.RunAfterBatch(() =>
			{
				// A text change without a selection gives -1 here, which is then cached and
				// reported like any other position.
				int cursorPosition = Selection.GetSelectionStart(_editable);
				if (_cursorPosition != cursorPosition)
				{
					_cursorPosition = cursorPosition;
					CursorPositionChanged?.Invoke(_cursorPosition);
				}
			});
		}

		public BatcherCounter Batcher => _batcher;

		public sealed override IEditable Editable => _editable;

		public void SetInputType(SoftInputData data)
		{
			// The restart request is sent only when the input type or the action button actually
			// changes.
			if (_inputType != data.InputType || _buttonType != data.ActionButtonType)
			{
				_inputType = data.InputType;
				_buttonType = data.ActionButtonType;

				_batcher.RunAfterBatch(() =>
				{
					RequestRestartInput?.Invoke();
				});
			}
		}

		public global::Android.Text.InputTypes GetAndroidInputType()
		{
			return MapInputType(_inputType);
		}

		public ImeFlags GetImeFlags()
		{
			// NoExtractUi is set in every case. Without an explicit button, single-line input
			// shows Done and multi-line shows no action, which matches Enter inserting a newline
			// only in multi-line mode.
			switch (_buttonType)
			{
				case ActionButtonType.Go:
					return (ImeFlags)ImeAction.Go | ImeFlags.NoExtractUi;

				case ActionButtonType.Next:
					return (ImeFlags)ImeAction.Next | ImeFlags.NoExtractUi;

				case ActionButtonType.Search:
					return (ImeFlags)ImeAction.Search | ImeFlags.NoExtractUi;

				case ActionButtonType.Send:
					return (ImeFlags)ImeAction.Send | ImeFlags.NoExtractUi;

				default:
					return ImeFlags.NoExtractUi
						| (_inputType != SoftInputType.MultiLine ? (ImeFlags)ImeAction.Done : (ImeFlags)ImeAction.None);
			}
		}

		public string Text
		{
			get { return _text; }
			set
			{
				if (_text != value)
				{
					_batcher.RunAfterBatch(() =>
					{
						// The cursor is clamped to the new text before replacing it: with the
						// cursor at 5 and a new value of "abc" it ends at 3.
						int cursorPosition = MathHelper.Clamp(Selection.GetSelectionStart(_editable), 0, value.Length);

						// Replacing the content fires the watcher, which updates the cached text
						// and raises TextChanged.
						_editable.Replace(0, _editable.Length(), value);

						Selection.SetSelection(_editable, cursorPosition);

						RequestRestartInput?.Invoke();
						RequestUpdateSelection?.Invoke(cursorPosition);
					});
				}
			}
		}

		public int CursorPosition
		{
			get { return _cursorPosition; }
			set
			{
				if (_cursorPosition != value)
				{
					_batcher.RunAfterBatch(() =>
					{
						// The selection uses the clamped position, but RequestUpdateSelection
						// receives the value exactly as it was set.
						Selection.SetSelection(_editable, MathHelper.Clamp(value, 0, _editable.Length()));

						RequestUpdateSelection?.Invoke(value);
					});
				}
			}
		}

		public override bool SendKeyEvent(KeyEvent e)
		{
			int cursorPosition = Selection.GetSelectionStart(_editable);
			// Without a selection there is no insertion point, so the key is consumed and nothing
			// changes.
			if (cursorPosition == -1)
			{
				return true;
			}

			if (e.Action == KeyEventActions.Down)
			{
				switch (e.KeyCode)
				{
					case Keycode.DpadLeft:
						Selection.SetSelection(_editable, MathHelper.Clamp(cursorPosition - 1, 0, _editable.Length()));
						break;

					case Keycode.DpadRight:
						Selection.SetSelection(_editable, MathHelper.Clamp(cursorPosition + 1, 0, _editable.Length()));
						break;

					case Keycode.MoveHome:
						Selection.SetSelection(_editable, 0);
						break;

					case Keycode.MoveEnd:
						Selection.SetSelection(_editable, _editable.Length());
						break;

					case Keycode.Del: // Backspace key
						if (cursorPosition > 0)
						{
							int length = 1;
							string text = _editable.ToString()!;
							int index = cursorPosition - 1;

							// A character outside the basic plane takes two UTF-16 units: for "a"
							// followed by an emoji with the cursor at 3, index 2 becomes 1 and
							// both units, 1 up to 3, are deleted.
							if (index > 0 && char.IsSurrogatePair(text, index - 1))
							{
								length = 2;
								index--;
							}

							_editable.Delete(index, index + length);
						}
						break;

					case Keycode.ForwardDel: // Forward delete key
						if (cursorPosition < _editable.Length())
						{
							int length = 1;

							string text = _editable.ToString()!;
							// The check at the cursor spots a surrogate pair starting there, so
							// both units are removed together.
							if (char.IsSurrogatePair(text, cursorPosition))
							{
								length = 2;
							}

							_editable.Delete(cursorPosition, cursorPosition + length);
						}
						break;
				}

				// Unicode character input; Enter is handled on key up.
				if (e.UnicodeChar != '\0' && e.KeyCode != Keycode.Enter)
				{
					_editable.Insert(cursorPosition, new string((char)e.UnicodeChar, 1));
				}
			}

			if (e.Action == KeyEventActions.Up)
			{
				if (e.KeyCode == Keycode.Enter)
				{
					if (_inputType == SoftInputType.MultiLine)
					{
						// The newline goes in at the cursor read before the key was handled.
						_editable.Insert(cursorPosition, "\n");
					}
					else
					{
						Done?.Invoke();
					}
				}
			}

			// All key presses are consumed here and do not reach the view.
			return true;
		}

		public override bool BeginBatchEdit()
		{
			_batcher.Begin();
			return true;
		}

		public override ExtractedText GetExtractedText(ExtractedTextRequest request, [global::Android.Runtime.GeneratedEnum] GetTextFlags flags)
		{
			// The whole text is always reported from offset 0, with the single-line flag set
			// unless the input type is MultiLine.
			return new ExtractedText
			{
				Text = _editable,
				Flags = _inputType == SoftInputType.MultiLine ? (ExtractedTextFlags)0 : ExtractedTextFlags.SingleLine,
				SelectionStart = Selection.GetSelectionStart(_editable),
				SelectionEnd = Selection.GetSelectionEnd(_editable),
				StartOffset = 0
			};
		}

		public override bool EndBatchEdit()
		{
			// Returns true while an outer batch is still open and false once the outermost batch
			// has finished and run its queued work.
			return _batcher.End();
		}

		private static global::Android.Text.InputTypes MapInputType(SoftInputType inputType)
		{
			// Input types not listed here, including the default, map to plain text.
			return inputType switch
			{
				SoftInputType.Number => global::Android.Text.InputTypes.ClassNumber,
				SoftInputType.EmailAddress => global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextVariationEmailAddress,
				SoftInputType.Password => global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextVariationPassword,
				SoftInputType.MultiLine => global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextFlagMultiLine,
				_ => global::Android.Text.InputTypes.ClassText,
			};
		}

		/// <summary>
		/// Counts nested batch edits and queues work to run when the count returns to zero. Work
		/// arriving while the count is zero runs at once. An End without a matching Begin drives
		/// the count below zero, after which work is queued until the count comes back to zero.
		/// </summary>
		public class BatcherCounter
		{
			private readonly List<Action> _actions = new();

			private int _counter;

			public void Begin()
			{
				_counter++;
			}

			public bool End()
			{
				_counter--;

				if (_counter == 0)
				{
					// The queue is copied and cleared before running, so work queued by a running
					// action is not lost or run twice, and with the count at zero such work runs
					// inline.
					Action[] actions = _actions.ToArray();
					_actions.Clear();

					foreach (Action action in actions)
					{
						action();
					}
				}

				return _counter != 0;
			}

			public void RunAfterBatch(Action action)
			{
				if (_counter == 0)
				{
					action();
				}
				else if (!_actions.Contains(action))
				{
					_actions.Add(action);
				}
			}
		}

		/// <summary>
		/// Watches the editable both as a text watcher and as a span watcher. INoCopySpan keeps the
		/// span from being copied along with the text.
		/// </summary>
		private class Watcher : Java.Lang.Object, ITextWatcher, INoCopySpan, ISpanWatcher
		{
			public event Action? TextChanged;
			public event Action? CursorChanged;

			public Watcher(IEditable editable)
			{
				// The span covers the whole text and is inclusive at both ends, so it keeps
				// covering the text as characters are inserted at either end.
				editable.SetSpan(this, 0, editable.Length(), SpanTypes.InclusiveInclusive);
			}

			public void AfterTextChanged(IEditable? s)
			{
				// Any edit also reports a cursor change, because inserting or deleting text can
				// move the selection.
				TextChanged?.Invoke();
				CursorChanged?.Invoke();
			}

			public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
			{
			}

			public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
			{
			}

			public void OnSpanAdded(ISpannable? text, Java.Lang.Object? what, int start, int end)
			{
				// Only spans whose string form contains START raise CursorChanged, and all other
				// span changes are ignored.
				if (what?.ToString()?.Contains("START") == true)
				{
					CursorChanged?.Invoke();
				}
			}

			public void OnSpanChanged(ISpannable? text, Java.Lang.Object? what, int ostart, int oend, int nstart, int nend)
			{
				if (what?.ToString()?.Contains("START") == true)
				{
					CursorChanged?.Invoke();
				}
			}

			public void OnSpanRemoved(ISpannable? text, Java.Lang.Object? what, int start, int end)
			{
			}
		}
	}
}
