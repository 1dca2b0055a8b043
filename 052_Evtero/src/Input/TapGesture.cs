/*
 * Raises Tap on End when the largest squared distance from the start stayed below Threshold.
 * Threshold is compared with the squared distance directly, so the default 200 allows about 14
 * units of drift.
 */
using System;


namespace Evtero.Input
{
	public class TapGesture : ITouchListener
	{
		public event Action<Touch> Tap;


		public TapGesture(int treshold)
		{
			Threshold = treshold;
		}


		public void Begin(Touch begin) { }
		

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
			if (_squareDistance < Threshold && Tap != null)
			{
				Tap(begin);
			}

			Cancel(null);
		}


		public void Cancel(Touch begin)
		{
			// Resetting here lets End and Cancel both start the next touch from zero drift.
			_squareDistance = 0;
		}


		public int Threshold;

		public static int DefaultThreshold = 200;

		private int _squareDistance;
	}
}
