using System;

namespace Evtero.Utils
{
	public static partial class Tweeners
	{
		/// <summary>
		/// Quartic curves, built like Cubic with a fourth power. Note that ease-out negates (r-1)⁴
		/// - 1, because an even power is never negative.
		/// </summary>
		public static class Quart
		{
			public static readonly Func<float, float> EaseInOnUnitIntervalDelegate = EaseInOnUnitInterval;

			public static readonly Func<float, float> EaseOutOnUnitIntervalDelegate = EaseOutOnUnitInterval;

			// Quart.EaseIn (starts slowly, then increases the velocity over time)
			public static float EaseInOnUnitInterval(float r)
			{
				return r * r * r * r;
			}

			// Quart.EaseOut (starts fast, then decelerates)
			public static float EaseOutOnUnitInterval(float r)
			{
				// Equals 1 - (r-1)⁴, so 0.5 maps to 0.9375.
				r -= 1.0f; return -(r * r * r * r - 1.0f);
			}

			// Quart.EasInOut (slow in, slow out)
			public static float EaseInOutOnUnitInterval(float r)
			{
				r *= 2.0f;

				if (r < 1.0f)
				{
					return 0.5f * EaseInOnUnitInterval(r);
				}
				else
				{
					// The second half reuses ease-out on r - 1 and lifts the result by 0.5 to keep
					// continuity.
					return 0.5f * EaseOutOnUnitInterval(r - 1.0f) + 0.5f;
				}
			}

			// Quart.EaseOutIn
			public static float EaseOutInOnUnitInterval(float r)
			{
				r *= 2.0f;

				if (r > 1.0f)
				{
					// Ease-in on the second half, so OutIn is flat around the midpoint.
					return 0.5f * EaseInOnUnitInterval(r - 1.0f) + 0.5f;
				}
				else
				{
					return 0.5f * EaseOutOnUnitInterval(r);
				}
			}

			// Quart.EaseIn (starts slowly, then increases the velocity over time)
			public static float EaseIn(float r, float x0, float dx)
			{
				return dx * r * r * r * r + x0;
			}

			// Quart.EaseOut (starts fast, then decelerates)
			public static float EaseOut(float r, float x0, float dx)
			{
				r -= 1.0f; return -dx * (r * r * r * r - 1.0f) + x0;
			}

			// Quart.EasInOut (slow in, slow out)
			public static float EaseInOut(float r, float x0, float dx)
			{
				r *= 2.0f;

				if (r < 1.0f)
				{
					return dx / 2.0f * r * r * r * r + x0;
				}
				else
				{
					// With r in [-1; 0], -(r⁴ - 2)/2 runs from 0.5 to 1. The sign differs from
					// Cubic because of the even power.
					r -= 2.0f; return -dx / 2.0f * (r * r * r * r - 2.0f) + x0;
				}
			}
		}
	}
}
