using System;

namespace Evtero.Utils
{
	public static partial class Tweeners
	{
		/// <summary>
		/// Quintic curves. They have the same shape and continuity rules as Cubic, with fifth
		/// powers.
		/// </summary>
		public static class Quint
		{
			public static readonly Func<float, float> EaseInOnUnitIntervalDelegate = EaseInOnUnitInterval;

			public static readonly Func<float, float> EaseOutOnUnitIntervalDelegate = EaseOutOnUnitInterval;

			// Quint.EaseIn (starts slowly, then increases the velocity over time)
			public static float EaseInOnUnitInterval(float r)
			{
				return r * r * r * r * r;
			}

			// Quint.EaseOut (starts fast, then decelerates)
			public static float EaseOutOnUnitInterval(float r)
			{
				// An odd power keeps its sign, so (r-1)⁵ + 1 runs from 0 to 1 without negation.
				r -= 1.0f; return r * r * r * r * r + 1.0f;
			}

			// Quint.EasInOut (slow in, slow out)
			public static float EaseInOutOnUnitInterval(float r)
			{
				r *= 2.0f;

				if (r < 1.0f)
				{
					return 0.5f * EaseInOnUnitInterval(r);
				}
				else
				{
					// Lifted by 0.5 so the halves meet at 0.5 when the input is 0.5.
					return 0.5f * EaseOutOnUnitInterval(r - 1.0f) + 0.5f;
				}
			}

			// Quint.EaseOutIn
			public static float EaseOutInOnUnitInterval(float r)
			{
				r *= 2.0f;

				if (r > 1.0f)
				{
					// OutIn second half: ease-in of r - 1 in [0; 1], scaled into [0.5; 1].
					return 0.5f * EaseInOnUnitInterval(r - 1.0f) + 0.5f;
				}
				else
				{
					return 0.5f * EaseOutOnUnitInterval(r);
				}
			}

			// Quint.EaseIn (starts slowly, then increases the velocity over time)
			public static float EaseIn(float r, float x0, float dx)
			{
				return dx * r * r * r * r * r + x0;
			}

			// Quint.EaseOut (starts fast, then decelerates)
			public static float EaseOut(float r, float x0, float dx)
			{
				r -= 1.0f; return dx * (r * r * r * r * r + 1.0f) + x0;
			}

			// Quint.EasInOut (slow in, slow out)
			public static float EaseInOut(float r, float x0, float dx)
			{
				r *= 2.0f;

				if (r < 1.0f)
				{
					return dx / 2.0f * r * r * r * r * r + x0;
				}
				else
				{
					// With r in [-1; 0], (r⁵ + 2)/2 runs from 0.5 to 1.
					r -= 2.0f; return dx / 2.0f * (r * r * r * r * r + 2.0f) + x0;
				}
			}
		}
	}
}
