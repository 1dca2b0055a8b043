/*
 * Counts references to a listener's membership in a group. The first Retain adds the listener, and
 * the Release that brings the count back to zero removes it, so Retain and Release calls must be
 * paired.
 */
namespace Evtero.Input
{
	public class TouchListenerRef<T> where T : class, ITouchListener
	{
		public TouchListenerRef(AbstractTouchListenerGroup group, T listener)
		{
			Listener = listener;
			_group = group;
		}


		public void Retain()
		{
			if (_reference == 0)
			{
				_group.AddTouchListener(Listener);
			}

			++_reference;
		}

		public void Release()
		{
			--_reference;

			if (_reference == 0)
			{
				_group.RemoveTouchListener(Listener);
			}
		}


		public readonly T Listener;
		private readonly AbstractTouchListenerGroup _group;
		private int _reference;
	}
}
