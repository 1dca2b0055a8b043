/*
 * Detects a swipe from its overall displacement and average speed. Begin resets and arms the
 * gesture. The first Move restarts the timer from that move. Each move feeds the step from the
 * previous location into a median filter. Once the filter yields a value, its direction is fixed
 * as the swipe direction, and a later median pointing another way cancels the gesture. End takes
 * the direction from begin to up and raises Swipe only if the distance exceeds _unitsPerMs times
 * the elapsed time.
 */
using Evtero.Utils;
using System;
using Evtero.Dev;

namespace Evtero.Input
{
	public class SwipeGesture : ITouchListener
	{
		public event Action<Touch, SwipeDirection> Swipe;


		[Flags]
		private enum State : int
		{
			None = 0,
			Begin = 1,
			Move = 2,
		}


		public SwipeGesture(float dimension)
		{
			// _dimension must be set before the NormalizedTargetSwipeSpeed setter runs, because
			// the setter derives _unitsPerMs from it.
			_dimension = dimension;
			_medianFilter = new MedianFilter(10, 30);
			NormalizedTargetSwipeSpeed = DefaultNormalizedTargetSwipeSpeed;
		}


		public float NormalizedTargetSwipeSpeed
		{
			get { return _normalizedTargetSwipeSpeed; }
			set
			{
				_normalizedTargetSwipeSpeed = value;

				// Example: dimension 1000 at 0.25 gives 250 units per 1000 time units, so
				// _unitsPerMs is 0.25.
				var targetSpeed = _dimension*_normalizedTargetSwipeSpeed;

				_unitsPerMs = targetSpeed/1000;
			}
		}

		//The first point of the touch
		public void Begin(Touch begin)
		{
			Cancel(null);

			_beginTime = begin.Time;
			_prevLocation = begin.Location;
			
			_state = State.Begin;
		}

		//Are there any moves?
		public void Move(Touch begin, Touch move)
		{
			if ((_state & State.Begin) != 0)
			{
				if ((_state & State.Move) == 0)
				{
					// Timing starts at the first move, not at touch down, so a pause before moving
					// does not lower the measured speed.
					_beginTime = move.Time;

					_state |= State.Move;
				}

				// Deltas run previous minus current, so a positive dx means the touch moved toward
				// smaller X, which maps to Left.
				var dsx = _prevLocation.X - move.Location.X;
				var dsy = _prevLocation.Y - move.Location.Y;

				_prevLocation = move.Location;

				_medianFilter.AddValue(new Vector2D(dsx, dsy));

				Vector2D median;

				if (_medianFilter.GetValue(out median))
				{
					var direction = GetDirection(median.X, median.Y);

					if (_prevDirection == SwipeDirection.Unknown)
					{
						_prevDirection = direction;
						return;
					}

					if (_prevDirection != direction)
					{
						Log.Debug("swipe cancelling");

						Cancel(null);
					}
				}
			}
		}

		private SwipeDirection GetDirection(float dx, float dy)
		{
			var adx = dx < 0? -dx : dx;
			var ady = dy < 0? -dy : dy;

			// Equal magnitudes, or zero on the dominant axis, keep _prevDirection, which may be
			// Unknown.
			var dir = _prevDirection;

			if (adx > ady)
			{
				if (dx > 0)
				{
					dir = SwipeDirection.Left;
				}
				else if (dx < 0)
				{
					dir = SwipeDirection.Right;
				}
			}
			else if (adx < ady)
			{
				if (dy > 0)
				{
					dir = SwipeDirection.Up;
				}
				else if (dy < 0)
				{
					dir = SwipeDirection.Down;
				}
			}

			return dir;
		}

		public void End(Touch begin, Touch up)
		{
			if ((_state & State.Begin) != 0)
			{
				var dx = begin.Location.X - up.Location.X;
				var dy = begin.Location.Y - up.Location.Y;

				var dir = GetDirection(dx, dy);

				// Extremely short swipes happen at very high speed

				var deltaTime = up.Time - _beginTime;

				if (deltaTime > 0)
				{
					// Minimum distance for the elapsed time. Example: over 200 time units at 0.25
					// per unit, the swipe must exceed 50 units; comparing squares avoids a square
					// root.
					var speed = _unitsPerMs * deltaTime;

					if (dx * dx + dy * dy > speed * speed)
					{
						Log.Debug("swipe direction {0}", dir);

						Swipe?.Invoke(begin, dir);
					}
				}

			}

			// Every End resets the gesture, whether or not a swipe was raised.
			Cancel(null);
		}

		public void Cancel(Touch touch)
		{
			_state          = State.None;
			_prevDirection  = SwipeDirection.Unknown;

			_medianFilter.Reset();
		}

		public static float DefaultNormalizedTargetSwipeSpeed = 0.25f;

		private State _state;

		private readonly MedianFilter _medianFilter;

		private readonly float _dimension;

		private SwipeDirection _prevDirection;

		private Point _prevLocation;

		private long _beginTime;

		private float _unitsPerMs;

		private float _normalizedTargetSwipeSpeed;
	}
}
