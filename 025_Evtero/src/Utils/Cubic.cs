using System;

namespace Evtero.Utils
{
	public static partial class Tweeners
	{
		/// <summary>
		/// Cubic curves. The Ease*OnUnitInterval forms are reused by the InOut/OutIn halves and by
		/// TweenersBuilder.Cubic.
		/// </summary>
		public static class Cubic
		{
			public static readonly Func<float, float> EaseInOnUnitIntervalDelegate = EaseInOnUnitInterval;

			public static readonly Func<float, float> EaseOutOnUnitIntervalDelegate = EaseOutOnUnitInterval;

			// Cubic.EaseIn (starts slowly, then increases the velocity over time)
			public static float EaseInOnUnitInterval(float r)
			{
				return r * r * r;
			}

			// Cubic.EaseOut (starts fast, then decelerates)
			public static float EaseOutOnUnitInterval(float r)
			{
				// Equals (r-1)³ + 1, so 0 maps to 0 and 1 maps to 1.
				r -= 1.0f; return r * r * r + 1.0f;
			}

			// Cubic.EasInOut (slow in, slow out)
			public static float EaseInOutOnUnitInterval(float r)
			{
				r *= 2.0f;

				if (r < 1.0f)
				{
					return 0.5f * EaseInOnUnitInterval(r);
				}
				else
                {
					// The second half passes r - 1 in [0; 1] to the ease-out curve, scaled to
					// [0.5; 1].
					return 0.5f * EaseOutOnUnitInterval(r - 1.0f) + 0.5f;
				}
			}

			// Cubic.EaseOutIn
			public static float EaseOutInOnUnitInterval(float r)
			{
				r *= 2.0f;

				if (r > 1.0f)
				{
					// The ease-in half starts at 0.5, because r - 1 is 0 when the input is exactly
					// 0.5.
					return 0.5f * EaseInOnUnitInterval(r - 1.0f) + 0.5f;
				}
				else
				{
					return 0.5f * EaseOutOnUnitInterval(r);
				}
			}

			// Cubic.EaseIn (starts slowly, then increases the velocity over time)
			public static float EaseIn(float r, float x0, float dx)
			{
				return dx * r * r * r + x0;
			}

			// Cubic.EaseOut (starts fast, then decelerates)
			public static float EaseOut(float r, float x0, float dx)
			{
				r -= 1.0f; return dx * (r * r * r + 1.0f) + x0;
			}

			// Cubic.EasInOut (slow in, slow out)
			public static float EaseInOut(float r, float x0, float dx)
			{
				r *= 2.0f;

				if (r < 1.0f)
				{
					return dx / 2.0f * r * r * r + x0;
				}
				else
				{
					// Shifts r to [-1; 0], so (r³ + 2)/2 runs from 0.5 to 1.
					r -= 2.0f; return dx / 2.0f * (r * r * r + 2.0f) + x0;
				}
			}
		}
	}
}
