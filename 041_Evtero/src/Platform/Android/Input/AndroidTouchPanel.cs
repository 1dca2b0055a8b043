/*
 * Turns Android motion events into touch panel callbacks. OnTouchEvent tracks each pressed pointer
 * in a dictionary keyed by Android pointer id, from down to up or cancel, so that later move and
 * up events can reuse the stored primary flag and touch id. OnMotionEvent handles hover and
 * vertical scroll, which are never stored. Every callback is handed to the thread environment
 * through MarshalAsync, while the dictionary is read and written only in the event methods
 * themselves and never inside the marshaled work.
 */
using Android.Content.Res;
using Android.Views;

using Evtero.Input;
using Evtero.Threading;

using System;
using System.Collections.Generic;

namespace Evtero.Platform.Android.Input
{
	internal class AndroidTouchPanel : AbstractTouchPanel
	{
		private readonly IThreadEnvironment _environment;
		/// <summary>
		/// Pointers that are currently down, keyed by Android pointer id. Entries are added on down
		/// and removed on up, and all are dropped on cancel.
		/// </summary>
		private readonly Dictionary<int, Touch> _touches;

		public AndroidTouchPanel(IThreadEnvironment environment)
		{
			_environment = environment;
			_touches = new Dictionary<int, Touch>(10);
		}

		/// <summary>
		/// Generic motion events: only hover moves and scroll wheel changes are handled, and all
		/// other actions are ignored.
		/// </summary>
		public void OnMotionEvent(MotionEvent e)
		{
			switch (e.Action)
			{
				case MotionEventActions.HoverMove:
					int hoverTouchId = e.GetPointerId(e.ActionIndex);

					Touch hoverTouch = new(
						ConvertDeviceType(e.Device),
						isPrimary: true,
						touchId: (uint)hoverTouchId,
						position: new Point((int)e.GetX(e.ActionIndex), (int)e.GetY(e.ActionIndex)),
						timestamp: e.EventTime);

					_environment.MarshalAsync<Touch>(DoPointerMove, hoverTouch);

					break;

				case MotionEventActions.Scroll:
					int scrollTouchId = e.GetPointerId(e.ActionIndex);
					// Only the vertical scroll axis is read, so horizontal scrolling produces no
					// wheel event.
					float delta = e.GetAxisValue(Axis.Vscroll);

					Touch scrollTouch = new(
						ConvertDeviceType(e.Device),
						isPrimary: true,
						touchId: (uint)scrollTouchId,
						position: new Point((int)e.GetX(e.ActionIndex), (int)e.GetY(e.ActionIndex)),
						timestamp: e.EventTime);

					// The delta is captured by the closure, because the marshaled work runs after
					// this event method has returned.
					_environment.MarshalAsync(() =>
					{
						DoWheelChanged(scrollTouch, Direction.Vertical, delta);
					});

					break;
			}
		}

		/// <summary>
		/// ActionMasked strips the pointer index bits, so secondary pointer downs and ups reach the
		/// cases below whatever index they carry.
		/// </summary>
		public void OnTouchEvent(MotionEvent e)
		{
			switch (e.ActionMasked)
			{
				case MotionEventActions.Down:
					int downTouchId = e.GetPointerId(e.ActionIndex);

					Touch downTouch = new(
						ConvertDeviceType(e.Device),
						isPrimary: true,
						touchId: (uint)downTouchId,
						position: new Point((int)e.GetX(e.ActionIndex), (int)e.GetY(e.ActionIndex)),
						timestamp: e.EventTime);

					// A repeated down for the same pointer id overwrites the stored entry rather
					// than adding a second one.
					_touches[downTouchId] = downTouch;

					_environment.MarshalAsync<Touch>(DoDown, downTouch);
					break;

				case MotionEventActions.PointerDown:
				case MotionEventActions.Pointer2Down:
				case MotionEventActions.Pointer3Down:
					int pointerDownTouchId = e.GetPointerId(e.ActionIndex);

					// Any pointer after the first is stored as non-primary, and that flag is
					// carried into its later move and up events.
					Touch pointerDownTouch = new(
						ConvertDeviceType(e.Device),
						isPrimary: false,
						touchId: (uint)pointerDownTouchId,
						position: new Point((int)e.GetX(e.ActionIndex), (int)e.GetY(e.ActionIndex)),
						timestamp: e.EventTime);

					_touches[pointerDownTouchId] = pointerDownTouch;

					_environment.MarshalAsync<Touch>(DoDown, pointerDownTouch);
					break;

				case MotionEventActions.Up:
				case MotionEventActions.PointerUp:
				case MotionEventActions.Pointer2Up:
				case MotionEventActions.Pointer3Up:
					int upTouchId = e.GetPointerId(e.ActionIndex);
					// An up for a pointer that was never recorded, for example after a cancel, is
					// dropped silently.
					if (_touches.TryGetValue(upTouchId, out Touch down))
					{
						Touch up = new(
							ConvertDeviceType(e.Device),
							down.IsPrimary,
							down.TouchId,
							new Point((int)e.GetX(e.ActionIndex), (int)e.GetY(e.ActionIndex)),
							e.EventTime);

						_touches.Remove(upTouchId);

						_environment.MarshalAsync(() =>
						{
							DoUp(down, up);
						});
					}
					break;

				case MotionEventActions.Move:
					// The array is sized to the pointer count but only the first count entries are
					// filled, since pointers without a stored down are skipped.
					TouchPair[] movedTouches = new TouchPair[e.PointerCount];
					int count = 0;

					for (int i = 0; i < e.PointerCount; i++)
					{
						int touchId = e.GetPointerId(i);
						if (_touches.TryGetValue(touchId, out Touch previousTouch))
						{
							Touch currentTouch = new(
								ConvertDeviceType(e.Device),
								previousTouch.IsPrimary,
								previousTouch.TouchId,
								new Point((int)e.GetX(i), (int)e.GetY(i)),
								e.EventTime);

							// Down is always the touch stored at press time, because moves never
							// update the dictionary, so each pair runs from the original press to
							// the current position.
							movedTouches[count].Down = previousTouch;
							movedTouches[count].Move = currentTouch;
							count++;
						}
					}

					_environment.MarshalAsync(() =>
					{
						for (int i = 0; i < count; i++)
						{
							DoMove(movedTouches[i].Down, movedTouches[i].Move);
						}
					});

					break;

				case MotionEventActions.Cancel:
					int cancelTouchId = e.GetPointerId(e.ActionIndex);
					if (_touches.TryGetValue(cancelTouchId, out Touch canceledTouch))
					{
						// Every tracked pointer is forgotten, but DoCancel is raised only for the
						// pointer at the action index, and only when that pointer was tracked.
						_touches.Clear();

						_environment.MarshalAsync<Touch>(DoCancel, canceledTouch);
					}
					break;
			}
		}

		private TouchDeviceType ConvertDeviceType(InputDevice? inputDevice)
		{
			if (inputDevice is not null)
			{
				// The switch compares the whole Sources value for equality, so a device that
				// reports a combination of source flags matches no case and falls back to Unknown.
				switch (inputDevice.Sources)
				{
					case InputSourceType.Mouse:
					case InputSourceType.Trackball:
					case InputSourceType.Touchpad:
						return TouchDeviceType.Mouse;

					case InputSourceType.Touchscreen:
					case InputSourceType.TouchNavigation:
						return TouchDeviceType.Touch;

					case InputSourceType.Stylus:
					case InputSourceType.BluetoothStylus:
						return TouchDeviceType.Pen;
				}
			}

			return TouchDeviceType.Unknown;
		}

		protected override void Dispose(bool disposing)
		{
		}
	}
}
