/*
 * Detects a press held in place. Begin captures the current SynchronizationContext and starts a
 * one-shot timer for Duration. Move records the largest squared distance from the start, and End
 * or Cancel clears the state and stops the timer. When the timer fires, the callback posts back to
 * the captured context. It raises LongTap only if the touch is still active and the largest
 * distance stayed under the squared threshold. If no context was current at Begin, nothing is
 * posted.
 */
using System;
using System.Threading;


namespace Evtero.Input
{
	public class LongTapGesture : ITouchListener
	{
		public event Action<Touch> LongTap;


		public LongTapGesture(float dimension)
		{
			_timer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);

			// Example: dimension 1000 times 0.03 gives 30, squared to 900. NormalizedThreshold is
			// read only here and in SetDimension.
			_squaredThreshold = dimension * NormalizedThreshold;
			_squaredThreshold *= _squaredThreshold;

			Duration = DefaultLongTapDuration;
		}


		public void SetDimension(float dimension)
		{
			_squaredThreshold = dimension * NormalizedThreshold;
			_squaredThreshold *= _squaredThreshold;
		}


		public void Begin(Touch begin)
		{
			_context = SynchronizationContext.Current;

			_beginTouch = begin;
			// A period of 0 makes the timer fire once.
			_timer.Change(Duration, 0);
		}


		public void Move(Touch begin, Touch move)
		{
			var dx = begin.Location.X - move.Location.X;
			var dy = begin.Location.Y - move.Location.Y;

			var squareDistance = dx * dx + dy * dy;

			if (squareDistance > _squareDistance)
			{
				_squareDistance = squareDistance;
			}
		}


		public void End(Touch begin, Touch end)
		{
			Cancel(null);
		}


		public void Cancel(Touch touch)
		{
			_squareDistance = 0;
			_beginTouch = null;

			_timer.Change(Timeout.Infinite, 0);
		}


		private void TimerCallback(object state)
		{
			_context?.Post(o =>
			{
				// A null _beginTouch means End or Cancel ran before the posted callback, so no
				// LongTap is raised.
				if (_beginTouch != null)
				{
					if (_squareDistance < _squaredThreshold && LongTap != null)
					{
						LongTap(_beginTouch);
					}
				}

				Cancel(null);
			}, null);
		}


		public int Duration;
		public static int DefaultLongTapDuration = 750;
		public static float NormalizedThreshold = 0.03f; // 3 percent of view's dimension

		private readonly Timer _timer;
		private SynchronizationContext _context;
		private Touch _beginTouch;
		private int _squareDistance;
		private float _squaredThreshold;
	}
}
