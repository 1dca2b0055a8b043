using System;
using Evtero;

namespace ReelsEngine.Components
{
	/// <summary>
	/// A velocity curve stepped by the reel systems once a frame: from a start to an end velocity
	/// over Duration frames, eased by a time function.
	/// </summary>
	public class VelocityInterpolation
	{
		public float Duration { get; private set; }

		public Vector2D From { get; private set; }

		public Vector2D To { get; private set; }

		public float Elapsed { get; private set; }

		public Vector2D Value { get; private set; }

		private Func<Vector2D, Vector2D, float, Vector2D> _interpolate = Vector2D.LinearInterpolationDelegate;

		/// <summary>
		/// Maps the progress, called as (0, 1, progress), to the eased progress.
		/// </summary>
		private Func<float, float, float, float> _timeFunction = Evtero.Utils.MathHelper.LinearFloatInterpolationDelegate;

		public bool IsDone => Elapsed >= Duration;

		public VelocityInterpolation WithParameters(float duration, Vector2D from, Vector2D to, Func<Vector2D, Vector2D, float, Vector2D> interpolate)
		{
			Duration = duration;
			From = from;
			To = to;
			_interpolate = interpolate;
			Elapsed = 0;
			Value = duration > 0 ? from : to;
			return this;
		}

		public VelocityInterpolation WithTimeFunction(Func<float, float, float, float> timeFunction)
		{
			_timeFunction = timeFunction;
			return this;
		}

		/// <summary>
		/// Advances by the given number of frames; the last step lands exactly on the end velocity.
		/// </summary>
		public void Step(float time)
		{
			Elapsed += time;
			if (Elapsed >= Duration)
			{
				Value = To;
				return;
			}
			Value = _interpolate(From, To, _timeFunction(0f, 1f, Elapsed / Duration));
		}
	}
}
