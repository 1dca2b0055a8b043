/*
 * Forwards key down and key up events from the view to the keyboard base class on the view's
 * render thread. The constructor flag decides whether each event is queued asynchronously or run
 * through the synchronous render thread call. Dispose detaches both handlers, and a hardware
 * keyboard is reported present unless the configuration says there are no keys.
 */
using Android.Content.Res;

using Evtero.Events;
using Evtero.Input;

using System;

namespace Evtero.Platform.Android.Input
{
	internal sealed class Keyboard : AbstractKeyboard
	{
		private readonly AndroidView _view;
		private readonly global::Android.App.Activity _activity;
		private readonly bool _processKeyPressesAsynchronously;

		public Keyboard(global::Android.App.Activity activity, AndroidView view, bool processKeyPressesAsynchronously)
		{
			_view = view;
			_processKeyPressesAsynchronously = processKeyPressesAsynchronously;
			_activity = activity;

			_view.KeyDown += _view_KeyDown;
			_view.KeyUp += _view_KeyUp;
		}

		private void _view_KeyUp(KeyEvent keyEvent)
		{
			MarshalEvent(() =>
			{
				DoKeyUp(keyEvent);
			});
		}

		private void _view_KeyDown(KeyEvent keyEvent)
		{
			MarshalEvent(() =>
			{
				DoKeyDown(keyEvent);
			});
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_view.KeyDown -= _view_KeyDown;
				_view.KeyUp -= _view_KeyUp;
			}
		}

		/// <summary>
		/// When the resources or configuration are missing, the comparison is against null and so
		/// reports a keyboard as present.
		/// </summary>
		public override bool HardwareKeyboardPresent => _activity.Resources?.Configuration?.Keyboard != KeyboardType.Nokeys;

		private void MarshalEvent(Action action)
		{
			// Chooses between RunOnRenderThreadAsync and RunOnRenderThread for every key event,
			// depending on the flag given at construction.
			if (_processKeyPressesAsynchronously)
			{
				_view.RunOnRenderThreadAsync(action);
			}
			else
			{
				_view.RunOnRenderThread(action);
			}
		}
	}
}
