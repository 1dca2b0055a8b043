/*
 * Tracks every active touch by TouchId and, whenever two or more are down, measures the largest
 * distance between any pair. On Move it raises Pinch with the primary begin touch, the farthest
 * pair, the previous and current distances, and their ratio, then stores the current distance.
 * Begin and End only reset that baseline, so adding or lifting a finger produces no jump. Example:
 * previous 200, current 250 gives scale 1.25. Cancel clears all touches.
 */
using Evtero.Dev;
using System;
using System.Collections.Generic;


namespace Evtero.Input
{
	public class PinchGesture : ITouchListener
	{
		public event Action<Touch, Touch, Touch, float, float, float> Pinch;


		public PinchGesture()
		{
			_touches = new List<Touch>(5);
		}


		public void Begin(Touch begin)
		{
			// Pinch events are raised only after a primary touch has begun, and they carry that
			// touch.
			if (begin.IsPrimary)
			{
				_begin = begin;
			}

			if (!SetTouch(_touches, begin))
			{
				_touches.Add(begin);
			}

			if (_touches.Count > 1)
			{
				Touch t1;
				Touch t2;

				_distance = CalculateMaxDistance(_touches, out t1, out t2);
			}
		}


		public void Move(Touch begin, Touch move)
		{
			// Only touches already tracked are updated; a move for an unknown TouchId changes
			// nothing.
			SetTouch(_touches, move);

			if (_touches.Count > 1)
			{
				Touch t1;
				Touch t2;

				var distance = CalculateMaxDistance(_touches, out t1, out t2);

				if (_begin != null)
				{
					Pinch?.Invoke(_begin, t1, t2, _distance, distance, distance / _distance);
				}

				_distance = distance;
			}
		}


		public void End(Touch begin, Touch up)
		{
			RemoveTouch(_touches, up.TouchId);

			if (_touches.Count > 1)
			{
				Touch t1;
				Touch t2;

				_distance = CalculateMaxDistance(_touches, out t1, out t2);
			}
		}


		public void Cancel(Touch begin)
		{
			_begin = null;
			_touches.Clear();
		}


		private static void RemoveTouch(List<Touch> touches, uint id)
		{
			for (var i = 0; i < touches.Count; i++)
			{
				if (touches[i].TouchId == id)
				{
					touches.RemoveAt(i);
				}
			}
		}


		private static Boolean SetTouch(List<Touch> touches, Touch touch)
		{
			for (var i = 0; i < touches.Count; i++)
			{
				if (touches[i].TouchId == touch.TouchId)
				{
					touches[i] = touch;

					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Compares squared distances over every pair and takes a single square root at the end.
		/// Starting at -1 makes the first pair win even at distance 0. Callers use it only with two
		/// or more touches.
		/// </summary>
		private static float CalculateMaxDistance(List<Touch> touches, out Touch touch1, out Touch touch2)
		{
			var maxDistance = -1.0F;

			touch1 = null;
			touch2 = null;

			for (var i = 0; i < touches.Count; i++)
			{
				var t1 = touches[i];

				for (var j = i + 1; j < touches.Count; j++)
				{
					var t2 = touches[j];

					var distance = Point.DistanceSquared(ref t1.Location, ref t2.Location);

					if (distance > maxDistance)
					{
						maxDistance = distance;
						touch1 = t1;
						touch2 = t2;
					}
				}
			}

			return (float)Math.Sqrt(maxDistance);
		}

		private readonly List<Touch> _touches;
		private Touch _begin;
		private float _distance;
	}
}
