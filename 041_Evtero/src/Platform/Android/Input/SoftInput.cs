using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views.InputMethods;

using Evtero.Events;
using Evtero.Input;

using System;

namespace Evtero.Platform.Android.Input
{
	/// <summary>
	/// The system soft keyboard over the view's input connection. Showing loads the receiver's input
	/// type, text and cursor into the connection and asks the input method to show itself for the
	/// view; what is typed comes back to the receiver as text, cursor and done events on the render
	/// thread, queued or blocking as chosen at construction. View and input method calls are made on
	/// the main thread. The keyboard's height is the part of the window it covers, measured on every
	/// layout pass.
	/// </summary>
	internal sealed class SoftInput : AbstractSoftInput
	{
		private readonly AndroidView _view;
		private readonly bool _processAsynchronously;
		private readonly InputMethodManager _inputMethodManager;
		private readonly GlobalLayoutListener _layoutListener;
		private readonly Rect _visibleFrame = new Rect();
		private int _keyboardHeight;

		public SoftInput(Activity activity, AndroidView view, bool processAsynchronously)
		{
			_view = view;
			_processAsynchronously = processAsynchronously;
			_inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
			_layoutListener = new GlobalLayoutListener();
			_layoutListener.GlobalLayoutChanged += OnGlobalLayoutChanged;
			// The platform is made on the GL thread; the view tree belongs to the main thread.
			_view.MainThreadEnvironment.MarshalAsync(() => _view.ViewTreeObserver.AddOnGlobalLayoutListener(_layoutListener));
		}

		protected override void ShowImpl(SoftInputData data, bool receiverChange)
		{
			_view.MainThreadEnvironment.MarshalAsync(() =>
			{
				var connection = _view.InputConnection;
				if (connection == null)
				{
					connection = new InputConnection(_view);
					connection.TextChanged += OnTextChanged;
					connection.CursorPositionChanged += OnCursorPositionChanged;
					connection.Done += OnDone;
					connection.RequestRestartInput += OnRequestRestartInput;
					connection.RequestUpdateSelection += OnRequestUpdateSelection;
					_view.InputConnection = connection;
				}
				connection.SetInputType(data);
				connection.Text = data.Text ?? string.Empty;
				connection.CursorPosition = data.CursorPosition;

				_view.RequestFocus();
				// Another receiver's edit must not go on in the input method's state.
				if (receiverChange)
				{
					_inputMethodManager.RestartInput(_view);
				}
				_inputMethodManager.ShowSoftInput(_view, ShowFlags.Implicit);
			});
		}

		protected override void HideImpl()
		{
			_view.MainThreadEnvironment.MarshalAsync(() =>
			{
				_inputMethodManager.HideSoftInputFromWindow(_view.WindowToken, HideSoftInputFlags.None);
			});
		}

		protected override void SetTextImpl(string text)
		{
			_view.MainThreadEnvironment.MarshalAsync(() =>
			{
				if (_view.InputConnection != null)
				{
					_view.InputConnection.Text = text ?? string.Empty;
				}
			});
		}

		protected override void SetCursorPosImpl(int position)
		{
			_view.MainThreadEnvironment.MarshalAsync(() =>
			{
				if (_view.InputConnection != null)
				{
					_view.InputConnection.CursorPosition = position;
				}
			});
		}

		private void OnTextChanged(string text)
		{
			MarshalEvent(() =>
			{
				var textEvent = new TextEvent(text);
				DoTextEvent(textEvent);
				// The receiver changed what was typed (e.g. cut it to its length): the input
				// method's text follows.
				if (textEvent.ProcessedText != null)
				{
					SetTextImpl(textEvent.ProcessedText);
				}
			});
		}

		private void OnCursorPositionChanged(int position) => MarshalEvent(() => DoCursorEvent(position));

		private void OnDone() => MarshalEvent(DoDoneEvent);

		private void OnRequestRestartInput() => _inputMethodManager.RestartInput(_view);

		private void OnRequestUpdateSelection(int position) =>
			_inputMethodManager.UpdateSelection(_view, position, position, -1, -1);

		/// <summary>
		/// The keyboard covers the bottom of the window: its height is what the visible frame leaves
		/// out below. Show and hide events go with a change from or to zero.
		/// </summary>
		private void OnGlobalLayoutChanged()
		{
			_view.GetWindowVisibleDisplayFrame(_visibleFrame);
			int height = Math.Max(0, _view.RootView.Height - _visibleFrame.Bottom);
			if (height == _keyboardHeight)
			{
				return;
			}
			bool wasHidden = _keyboardHeight == 0;
			_keyboardHeight = height;
			MarshalEvent(() =>
			{
				if (wasHidden)
				{
					DoShowEvent();
				}
				else if (height == 0)
				{
					DoHideEvent();
				}
				DoKeyboardHeightChanged(height);
			});
		}

		private void MarshalEvent(Action action)
		{
			if (_processAsynchronously)
			{
				_view.RunOnRenderThreadAsync(action);
			}
			else
			{
				_view.RunOnRenderThread(action);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_view.ViewTreeObserver.RemoveOnGlobalLayoutListener(_layoutListener);
				_layoutListener.GlobalLayoutChanged -= OnGlobalLayoutChanged;
				var connection = _view.InputConnection;
				if (connection != null)
				{
					connection.TextChanged -= OnTextChanged;
					connection.CursorPositionChanged -= OnCursorPositionChanged;
					connection.Done -= OnDone;
					connection.RequestRestartInput -= OnRequestRestartInput;
					connection.RequestUpdateSelection -= OnRequestUpdateSelection;
				}
			}
		}
	}
}
