/*
 * Turns raw touch panel events into Event objects. The TouchPanel setter hooks six panel events.
 * Each handler rewrites Location from ScreenLocation through the abstract TranslatePoint, then
 * raises Translated and, for down, move, up and cancel, feeds TouchListenerGroup. On down and move
 * the raw event is raised before listeners run. On up and cancel the listeners run first, so
 * gesture events they raise come before the UpEvent or CancelTouchEvent. Wheel and pointer-move
 * events go only to Translated.
 */
using Evtero.Events;
using System;


namespace Evtero.Input
{
	public abstract class AbstractTouchTranslator : Disposable
	{
		public event Action<Event> Translated;


		protected AbstractTouchTranslator(ITouchPanel panel)
		{
			TouchPanel = panel;

			// Listeners added to this group receive touches already converted into translated
			// coordinates.
			TouchListenerGroup = new AbstractTouchListenerGroup();
		}


		protected void DoTranslate(Event ev)
		{
			if (Translated != null)
			{
				Translated(ev);
			}
		}


		private void OnBegin(Touch beginTouch)
		{
			beginTouch.Location = TranslatePoint(beginTouch.ScreenLocation);

			DoTranslate(new TouchEvent(beginTouch));

			TouchListenerGroup.Begin(beginTouch);
		}

		private void OnMove(Touch beginTouch, Touch moveTouch)
		{
			beginTouch.Location = TranslatePoint(beginTouch.ScreenLocation);
			moveTouch.Location = TranslatePoint(moveTouch.ScreenLocation);

			DoTranslate(new MoveEvent(beginTouch, moveTouch));

			TouchListenerGroup.Move(beginTouch, moveTouch);
		}

		private void OnEnd(Touch beginTouch, Touch upTouch)
		{
			beginTouch.Location = TranslatePoint(beginTouch.ScreenLocation);
			upTouch.Location = TranslatePoint(upTouch.ScreenLocation);

			// Listeners run before the UpEvent is raised, so tap, swipe or drop events that they
			// raise reach subscribers ahead of it.
			TouchListenerGroup.End(beginTouch, upTouch);

			DoTranslate(new UpEvent(beginTouch, upTouch));
		}

		private void OnCancel(Touch beginTouch)
		{
			beginTouch.Location = TranslatePoint(beginTouch.ScreenLocation);

			// Same order as OnEnd: gesture cancellations are raised before the CancelTouchEvent.
			TouchListenerGroup.Cancel(beginTouch);

			DoTranslate(new CancelTouchEvent(beginTouch));
		}

		private void OnPointerMove(Touch touch)
		{
			touch.Location = TranslatePoint(touch.ScreenLocation);

			DoTranslate(new PointerMoveEvent(touch));
		}


		private void OnWheelChanged(Touch touch, Direction direction, float wheelDelta)
		{
			touch.Location = TranslatePoint(touch.ScreenLocation);

			DoTranslate(new WheelEvent(touch, direction, wheelDelta));
		}

		public ITouchPanel TouchPanel
		{
			get
			{
				return _panel;
			}
			set
			{
				// Detaching from the previous panel first keeps handlers from staying on both
				// panels when the panel is replaced.
				if (_panel != null)
				{
					_panel.Down -= OnBegin;
					_panel.Move -= OnMove;
					_panel.Up -= OnEnd;
					_panel.Cancel -= OnCancel;
					_panel.WheelChanged -= OnWheelChanged;
					_panel.PointerMoved -= OnPointerMove;
				}

				_panel = value;

				if (_panel != null)
				{
					_panel.Down += OnBegin;
					_panel.Move += OnMove;
					_panel.Up += OnEnd;
					_panel.Cancel += OnCancel;
					_panel.WheelChanged += OnWheelChanged;
					_panel.PointerMoved += OnPointerMove;
				}
			}
		}

		protected override void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				// Only the panel events are detached here; the _panel reference itself is kept.
				if (_panel != null)
				{
					_panel.Down -= OnBegin;
					_panel.Move -= OnMove;
					_panel.Up -= OnEnd;
					_panel.Cancel -= OnCancel;
					_panel.WheelChanged -= OnWheelChanged;
					_panel.PointerMoved -= OnPointerMove;
				}
			}
		}

		/// <summary>
		/// Maps a panel screen point into the coordinate space that translated events and listeners
		/// use.
		/// </summary>
		protected abstract Point TranslatePoint(Point point);

		public readonly AbstractTouchListenerGroup TouchListenerGroup;

		private ITouchPanel _panel;
	}
}
