/*
 * A TouchTranslator that also recognizes gestures. It subscribes to each gesture's event and
 * rewraps it as an Event through DoTranslate. It also adds GesturesGroup to TouchListenerGroup, so
 * translated touches reach the gestures. Gesture events therefore come out of Translated
 * interleaved with the raw touch events. Each gesture still fires only while retained through its
 * TouchListenerRef.
 */
using Evtero.Events;
using Evtero.Graphics;


namespace Evtero.Input
{
	public class GesturesTranslator : TouchTranslator
	{
		public readonly GesturesGroup GesturesGroup;


		/// <summary>
		/// The coordinate system height serves as the dimension that scales the long-tap, swipe and
		/// drag thresholds.
		/// </summary>
		public GesturesTranslator(ITouchPanel touchPanel, RectangleF coordinateSystem, ViewPort viewPort) :
			this(new GesturesGroup(coordinateSystem.Height), touchPanel, coordinateSystem, viewPort)
		{
		}


		public GesturesTranslator(GesturesGroup gesturesGroup, ITouchPanel touchPanel, RectangleF coordinateSystem, ViewPort viewPort) : base(touchPanel,
			coordinateSystem, viewPort)
		{
			GesturesGroup = gesturesGroup;

			GesturesGroup.Tap.Listener.Tap += OnTap;
			GesturesGroup.LongTap.Listener.LongTap += OnLongTap;
			GesturesGroup.DoubleTap.Listener.DoubleTap += OnDoubleTap;
			GesturesGroup.Swipe.Listener.Swipe += OnSwipe;
			GesturesGroup.Pinch.Listener.Pinch += OnPinch;
			GesturesGroup.DragDrop.Listener.DragDrop += OnDragDrop;

			// Without this, the gestures would never see touches, because AbstractTouchTranslator
			// feeds only TouchListenerGroup.
			TouchListenerGroup.AddTouchListener(GesturesGroup);
		}

		private void OnTap(Touch touch)
		{
			DoTranslate(new TapEvent(touch));
		}

		private void OnLongTap(Touch touch)
		{
			DoTranslate(new LongTouchEvent(touch));
		}

		private void OnDoubleTap(Touch touch)
		{
			DoTranslate(new DoubleTouchEvent(touch));
		}

		private void OnSwipe(Touch t, SwipeDirection direction)
		{
			DoTranslate(new SwipeEvent(t, direction));
		}

		private void OnPinch(Touch begin, Touch touch1, Touch touch2, float prevDistance, float curDistance, float scale)
		{
			DoTranslate(new PinchEvent(begin, touch1, touch2, prevDistance, curDistance, scale));
		}

		private void OnDragDrop(Touch begin, Touch current, DragDropState state)
		{
			DoTranslate(new DragDropEvent(begin, current, state));
		}
	}
}
