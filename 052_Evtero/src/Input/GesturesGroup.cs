/*
 * Bundles six gesture recognizers, each wrapped in a TouchListenerRef that points back to this
 * group. None of them is added to the group when it is built. Only TouchListenerRef.Retain adds
 * one, so a gesture receives touches only while it is retained. LongTap, Swipe and DragDrop scale
 * their thresholds by dimension. Tap uses TapGesture.DefaultThreshold.
 */
using Gestures;


namespace Evtero.Input
{
	public class GesturesGroup : AbstractTouchListenerGroup
	{
		public readonly TouchListenerRef<TapGesture>      Tap;
		public readonly TouchListenerRef<LongTapGesture>  LongTap;
		public readonly TouchListenerRef<DoubleTapGesture> DoubleTap;
		public readonly TouchListenerRef<SwipeGesture>    Swipe;
		public readonly TouchListenerRef<PinchGesture>    Pinch;
		public readonly TouchListenerRef<DragDropGesture> DragDrop;


		public GesturesGroup(float dimension)
		{
			LongTap = new TouchListenerRef<LongTapGesture>(this,   new LongTapGesture(dimension));
			Swipe = new TouchListenerRef<SwipeGesture>(this,       new SwipeGesture(dimension));
			Tap = new TouchListenerRef<TapGesture>(this,           new TapGesture(TapGesture.DefaultThreshold));
			DoubleTap = new TouchListenerRef<DoubleTapGesture>(this, new DoubleTapGesture());
			Pinch = new TouchListenerRef<PinchGesture>(this,       new PinchGesture());
			DragDrop = new TouchListenerRef<DragDropGesture>(this, new DragDropGesture(dimension));
		}
	}
}
